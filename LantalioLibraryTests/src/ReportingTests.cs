/*
 * Exercises the ribbon's Load Data, Store Data, Run Function, Show Eval Query, Show Query Data and
 * Trace Function buttons on the example workbook. It also covers the connection checks and the
 * Connections editor. Each test edits column A formulas to add or change Solveren functions,
 * presses a button through AddInHost.Press, and checks both the dialog texts returned and the
 * cells. Store tests empty the budget table first, so the rows they count come only from their own
 * run.
 */
namespace Lantalio.Library.Tests;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using PelbeRo.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The user jobs of the ribbon, pressed as the host presses them, on the example workbook against the example
/// PostgreSQL database (README).
/// </summary>
[Collection("AddIn")]
public class ReportingTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test opens its own copy of the example.
    /// </summary>
    private readonly Excel.Workbook _workbook = AddInHost.OpenExample();

    private Excel.Worksheet Sheet(string name) => _workbook.Worksheets[name];

    /// <summary>
    /// Value2 gives null for an empty cell and a double for a number, which is why checks compare
    /// with null and 1250.0.
    /// </summary>
    private object Cell(string sheet, string address) => Sheet(sheet).Range[address].Value2;

    [Fact]
    public void Load_Data_Sheet_Fills_Its_Functions_Outputs_Only()
    {
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();

        (Cell("Report", "B4"), Cell("Report", "C4")).ShouldBe(("Nordic Boats", "Oslo"));
        // Tromso is another sheet, so its output must stay empty after a sheet-only load.
        Cell("Tromso", "B1").ShouldBeNull();
    }

    [Fact]
    public void Load_Data_Sheet_Runs_The_Query_Formula_With_The_Typed_Input()
    {
        // The query formula uses B2, so typing 2 changes which customer is loaded into B4:C4.
        Sheet("Report").Range["B2"].Value2 = 2;

        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();

        (Cell("Report", "A4"), Cell("Report", "B4"), Cell("Report", "C4")).ShouldBe(("SolverenSingleRecordLoad", "Fjord Foods", "Bergen"));
    }

    [Fact]
    public void Load_Data_Workbook_Fills_Every_Sheet()
    {
        AddInHost.Press("btnUpdateWorkbook").ShouldBeEmpty();

        (Cell("Report", "B4"), Cell("Tromso", "B1"), Cell("Tromso", "C1")).ShouldBe(("Nordic Boats", "Arctic Air", "Tromso"));
    }

    [Fact]
    public void A_Function_Without_Its_Connection_Shows_The_Error_And_The_Others_Run()
    {
        // The arguments are connection Nowhere, which is not configured, the query H3 and the
        // output B12.
        Sheet("Report").Range["A12"].Formula = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Nowhere\",H3,B12)";

        var dialogs = AddInHost.Press("btnUpdateReport");

        // The single dialog names the sheet and cell, the function and the connection in upper
        // case. The other load still fills B4, and the failing output B12 stays empty.
        dialogs.Single().ShouldContain("(Report!A12) SolverenSingleRecordLoad: Connection NOWHERE not found!");
        Cell("Report", "B4").ShouldBe("Nordic Boats");
        Cell("Report", "B12").ShouldBeNull();
    }

    [Fact]
    public void Store_Data_Sheet_Writes_The_Import_Area_To_The_Database()
    {
        // Query runs SQL on the example database; emptying budget first leaves only the rows this
        // Store writes.
        AddInHost.Query("delete from budget");

        AddInHost.Press("btnSave").ShouldBeEmpty();

        AddInHost.Query("select account, amount from budget order by account")
            .Select(r => r[0] + "=" + Convert.ToDecimal(r[1])).ShouldBe(new[] { "Marketing=250.00", "Sales=1000.00" });
        // Without "LOADAFTERSTORE" the sheet is not loaded after its stores.
        Cell("Report", "B4").ShouldBeNull();
    }

    [Fact]
    public void Store_Data_Sheet_Loads_The_Sheet_Again_When_Its_Publish_Holds_Load_After_Store()
    {
        AddInHost.Query("delete from budget");
        // Adds a sheet publish whose sixth argument is LOADAFTERSTORE, plus a load at A12 that
        // sums budget. After Store Data, B12 must hold the stored total, 250 + 1000 = 1250, and B4
        // must be loaded again.
        Sheet("Report").Range["A11"].Formula = "=CHOOSE(1,\"SolverenPublish\",\"1\",\"WORKSHEET\",\"WORKSHEET\",,\"LOADAFTERSTORE\")";
        Sheet("Report").Range["A12"].Formula = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Example\",H12,B12)";
        Sheet("Report").Range["H12"].Value2 = "select sum(amount) from budget";

        AddInHost.Press("btnSave").ShouldBeEmpty();

        (Cell("Report", "B4"), Convert.ToDouble(Cell("Report", "B12"))).ShouldBe(("Nordic Boats", 1250.0));
    }

    [Fact]
    public void A_Sheet_Whose_Publish_Holds_Load_On_Open_Is_Loaded_When_Its_Workbook_Opens()
    {
        // LOADONOPEN is the publish's fifth argument, one place before where LOADAFTERSTORE goes.
        Sheet("Report").Range["A11"].Formula = "=CHOOSE(1,\"SolverenPublish\",\"1\",\"WORKSHEET\",\"WORKSHEET\",\"LOADONOPEN\")";
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        // SaveCopyAs writes to a temporary file and leaves _workbook as it is, so opening the copy
        // is a new open of a workbook that holds the publish.
        _workbook.SaveCopyAs(path);
        var dialogs = new System.Collections.Generic.List<string>();

        Excel.Workbook opened;
        // AnswerDialogs collects any dialog raised while the workbook opens, so the test can
        // require that none appeared.
        using (ExcelHost.Program.AnswerDialogs(null, dialogs.Add))
        {
            opened = AddInHost.Application.Workbooks.Open(path);
        }

        dialogs.ShouldBeEmpty();
        (opened.Worksheets["Report"].Range["B4"].Value2, opened.Worksheets["Tromso"].Range["B1"].Value2).ShouldBe(("Nordic Boats", (object)null));
    }

    [Fact]
    public void Run_Function_Runs_Only_The_Selected_Cells_Functions()
    {
        // A12 now holds a working load into B12, so B12 staying empty proves only the selected
        // A4's function ran.
        Sheet("Report").Range["A12"].Formula = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Example\",H3,B12)";
        Sheet("Report").Range["A4"].Select();

        AddInHost.Press("btnExecFunc").ShouldBeEmpty();

        (Cell("Report", "B4"), Cell("Report", "B12")).ShouldBe(("Nordic Boats", null));
    }

    [Fact]
    public void Show_Eval_Query_Shows_The_Selected_Query()
    {
        // H3 holds the query of the A4 load; the dialog shows its evaluated text.
        Sheet("Report").Range["H3"].Select();

        AddInHost.Press("btnEvaluateSQL").Single().ShouldContain("select name, city from customers where id = 1");
    }

    [Fact]
    public void Show_Query_Data_Pastes_The_Rows_To_A_New_Sheet()
    {
        Sheet("Tromso").Range["H1"].Select();
        // Counted first so the test can require exactly one new sheet.
        var sheets = _workbook.Worksheets.Count;

        // The single dialog names the connection that ran the query.
        AddInHost.Press("btnExecSql").Single().ShouldContain("Example");

        // The pasted sheet becomes active; its row 1 holds the column names and row 2 the first
        // data row.
        Excel.Worksheet pasted = AddInHost.Application.ActiveSheet;
        _workbook.Worksheets.Count.ShouldBe(sheets + 1);
        (pasted.Range["A1"].Value2, pasted.Range["B1"].Value2, pasted.Range["A2"].Value2, pasted.Range["B2"].Value2)
            .ShouldBe(("name", "city", "Arctic Air", "Tromso"));
    }

    [Fact]
    public void Trace_Function_Names_The_Functions_On_The_Selected_Cell()
    {
        // C4 is an output cell of the A4 load, so the trace names that function and its cell.
        Sheet("Report").Range["C4"].Select();

        AddInHost.Press("btnTraceFunction").Single().ShouldContain("SolverenSingleRecordLoad (A4)");
    }

    [Fact]
    public void The_Server_Check_Refuses_A_Closed_Port()
    {
        // Nothing listens on port 1 of the local host, so the server check must fail.
        LanteNor.DataService.SolverenConnectionService.GetSolverenConnection("Closed", AddInHost.ExampleConnectionString, "ODBC", "127.0.0.1", "1", "")
            .isValidConnection(true, false).ShouldBeFalse();
    }

    [Fact]
    public void The_Table_Size_Of_A_Table_Without_A_Schema_Counts_Its_Rows()
    {
        // An empty schema leaves the table name alone, and the example customers table has three
        // rows.
        LanteNor.DataService.SolverenConnectionService.GetSolverenConnection("Size", AddInHost.ExampleConnectionString, "ODBC", "127.0.0.1", "5432", "")
            .getTableSize("", "customers").ShouldBe(3);
    }

    [Fact]
    public void Connections_Editor_Tests_And_Saves_A_Connection_With_Its_Credential_Placeholders()
    {
        // The Uid holds the placeholder #SolverenCredUserName, which must survive the save and the
        // reload unchanged.
        const string withPlaceholder = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=lantalio_example;Uid=#SolverenCredUserName;Pwd=x;";
        System.Collections.Generic.List<string> dialogs;
        // The callback saves two connections: Pg, tested and saved with its server and port, and
        // Template, which holds the placeholder. Closing the form ends the editor.
        using (ToolsMenuTests.Fill("Connections", (form, find) =>
        {
            find("txtName").Text = "Pg";
            find("txtConnectionString").Text = AddInHost.ExampleConnectionString;
            find("txtServer").Text = "127.0.0.1";
            find("txtPort").Text = "5432";
            ((Button)find("btnTest")).PerformClick();
            ((Button)find("btnSave")).PerformClick();
            ((Button)find("btnNew")).PerformClick();
            find("txtName").Text = "Template";
            find("txtConnectionString").Text = withPlaceholder;
            ((Button)find("btnSave")).PerformClick();
            form.Close();
        }))
        {
            // Any Pg or Template in memory is removed before the editor opens, so Single below
            // finds exactly one of each.
            AddInHost.AddIn.Connections.RemoveAll(c => c.ConnectionName == "Pg" || c.ConnectionName == "Template");
            dialogs = AddInHost.Press("btnConnections");
        }

        dialogs.ShouldContain(d => d.Contains("The connection works."));
        // Reading the file again proves the connections were written to it, not only kept in
        // memory.
        new SolverenConnectionServiceExcel().ReadConnectionsFromFile();
        var saved = AddInHost.AddIn.Connections;
        var pg = saved.Single(c => c.ConnectionName == "Pg");
        (pg.ConnectionType, pg.Server, pg.Port, pg.LeftIdentifier, pg.RightIdentifier).ShouldBe(("ODBC", "127.0.0.1", "5432", "", ""));
        pg.isValidConnection(true, true).ShouldBeTrue();
        // Unlike the closed-port case, a null server and port still give a valid connection.
        LanteNor.DataService.SolverenConnectionService.GetSolverenConnection("No server", AddInHost.ExampleConnectionString, "ODBC", null, null, "")
            .isValidConnection(true, false).ShouldBeTrue();
        // A further save and read round trip must keep the stored string, placeholder included.
        new SolverenConnectionServiceExcel().SaveConnectionsToFile();
        new SolverenConnectionServiceExcel().ReadConnectionsFromFile();
        saved.Single(c => c.ConnectionName == "Template")._storedConnectionstring.ShouldBe(withPlaceholder);
    }
}
