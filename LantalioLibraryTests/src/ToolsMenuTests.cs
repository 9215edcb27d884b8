/*
 * Exercises the Tools menu commands on the example workbook by pressing their ribbon buttons. A
 * modal dialog is answered through a Fill timer that answers only once. A form the command leaves
 * open is found in Application.OpenForms and driven directly, then disposed. Tests that add
 * connections remove them again in finally blocks.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Report.Results;
using LanteNor.DataService;
using PelbeRo.Classes;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The Tools menu's Compare, Misc, Validation List, Generate Ini File, List Database and Edit help, pressed as the
/// host presses them, on the example workbook.
/// </summary>
[Collection("AddIn")]
public class ToolsMenuTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test opens the example workbook again.
    /// </summary>
    private readonly Excel.Workbook _workbook = AddInHost.OpenExample();

    /// <summary>
    /// Fills the add-in's modal window of that title once it is open, before the press's own answering of dialogs.
    /// </summary>
    internal static Timer Fill(string title, Action<Form, Func<string, Control>> fill)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && f.Text == title).ToList())
            {
                // The timer stops as soon as a window is found, so the fill runs only once, unlike
                // SystemDb.Fill.
                timer.Stop();
                fill(form, name => form.Controls.Find(name, true).Single());
            }
        };
        timer.Start();
        return timer;
    }

    [Fact]
    public void Compare_Shows_The_Error_Of_Its_Connection_Or_Query_And_No_Grid()
    {
        // Without a connection of this name, Compare's error is the missing connection.
        AddInHost.AddIn.Connections.RemoveAll(c => c.ConnectionName == "BQAnalytics");

        AddInHost.Press("btnCompareM").Single().ShouldContain("Connection BQAnalytics not found!");

        // Pointing the name at the example database makes the connection work, so the error now
        // comes from the query.
        AddInHost.AddIn.Connections.Add(SolverenConnectionService.GetSolverenConnection("BQAnalytics", AddInHost.ExampleConnectionString, "ODBC", "127.0.0.1", "5432", ""));
        try
        {
            AddInHost.Press("btnCompareM").Single().ShouldContain("syntax error");
        }
        finally
        {
            AddInHost.AddIn.Connections.RemoveAll(c => c.ConnectionName == "BQAnalytics");
        }
    }

    [Fact]
    public void Misc_Lists_The_Sheets_Functions_And_Selects_The_Chosen_Ones_Cell()
    {
        _workbook.Worksheets["Report"].Activate();

        AddInHost.Press("btnMiscTools").ShouldBeEmpty();

        // The Misc window stays open after the press, so it is taken from the open forms and
        // disposed at the end of the block.
        using (var form = Application.OpenForms.OfType<MiscToolsForm>().Single())
        {
            var functions = (ListBox)form.Controls.Find("lstFunctions", true).Single();
            functions.Items.Cast<string>().ShouldBe(new[] { "A4  SolverenSingleRecordLoad  query area H3", "A6  SolverenListImport  query area H6" }, ignoreOrder: true);
            form.Controls.Find("txtQueryAreas", true).Single().Text.ShouldContain("SolverenListImport");
            // Selecting a function in the list selects its cell in the workbook.
            functions.SelectedItem = "A6  SolverenListImport  query area H6";
            ((Excel.Range)AddInHost.Application.Selection).get_Address(false, false).ShouldBe("A6");
        }
    }

    [Fact]
    public void Validation_List_Puts_The_Query_Values_On_The_Selected_Cells()
    {
        Excel.Worksheet sheet = _workbook.Worksheets["Report"];
        // The list goes onto each selected cell, so both cells are selected first.
        sheet.Range["E2:E3"].Select();

        using (Fill("Validation List", (form, find) =>
        {
            find("txtSource").Text = "select city from customers order by id";
            ((ComboBox)find("cmbConnection")).SelectedItem = "Example";
            // Uses the form's AcceptButton rather than a named button.
            form.AcceptButton.PerformClick();
        }))
        {
            AddInHost.Press("ValidationList").ShouldBeEmpty();
        }

        // The values in the list follow the query's order by id.
        sheet.Range["E2:E3"].Validation.Formula1.ShouldBe("Oslo,Bergen,Tromso");
    }

    [Fact]
    public void Generate_Ini_File_Writes_The_Connections_Without_Credentials()
    {
        var path = Path.Combine(AddInHost.AddIn.DataDirectory, "Lantalio.ini");
        // The old file is deleted first, so the text read below comes from this run.
        File.Delete(path);

        AddInHost.Press("btnGenInit").Single().ShouldContain("Lantalio.ini");

        var ini = File.ReadAllText(path);
        ini.ShouldContain("[Example]" + Environment.NewLine + "Name=Example" + Environment.NewLine + "Type=ODBC" + Environment.NewLine + "Server=127.0.0.1"
            + Environment.NewLine + "Port=5432");
        ini.ShouldStartWith("[Settings]");
        // No password, key or local admin hash may appear in the written file.
        ini.ShouldNotContain("Pwd");
        ini.ShouldNotContain("Key=");
        ini.ShouldNotContain("LocalAdminPasswordHash");
    }

    [Fact]
    public void List_Database_Lists_The_Tables_And_Columns_Of_A_System_Database_Connection()
    {
        // A connection to the system database, so the listing has known tables to show.
        AddInHost.AddIn.Connections.Add(SolverenConnectionService.GetSolverenConnection("ListSystem", SystemDb.ConnectionString, "MSSQL", "127.0.0.1", "14330", "public"));
        try
        {
            AddInHost.Press("btnListDatabase").ShouldBeEmpty();

            using (var form = Application.OpenForms.OfType<ListDatabase>().Single())
            {
                ((ComboBox)form.Controls.Find("cmbConnection", true).Single()).SelectedItem = "ListSystem";
                ((Button)form.Controls.Find("btnList", true).Single()).PerformClick();
                var tree = (TreeView)form.Controls.Find("treeSchema", true).Single();
                // Below the first top-level node are the tables, each with its columns as child
                // nodes.
                var users = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "solveren_user");
                users.Nodes.Cast<TreeNode>().Select(n => n.Text).ShouldContain("username (String)");
                // Selecting the table fills gridColumns with one row per column.
                tree.SelectedNode = users;
                var columns = (DataTable)((DataGridView)form.Controls.Find("gridColumns", true).Single()).DataSource;
                columns.Rows.Cast<DataRow>().Select(r => r["COLUMN_NAME"] + " " + r["DATA_TYPE"]).ShouldContain("clientid int");
            }
        }
        finally
        {
            AddInHost.AddIn.Connections.RemoveAll(c => c.ConnectionName == "ListSystem");
        }
    }

    [Fact]
    public void Edit_Help_Saves_An_Added_Entry_That_The_Next_Start_Reads()
    {
        // A new name on each run, so the entry found afterwards can only come from this save.
        var name = "Entry" + Guid.NewGuid().ToString("N");

        using (Fill("Edit Help", (form, find) =>
        {
            ((DataGridView)find("grid")).Rows.Add(name, "What it does");
            ((Button)find("btnSave")).PerformClick();
            // Closing the form ends the modal loop, so the press returns.
            form.Close();
        }))
        {
            AddInHost.Press("btn_helpeditor").ShouldBeEmpty();
        }

        // Reads the help file again, as the next start would.
        SolverenHelpService.ReadHelpFromFile();
        SolverenHelpService.GetHelpByName(name).Helpstring.ShouldBe("What it does");
    }
}
