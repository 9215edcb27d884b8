/*
 * Tests the Solveren functions laid out on the example's Functions sheet: loads with their clear,
 * format, hide and protect areas, publish options, verify rules, and the SQL that the in-list and
 * value-formatting functions write. Each test opens a fresh example and edits a few cells or a
 * formula. It then runs Load Data Sheet on Functions, runs the selected function with Run
 * Function, or selects a query cell and reads what Show Eval Query reports. EvaluatedQuery is the
 * path for the SQL-writing functions: it puts the formula into H3 and returns the single dialog
 * text.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Linq;
using LanteNor.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The sheet and query functions of the example's sheet Functions (README), run as Load Data Sheet and Store Data
/// Sheet run them, the publish options, the rules of verifying and the SQL that the query functions write.
/// </summary>
[Collection("AddIn")]
public class SheetFunctionTests
{
    private readonly Excel.Workbook _workbook = AddInHost.OpenExample();

    private Excel.Worksheet Sheet => _workbook.Worksheets["Functions"];

    private object Cell(string address) => Sheet.Range[address].Value2;

    /// <summary>
    /// A multi-cell Value2 is a 2D array; Cast flattens it row by row, so B8:C10 yields B8, C8, B9,
    /// C9, B10, C10.
    /// </summary>
    private object[] Cells(string address) => ((object[,])Cell(address)).Cast<object>().ToArray();

    private void LoadDataSheet()
    {
        // Functions is activated so the button acts on this sheet.
        Sheet.Activate();
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
    }

    /// <summary>
    /// What Show Eval Query shows for a query area H3 that holds the formula.
    /// </summary>
    private string EvaluatedQuery(string formula)
    {
        // Show Eval Query reports on the selected cell, so H3 must be selected after the formula
        // is set.
        Sheet.Range["H3"].Formula = formula;
        Sheet.Range["H3"].Select();
        return AddInHost.Press("btnEvaluateSQL").Single();
    }

    [Fact]
    public void Load_Data_Sheet_Loads_The_Rows_Of_The_Names_Typed_Into_The_In_Range()
    {
        LoadDataSheet();

        // Two names in the in range give two rows; the third output row stays empty.
        Cells("B8:C10").ShouldBe(new object[] { "Arctic Air", "Tromso", "Nordic Boats", "Oslo", null, null });
    }

    [Fact]
    public void Clear_Area_Clears_The_Constants_Of_Its_Area_Before_The_Load_Writes()
    {
        // D8 gets a formula and D9 a constant. After the load the formula is kept and computes 10
        // from the name in B8, while the constant is cleared.
        Sheet.Range["D8:D9"].Formula = new object[,] { { "=LEN(B8)" }, { "old" } };

        LoadDataSheet();

        Cells("D8:D9").ShouldBe(new object[] { 10d, null });
    }

    [Fact]
    public void Format_Area_Gives_Each_Output_Cell_The_Format_Of_The_Design_Cell_Of_Its_Value()
    {
        // E3 and E4 are design cells. C9 must take E3's fill colour 255 and bold, and C8 must take
        // E4's italic without bold.
        Sheet.Range["E3"].Interior.Color = 255;
        Sheet.Range["E3"].Font.Bold = true;
        Sheet.Range["E4"].Font.Italic = true;
        Sheet.Range["E4"].Font.Bold = false;

        LoadDataSheet();

        ((double)Sheet.Range["C9"].Interior.Color, (bool)Sheet.Range["C9"].Font.Bold, (bool)Sheet.Range["C8"].Font.Italic, (bool)Sheet.Range["C8"].Font.Bold)
            .ShouldBe((255d, true, true, false));
    }

    [Fact]
    public void Hide_Hides_The_Empty_Rows_Of_Its_Area_And_Shows_The_Others()
    {
        // Row 8 is hidden first to show that the load unhides rows with data; only the empty rows
        // 10 to 12 end up hidden.
        Sheet.Range["8:8"].EntireRow.Hidden = true;

        LoadDataSheet();

        Sheet.HiddenRows.OrderBy(r => r).ShouldBe(new[] { 10, 11, 12 });
    }

    [Fact]
    public void Protect_Protects_The_Sheet_After_The_Load_But_Its_Input_Area()
    {
        // After the load the sheet is protected, C4 in the input area stays unlocked and the
        // output B8 stays locked.
        LoadDataSheet();

        (Sheet.ProtectContents, Sheet.Range["C4"].Locked, Sheet.Range["B8"].Locked).ShouldBe((true, false, true));
    }

    [Fact]
    public void Publish_Names_The_Sheet_Or_The_Workbook_For_Load_Data()
    {
        // A local function, so each check reads the Tromso sheet afresh.
        object Tromso() => _workbook.Worksheets["Tromso"].Range["B1"].Value2;
        Sheet.Activate();
        // Without a publish function, Load Data acts on this sheet only; after A21 names WORKBOOK,
        // the same button also fills Tromso.
        AddInHost.Press("sbtnLoadData").ShouldBeEmpty();
        Tromso().ShouldBeNull();

        Sheet.Range["A21"].Formula = "=CHOOSE(1,\"SolverenPublish\",\"1\",\"WORKBOOK\",\"WORKSHEET\")";
        AddInHost.Press("sbtnLoadData").ShouldBeEmpty();
        Tromso().ShouldBe("Arctic Air");
    }

    [Fact]
    public void Publish_Options_Hide_The_Gridlines_And_Headers_Freeze_And_Protect_And_Undo_Takes_Them_Back()
    {
        // Turns on the gridline, heading, freeze and protect options, with the freeze at B8, which
        // gives split row 7 and split column 1.
        Sheet.Range["A21"].Formula = "=CHOOSE(1,\"SolverenPublish\",\"1\",\"WORKSHEET\",\"WORKSHEET\",,,\"TRUE\",\"TRUE\",B8,\"TRUE\")";
        Sheet.Activate();
        var window = AddInHost.Application.ActiveWindow;
        // The toggle's label shows which way its next press goes.
        var toggle = AddInHost.Control("sbtnTogglePublishOptions");

        AddInHost.Press("btnDoPublishOptions").ShouldBeEmpty();
        (window.DisplayGridlines, window.DisplayHeadings, window.FreezePanes, window.SplitRow, window.SplitColumn, Sheet.ProtectContents, toggle.Label)
            .ShouldBe((false, false, true, 7, 1, true, "Undo Pub.Opt."));

        // Pressing the toggle takes back all four options and flips its label back.
        AddInHost.Press("sbtnTogglePublishOptions").ShouldBeEmpty();
        (window.DisplayGridlines, window.DisplayHeadings, window.FreezePanes, Sheet.ProtectContents, toggle.Label)
            .ShouldBe((true, true, false, false, "Do Pub.Opt."));
    }

    [Fact]
    public void Verify_Writes_Its_Warning_While_A_Text_Is_In_A_Numeric_Cell()
    {
        // Setting Formula to text makes C4 hold a string. The verify's warning goes to D3 and is
        // cleared once the value is numeric again.
        Sheet.Range["C4"].Formula = "abc";
        LoadDataSheet();
        Cell("D3").ShouldBe("Amounts must be numbers");

        Sheet.Range["C4"].Formula = "250";
        LoadDataSheet();
        Cell("D3").ShouldBeNull();
    }

    [Fact]
    public void Verify_Query_Writes_Its_Warning_While_A_Value_Is_Not_In_Its_Querys_Rows()
    {
        // Nobody is not among the verify query's rows, so D4 warns while D3 stays empty.
        Sheet.Range["B5"].Value2 = "Nobody";

        LoadDataSheet();

        (Cell("D4"), Cell("D3")).ShouldBe(("Not a customer", null));
    }

    [Fact]
    public void Store_Data_Does_Not_Store_While_A_Verify_Finds_A_Wrong_Value()
    {
        Excel.Worksheet report = _workbook.Worksheets["Report"];
        // A verify on Report's B8:B10 with text in B9 must stop Store Data before any budget row
        // is written.
        report.Range["A12"].Formula = "=CHOOSE(1,\"SolverenVerify\",\"1\",B8:B10,\"ISNUMERIC\",,,\"Amounts must be numbers\")";
        report.Range["B9"].Value2 = "abc";
        report.Activate();
        AddInHost.Query("delete from budget");

        AddInHost.Press("btnSave").Single().ShouldContain("(Report!A12) SolverenVerify: Amounts must be numbers");

        AddInHost.Query("select * from budget").ShouldBeEmpty();
    }

    [Theory]
    [InlineData("ISINTEGER", 3.0, true)]
    [InlineData("ISINTEGER", 2.5, false)]
    [InlineData("NOTISINTEGER", 2.5, true)]
    [InlineData("ISNUMERIC", "abc", false)]
    [InlineData("ISNUMERIC", null, true)]
    [InlineData("ISDATE", "2024-01-31", true)]
    [InlineData("ISDATE", "abc", false)]
    [InlineData("ISSTRING", "abc", true)]
    [InlineData("NOTISSTRING", 1.0, true)]
    [InlineData("ISEMPTY", "abc", false)]
    [InlineData("NOTISEMPTY", null, false)]
    [InlineData("ISINRANGE", "Tromso", true)]
    [InlineData("ISINRANGE", "Bergen", false)]
    [InlineData("ISEQUAL", "Oslo", true)]
    [InlineData("ISEQUAL", null, false)]
    [InlineData("ISINREGEXP", "AB-12", true)]
    [InlineData("NOTISINREGEXP", "AB-12", false)]
    public void A_Verify_Rule_Passes_Or_Warns(string rule, object value, bool passes)
    {
        Sheet.Range["C3"].Value2 = value;
        // The REGEXP rules compare with a pattern; every other rule compares with the range E3:E4.
        string comparison = rule.EndsWith("REGEXP") ? "\"^[A-Z]+-[0-9]+$\"" : "E3:E4";
        // The verify checks C3 by the rule and writes Wrong to D3 when it fails, so an empty D3
        // means the rule passed.
        Sheet.Range["A18"].Formula = "=CHOOSE(1,\"SolverenVerify\",\"1\",C3,\"" + rule + "\"," + comparison + ",,\"Wrong\",D3)";
        Sheet.Range["A18"].Select();

        // Run Function runs only the selected A18.
        AddInHost.Press("btnExecFunc").ShouldBeEmpty();

        Cell("D3").ShouldBe(passes ? null : "Wrong");
    }

    /// <summary>
    /// B5 is set to a name with an apostrophe, which must come out doubled. The NUMERIC case lists
    /// values unquoted. The empty range F3:F5 gives 1=1 with TRUEIFEMPTY and 1=0 without it.
    /// </summary>
    [Theory]
    [InlineData("\"where name \"&CHOOSE(1,\"SolverenInRange\",\"1\",B3:B5,\"\",\"\")", "where name IN ('Nordic Boats','Arctic Air','O''Hara')")]
    [InlineData("\"where name NOT \"&CHOOSE(1,\"SolverenInRange\",\"1\",B3:B5,\"\",\"\")", "where name NOT IN ('Nordic Boats','Arctic Air','O''Hara')")]
    [InlineData("\"where id IN \"&CHOOSE(1,\"SolverenInRange\",\"1\",C3:C5,\"NUMERIC\",\"\")", "where id IN (100,250)")]
    [InlineData("\"where name \"&CHOOSE(1,\"SolverenInRange\",\"1\",F3:F5,\"\",\"TRUEIFEMPTY\")", "where 1=1")]
    [InlineData("\"where name \"&CHOOSE(1,\"SolverenInRange\",\"1\",F3:F5,\"\",\"\")", "where 1=0")]
    public void In_Range_Writes_The_Values_Of_Its_Range_As_An_In_List(string condition, string expected)
    {
        Sheet.Range["B5"].Value2 = "O'Hara";

        // The query formula concatenates text around the condition, as a sheet user would write
        // it.
        EvaluatedQuery("=\"select name from customers \"&" + condition + "&\" order by name\"")
            .ShouldContain("select name from customers " + expected + " order by name");
    }

    [Fact]
    public void In_Query_Writes_The_Values_Of_Its_Query_As_An_In_List()
    {
        // H20 holds the inner query, whose customer ids form the list.
        Sheet.Range["H20"].Value2 = "select customer_id from sales where month = 2 order by customer_id";

        EvaluatedQuery("=\"select name from customers where id \"&CHOOSE(1,\"SolverenInQuery\",\"1\",\"Example\",H20,\"NUMERIC\",\"\")")
            .ShouldContain("select name from customers where id IN (1,3)");
    }

    [Fact]
    public void Format_Value_Writes_The_Date_Of_Its_Cell_As_An_Sql_Literal()
    {
        // The date is stored as an OLE Automation serial, as Excel stores dates, and ODBCFORMAT
        // must write it as an ODBC date literal.
        Sheet.Range["F3"].Value2 = new DateTime(2024, 1, 31).ToOADate();

        EvaluatedQuery("=\"select * from sales where day >= \"&CHOOSE(1,\"SolverenFormatValue\",\"1\",F3,\"ODBCFORMAT\")")
            .ShouldContain("select * from sales where day >= {d '2024-01-31'}");
    }

    [Fact]
    public void In_Permission_Writes_The_Keys_Of_Its_Dimension_That_The_User_May_See()
    {
        using (SystemDb.LogIn())
        {
            // A random dimension number keeps these objects apart from rows left by earlier runs.
            int dimension = new Random().Next(100000, int.MaxValue);
            // Keys 1 and 3 are stored under the dimension, so the in-list must hold exactly those.
            AccountingObjectService.InsertUpdateAccountingObject("admin", "c", 0, "Nordic Boats", 0, dimension, "1");
            AccountingObjectService.InsertUpdateAccountingObject("admin", "c", 0, "Arctic Air", 0, dimension, "3");

            EvaluatedQuery("=\"select name from customers where \"&CHOOSE(1,\"SolverenInPermission\",\"1\"," + dimension + ",\"id\",\"NUMERIC\")")
                .ShouldContain("select name from customers where id IN (1,3)");
        }
    }
}
