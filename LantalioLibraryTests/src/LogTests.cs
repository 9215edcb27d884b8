/*
 * Drives the add-in's Log window, the SolverenSystem log windows, the RDI Jobs window and the View
 * Permissions dialog through their named controls, then checks what they showed and what was
 * stored. Window and SystemLog wrap SystemAdminTests.Dialog, so a test only supplies the actions
 * to take and gets back a copy of the grid's DataTable. SystemSql writes straight to the system
 * database for setup. The callback given to SystemDb.Fill acts on the window opened by the
 * AddInHost.Press inside its using block, so each Fill block presses the button that opens that
 * window. Tests that change shared settings or rows put them back or delete them in finally
 * blocks.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Log, the system DB's log (Servers > Log, RDI > Log), RDI > Jobs and Analysis > View Permissions, pressed as the
/// host presses them, against the example database and the system DB stand-in.
/// </summary>
[Collection("AddIn")]
public class LogTests
{
    /// <summary>
    /// Opens the window of the control, acts in it, reads its grid's rows and closes it.
    /// </summary>
    private static DataTable Window(string control, string title, Action<Func<string, Control>> act)
    {
        // rows stays null until the callback runs; the lambda captures it so the grid data
        // outlives the dialog.
        DataTable rows = null;
        SystemAdminTests.Dialog(control, title, find =>
        {
            act(find);
            // Copy detaches the rows from the grid's DataSource, so they stay readable after the
            // dialog returns. The cast throws if the DataSource is not a DataTable.
            rows = ((DataTable)((DataGridView)find("grid")).DataSource).Copy();
        });
        return rows;
    }

    /// <summary>
    /// Filters one of the system log windows, chosen by its ribbon control name, to one user and
    /// one day by giving From and To the same date. It then presses the given button, such as
    /// btnShow or btnDelete, and returns what the grid holds afterwards.
    /// </summary>
    private static DataTable SystemLog(string control, string user, DateTime day, string button) =>
        Window(control, "SolverenSystem Log", find =>
        {
            find("txtUser").Text = user;
            ((DateTimePicker)find("dtpFrom")).Value = day;
            ((DateTimePicker)find("dtpTo")).Value = day;
            ((Button)find(button)).PerformClick();
        });

    /// <summary>
    /// Runs a statement with one parameter on the system DB stand-in; its first value.
    /// </summary>
    internal static object SystemSql(string sql, object value)
    {
        // Each call opens its own connection and disposes it with the command, so nothing is held
        // between calls. The statement must use @Value as its only parameter.
        using (var connection = new SqlConnection(SystemDb.ConnectionString))
        using (var command = new SqlCommand(sql, connection))
        {
            command.Parameters.AddWithValue("@Value", value);
            connection.Open();
            return command.ExecuteScalar();
        }
    }

    private static void SelectJob(Func<string, Control> find, string name)
    {
        var grid = (DataGridView)find("grid");
        // Single throws if no row or more than one row has this name, so job names must be unique.
        // Value.Equals throws if a Name cell is null. Making the row current tells the window
        // which job Save or Delete acts on.
        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["Name"].Value.Equals(name)).Cells["Name"];
    }

    /// <summary>
    /// Breaks A12 by pointing it at a connection that doesn't exist, so Load Data Sheet logs one
    /// failing run and one working run. The test then reads the log's text, colours and trace
    /// before clearing it.
    /// </summary>
    [Fact]
    public void Log_Shows_The_Runs_Functions_And_Times_An_Error_In_Red_With_Its_Cell_And_Clear_Empties_It()
    {
        Excel.Worksheet report = AddInHost.OpenExample().Worksheets["Report"];
        // CHOOSE(1, ...) evaluates to its first argument in Excel, so the cell shows only the
        // function name while the add-in reads the remaining arguments from the formula.
        report.Range["A12"].Formula = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Nowhere\",H3,B12)";
        AddInHost.Press("btnUpdateReport").Single().ShouldContain("Connection NOWHERE not found!");

        // Values are read inside the callback while the window is open, and asserted only after
        // the using block has ended.
        string text = null, trace = null, cleared = null;
        Color error = Color.Empty, timing = Color.Empty;
        using (SystemDb.Fill("Log", find =>
        {
            var box = (RichTextBox)find("rtbReport");
            (text, trace) = (box.Text, find("txtTrace").Text);
            // Selecting the first characters of a line and reading SelectionColor gives that
            // line's colour. The A12 error line must be red and the A4 line black.
            box.Select(box.Text.IndexOf("A12 "), 3);
            error = box.SelectionColor;
            box.Select(box.Text.IndexOf("A4 "), 2);
            timing = box.SelectionColor;
            ((Button)find("btnClear")).PerformClick();
            // The box and the trace are concatenated so one empty check covers both after Clear.
            cleared = box.Text + find("txtTrace").Text;
            ((Button)find("btnClose")).PerformClick();
        }))
        {
            // Press must return no message texts; the callback has already closed the window with
            // btnClose.
            AddInHost.Press("btnLog").ShouldBeEmpty();
        }

        text.ShouldContain("sheet Report");
        // (?m) lets ^ and $ match at each line, so the A4 line must end with three whole numbers
        // after the row count.
        text.ShouldMatch(@"(?m)^A4 +SolverenSingleRecordLoad +1 +\d+ +\d+ +\d+$");
        text.ShouldMatch(@"(?m)^A12 +SolverenSingleRecordLoad +Connection NOWHERE not found!");
        (error, timing).ShouldBe((Color.Red, Color.Black));
        trace.ShouldContain("(A4) SolverenSingleRecordLoad" + Environment.NewLine + "Returned 1 Rows");
        cleared.ShouldBeEmpty();
    }

    /// <summary>
    /// Turns on admin's system trace setting, logs in as a new user and runs a load. It checks that
    /// btnLogDb1 shows the entries only for that user and that day, that btnLogDb shows none, and
    /// that Delete removes them.
    /// </summary>
    [Fact]
    public void A_Runs_Trace_Sent_To_The_System_Log_Is_Shown_By_User_Date_And_Source_And_Deleted()
    {
        var user = SystemAdminTests.Fresh("log");
        int level;
        using (SystemDb.LogIn())
        {
            UserClientService.AddUserToClient("admin", user, "", "Log test", 2, "", 1, SolverenCommon.GeneratePasswordHash("pw"), 0, -1);
            // The current level is read first so the flag can be OR-ed in without losing the other
            // bits, and the exact value restored in finally.
            level = (int)SolverenDbSettingService.ReadLantaLioDbSettingsFromDB("admin").Tables[0].Rows[0]["LantaLioDbLevel"];
            // Send the running trace to SolverenSystem.
            SolverenDbSettingService.SaveLantaLioDbSettingsToDb("admin", 0, level | 4, null);
        }
        // finally puts admin's level back even when an assertion fails, so later tests see the
        // original value.
        try
        {
            using (SystemDb.LogIn(user, "pw"))
            {
                AddInHost.OpenExample();
                AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
                using (SystemDb.Fill("Log", find =>
                {
                    ((Button)find("btnClear")).PerformClick();
                    ((Button)find("btnClose")).PerformClick();
                }))
                {
                    AddInHost.Press("btnLog").ShouldBeEmpty();
                }

                // From and To both set to today select today's rows. Every row must pair this user
                // with the source Lantalio Report, and one must carry the A4 trace line.
                var today = SystemLog("btnLogDb1", user, DateTime.Today, "btnShow");
                today.Rows.Cast<DataRow>().Select(r => (r["UserName"], r["Source"])).Distinct().ShouldBe(new[] { ((object)user, (object)"Lantalio Report") });
                today.Rows.Cast<DataRow>().ShouldContain(r => r["Description"].ToString().Contains("(A4) SolverenSingleRecordLoad"));
                // Yesterday gives no rows, and admin's rows include none of this user's, so
                // today's rows come only from this run.
                SystemLog("btnLogDb1", user, DateTime.Today.AddDays(-1), "btnShow").Rows.Count.ShouldBe(0);
                SystemLog("btnLogDb1", "admin", DateTime.Today, "btnShow").Rows.Cast<DataRow>().ShouldNotContain(r => r["UserName"].Equals(user));
                SystemLog("btnLogDb", user, DateTime.Today, "btnShow").Rows.Count.ShouldBe(0);

                // The grid read after btnDelete is empty, and a fresh Show confirms the rows are
                // gone from the database.
                SystemLog("btnLogDb1", user, DateTime.Today, "btnDelete").Rows.Count.ShouldBe(0);
                SystemLog("btnLogDb1", user, DateTime.Today, "btnShow").Rows.Count.ShouldBe(0);
            }
        }
        finally
        {
            using (SystemDb.LogIn())
            {
                SolverenDbSettingService.SaveLantaLioDbSettingsToDb("admin", 0, level, null);
            }
        }
    }

    /// <summary>
    /// A job added in one opening of RDI Jobs must be there at the next opening, and so must the
    /// edit and the deletion. Each step is a separate Window call, so each step reads the grid as
    /// it is shown when the window opens again.
    /// </summary>
    [Fact]
    public void Jobs_Keeps_A_New_Job_Then_Edits_And_Deletes_It()
    {
        var name = SystemAdminTests.Fresh("Job ");
        var report = SystemAdminTests.Fresh("Report ") + ".xlsx";
        using (SystemDb.LogIn())
        {
            // The job needs a report document to pick in cmbReport, so one is made first and
            // deleted in finally.
            var document = DocumentTests.Report(report);
            try
            {
                Window("btnJobs", "RDI Jobs", find =>
                {
                    find("txtName").Text = name;
                    ((ComboBox)find("cmbReport")).SelectedItem = report;
                    find("txtSchedule").Text = "daily 06:00";
                    ((Button)find("btnAdd")).PerformClick();
                });

                // Returns this job's row, or null once it is deleted. SingleOrDefault throws if
                // the name were kept twice.
                DataRow Job(DataTable jobs) => jobs.Rows.Cast<DataRow>().SingleOrDefault(r => r["Name"].Equals(name));
                // An empty action only opens the window and reads its grid.
                var kept = Job(Window("btnJobs", "RDI Jobs", find => { }));
                (kept["Report"], kept["Schedule"], kept["Active"]).ShouldBe((report, "daily 06:00", 1));

                // Unchecking chkActive is expected to store Active as 0, next to the new schedule.
                var edited = Job(Window("btnJobs", "RDI Jobs", find =>
                {
                    SelectJob(find, name);
                    find("txtSchedule").Text = "weekly";
                    ((CheckBox)find("chkActive")).Checked = false;
                    ((Button)find("btnSave")).PerformClick();
                }));
                (edited["Report"], edited["Schedule"], edited["Active"]).ShouldBe((report, "weekly", 0));

                Job(Window("btnJobs", "RDI Jobs", find =>
                {
                    SelectJob(find, name);
                    ((Button)find("btnDelete")).PerformClick();
                })).ShouldBeNull();
            }
            finally
            {
                DocumentTests.Delete(document);
            }
        }
    }

    /// <summary>
    /// First checks that the dialog refuses without a login. It then creates a view and a group,
    /// checks the group for the view and presses OK. A second opening reads the groups checked for
    /// that view and presses Cancel, so that opening changes nothing.
    /// </summary>
    [Fact]
    public void View_Permissions_Gives_A_Group_A_View_That_Is_There_After_Reopening_And_Needs_The_Login()
    {
        AddInHost.Press("btnAnaViewRights").Single().ShouldContain("Nobody is logged in to SolverenSystem");

        var view = SystemAdminTests.Fresh("View ");
        var group = SystemAdminTests.Fresh("Group ");
        string[] shown = null;
        using (SystemDb.LogIn())
        {
            InfoSetService.InsertUpdateView("admin", "c", 0, view, "", "select name from customers", "Example");
            // The group is inserted directly into SOLVEREN_Group with the ClientId written in the
            // statement; @Value carries its fresh name.
            SystemSql("insert into SOLVEREN_Group (ClientId, Name) values (59, @Value)", group);
            using (SystemDb.Fill("View Permissions", find =>
            {
                ((ListBox)find("lstViews")).SelectedItem = view;
                var groups = (CheckedListBox)find("lstGroups");
                // IndexOf gives -1 if the group is not listed, and SetItemChecked then throws, so
                // the list must include the group just inserted.
                groups.SetItemChecked(groups.Items.IndexOf(group), true);
                ((Button)find("btnOK")).PerformClick();
            }))
            {
                AddInHost.Press("btnAnaViewRights").ShouldBeEmpty();
            }
            using (SystemDb.Fill("View Permissions", find =>
            {
                ((ListBox)find("lstViews")).SelectedItem = view;
                // CheckedItems is read after the view is selected, so it reflects what was stored
                // for that view.
                shown = ((CheckedListBox)find("lstGroups")).CheckedItems.Cast<string>().ToArray();
                ((Button)find("btnCancel")).PerformClick();
            }))
            {
                AddInHost.Press("btnAnaViewRights").ShouldBeEmpty();
            }
        }

        // The view is new, so exactly this one group must be checked.
        shown.ShouldBe(new[] { group });
    }
}
