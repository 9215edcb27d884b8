/*
 * Drives the login to the system database through the ribbon, and tests Login, Connections,
 * Settings, password changes, the local modes and the test environment. SystemDb logs in by
 * registering a filler for the login dialog and then pressing Login. Fill answers any modal dialog
 * of a given title from a timer, and LogIn returns a disposable that logs out. Tests that change
 * shared settings, connections or service connection strings put them back in finally blocks,
 * because the add-in persists across tests.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.DataService;
using PelbeRo.Classes;
using PelbeRo.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Logs in to the system DB stand-in (stubs/SqlServer, README) through the ribbon, as a user does; for the tests of
/// the jobs behind Login.
/// </summary>
internal static class SystemDb
{
    /// <summary>
    /// The name under which AddConnection stores the default system connection in the add-in's
    /// connections file.
    /// </summary>
    public const string ConnectionName = "StandIn";

    /// <summary>
    /// Every connection AddConnection makes uses this string; only the name, port and auto-login
    /// flag vary.
    /// </summary>
    public const string ConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=SolverenSystem;User ID=solveren;Password=solveren";

    /// <summary>
    /// Logs in as the user (the seed admin unless named) through the stand-in's system connection; Dispose logs out.
    /// </summary>
    public static IDisposable LogIn(string user = "admin", string password = "admin")
    {
        // The dialogs' texts go into the assertion message, so a failed login shows what the
        // add-in reported.
        var dialogs = PressLogin(user, password);
        AddInHost.AddIn.AdminConnection.ShouldNotBeNull(string.Join(Environment.NewLine, dialogs));
        return new Action(() =>
        {
            // Only presses when still logged in, because btnLogin toggles: a test that has already
            // logged out would otherwise log back in.
            if (AddInHost.AddIn.AdminConnection != null) AddInHost.Press("btnLogin");
        }).AsDisposable();
    }

    /// <summary>
    /// Presses Login, logged out first, and fills in the login dialog; returns the dialogs that followed.
    /// </summary>
    public static List<string> PressLogin(string user, string password, string connectionName = ConnectionName)
    {
        // Login and Logout share btnLogin, so an existing session is ended first; otherwise the
        // press below would log out instead of opening the dialog.
        if (AddInHost.AddIn.AdminConnection != null)
        {
            AddInHost.Press("btnLogin");
        }
        // Always makes sure the default connection exists, even when another connection name is
        // chosen in the dialog.
        AddConnection(ConnectionName, "14330", "");
        using (Fill("Login to SolverenSystem", find =>
        {
            ((ComboBox)find("cmbConnection")).SelectedItem = connectionName;
            find("txtUserName").Text = user;
            find("txtPassword").Text = password;
            ((Button)find("btnOK")).PerformClick();
        }))
        {
            // Press returns once the login dialog has closed and any message boxes that followed
            // have been answered; a successful login returns an empty list.
            return AddInHost.Press("btnLogin");
        }
    }

    public static void AddConnection(string name, string port, string autoLogin)
    {
        // Adds and saves the connection only when the name is not already stored, so repeated
        // calls leave the file unchanged.
        if (SolverenAdminConnectionService.GetConnectionByName(name) == null)
        {
            AddInHost.AddIn.AdminConnections.Add(new SolverenAdminConnection(
                SolverenConnectionService.GetSolverenConnection(name, ConnectionString, "MSSQL", "127.0.0.1", port, "", null, null, 0, "", ""),
                "admin", "admin", autoLogin, null));
            SolverenAdminConnectionService.SaveConnectionsToFile();
        }
    }

    public static void RemoveConnection(string name)
    {
        AddInHost.AddIn.AdminConnections.RemoveAll(c => c.Connection.ConnectionName == name);
        // Writes the file after the removal, so a later ReadConnectionsFromFile will not bring the
        // connection back.
        SolverenAdminConnectionService.SaveConnectionsToFile();
    }

    /// <summary>
    /// While it lives, the dialog of that title is filled in when it opens (find gives its controls by name); the fill
    /// closes it.
    /// </summary>
    public static IDisposable Fill(string title, Action<Func<string, Control>> fill)
    {
        // A Windows Forms timer ticks on the UI thread while a modal dialog runs its message loop,
        // so the filler runs inside the open dialog.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Stopped while filling, so a tick cannot re-enter while the filler clicks buttons
            // that open other modal loops.
            timer.Stop();
            // ToList takes a copy first, because filling closes forms and changes
            // Application.OpenForms while it is being enumerated.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && f.Text == title).ToList())
            {
                // Find searches child controls too; Single throws when a name is missing or
                // appears twice.
                fill(name => form.Controls.Find(name, true).Single());
            }
            // Restarted afterwards, so every later opening of that title is answered until the
            // timer is disposed.
            timer.Start();
        };
        timer.Start();
        // Disposing the Timer stops it, which ends the filling.
        return timer;
    }

    public static IDisposable AsDisposable(this Action action) => new Disposable(action);

    private sealed class Disposable : IDisposable
    {
        private readonly Action _action;

        public Disposable(Action action) => _action = action;

        public void Dispose() => _action();
    }
}

/// <summary>
/// Login and Logout, SolverenSystem Connections, Settings, Change Password, the local modes and Test Env., pressed as
/// the host presses them, against the system DB stand-in.
/// </summary>
[Collection("AddIn")]
public class SystemLoginTests
{
    /// <summary>
    /// Counts the ribbon controls that are disabled; it is 0 while logged in as admin and 14 when
    /// logged out.
    /// </summary>
    private static int Disabled() => AddInHost.Controls.Count(c => !c.Enabled);

    private static IDisposable FillPassword(string title, string password) =>
        SystemDb.Fill(title, find =>
        {
            find("txtPassword").Text = password;
            // Only the dialogs whose titles start with "New" or "Set" have a repeat box; the plain
            // password prompt has none.
            if (title.StartsWith("New") || title.StartsWith("Set")) find("txtRepeat").Text = password;
            ((Button)find("btnOK")).PerformClick();
        });

    /// <summary>
    /// The common settings are read as the first row of the first table.
    /// </summary>
    private static System.Data.DataRow CommonSettings() => SolverenDbSettingService.ReadLantaLioDbSettingsFromDB("admin").Tables[0].Rows[0];

    [Fact]
    public void Login_Enables_The_System_Controls_And_Logout_Disables_Them()
    {
        using (SystemDb.LogIn())
        {
            Disabled().ShouldBe(0);
            AddInHost.Control("btnLogin").Label.ShouldBe("Logout");
            (AddInHost.AddIn.AdminConnection.Username, AddInHost.AddIn.DbUser.Id > 0).ShouldBe(("admin", true));
            (UserClientService.connstring, InfoSetService.connectionString, TraceLogService.connstring).ShouldBe(
                (SystemDb.ConnectionString, SystemDb.ConnectionString, SystemDb.ConnectionString));
        }

        Disabled().ShouldBe(14);
        AddInHost.Control("btnLogin").Label.ShouldBe("Login");
        AddInHost.AddIn.AdminConnection.ShouldBeNull();
        AddInHost.AddIn.DbUser.ShouldBeNull();
        // Logout clears the user services' connection string again.
        UserClientService.connstring.ShouldBeNull();
    }

    [Fact]
    public void Login_Refuses_A_Wrong_Password_And_A_System_DB_That_Does_Not_Answer()
    {
        // A wrong password leaves the add-in logged out, with the services unset and the controls
        // disabled.
        SystemDb.PressLogin("admin", "wrong").ShouldContain(d => d.Contains("wrong password"));
        AddInHost.AddIn.AdminConnection.ShouldBeNull();
        UserClientService.connstring.ShouldBeNull();
        Disabled().ShouldBe(14);

        // A second connection on port 1, so choosing it gives the "does not answer" message.
        SystemDb.AddConnection("Closed", "1", "");
        try
        {
            SystemDb.PressLogin("admin", "admin", "Closed").ShouldContain(d => d.Contains("SolverenSystem (Closed) does not answer."));
            AddInHost.AddIn.AdminConnection.ShouldBeNull();
        }
        finally
        {
            // Removed even if the assertions fail, so it does not stay in the saved connections.
            SystemDb.RemoveConnection("Closed");
        }
    }

    [Fact]
    public void System_Connections_Keeps_A_Tested_Connection_That_Logs_In_Without_Asking()
    {
        List<string> dialogs;
        using (SystemDb.LogIn())
        using (SystemDb.Fill("SolverenSystem Connections", find =>
        {
            ((Button)find("btnNew")).PerformClick();
            find("txtName").Text = "Auto";
            find("txtConnectionString").Text = SystemDb.ConnectionString;
            find("txtServer").Text = "127.0.0.1";
            find("txtPort").Text = "14330";
            find("txtUserName").Text = "admin";
            find("txtPassword").Text = "admin";
            ((CheckBox)find("chkAutoLogin")).Checked = true;
            ((Button)find("btnTest")).PerformClick();
            ((Button)find("btnSave")).PerformClick();
            ((Button)find("btnClose")).PerformClick();
        }))
        {
            // Clears any "Auto" connection left from an earlier run before the dialog saves a new
            // one.
            SystemDb.RemoveConnection("Auto");
            // Press returns after the filler has closed the dialog, with the Test button's message
            // among the dialogs.
            dialogs = AddInHost.Press("btnRepoDBConnections");
        }
        try
        {
            dialogs.ShouldContain(d => d.Contains("The connection works."));
            // Reads the file again, to check what was written to disk rather than what is held in
            // memory.
            SolverenAdminConnectionService.ReadConnectionsFromFile();
            var saved = SolverenAdminConnectionService.GetConnectionByName("Auto");
            (saved.Connection.Connectionstring, saved.Username, saved.Password, saved.AutoLogin).ShouldBe((SystemDb.ConnectionString, "admin", "admin", "True"));
            saved.Connection.DefaultSchema.ShouldBeNull();

            // With auto-login, pressing Login logs in with the saved connection and opens no
            // dialog.
            AddInHost.Press("btnLogin").ShouldBeEmpty();
            AddInHost.AddIn.AdminConnection.Connection.ConnectionName.ShouldBe("Auto");
            // Logs out again, so the next test starts logged out.
            AddInHost.Press("btnLogin");
        }
        finally
        {
            SystemDb.RemoveConnection("Auto");
        }
    }

    [Fact]
    public void Settings_Saves_The_Common_And_The_Local_Settings()
    {
        // The local computer name is kept, to be written back to the settings file in the finally.
        var computerName = AddInHost.AddIn.Settings.ComputerName;
        using (SystemDb.LogIn())
        {
            // The common settings before the change, for the expected values and for restoring.
            var before = CommonSettings();
            try
            {
                using (SystemDb.Fill("Settings", find =>
                {
                    find("txtComputerName").Text = "Tested";
                    find("txtDefaultSmartScreen").Text = "77";
                    find("txtMinPasswordLength").Text = "6";
                    ((CheckedListBox)find("lstLevel")).SetItemChecked(2, true);
                    ((Button)find("btnOK")).PerformClick();
                }))
                {
                    AddInHost.Press("btnSettings").ShouldBeEmpty();
                }

                ((int)CommonSettings()["DefaultSmartScreenID"], (int)CommonSettings()["LantaLioDbLevel"]).ShouldBe((77, (int)before["LantaLioDbLevel"] | 4));
                (CommonSettings()["MinPasswordLength"], CommonSettings()["SolverenCloudImageURI"]).ShouldBe((6, before["SolverenCloudImageURI"]));
                // The new minimum length of 6 applies at once to password checks.
                AddInHost.AddIn.DbUser.TestPassword("abcd", "admin").ShouldContain("at least 6 characters");
                TraceInfo.traceInfoImp.GetSendTraceInfoRunningToDatabase().ShouldBeTrue();
                // The computer name is read back from the settings file, to show it was written
                // there.
                SolverenSettingService.ReadOrCreateSettingsFromFileWithDecryption();
                AddInHost.AddIn.Settings.ComputerName.ShouldBe("Tested");
            }
            finally
            {
                // Writes the common settings back from the copy taken before the dialog.
                SolverenDbSettingService.SaveLantaLioDbSettingsToDb("admin", (int)before["DefaultSmartScreenID"], (int)before["LantaLioDbLevel"], null,
                    before["SolverenCloudImageURI"] as string, before["SolverenCloudImageQS"] as string, before["SolverenCloudImageContentType"] as string,
                    (int)before["MinPasswordLength"]);
                AddInHost.AddIn.Settings.ComputerName = computerName;
                SolverenSettingService.SaveSettingsToFileWithEncryption();
            }
        }
        // After logout, tracing to the database stops.
        TraceInfo.traceInfoImp.GetSendTraceInfoRunningToDatabase().ShouldBeFalse();
    }

    [Fact]
    public void Change_Password_Keeps_To_The_Rules_And_The_Next_Login_Needs_The_New_One()
    {
        // The user name starts with "pw" and ends in 10 hex characters from a GUID, so each run
        // uses a new user.
        var user = "pw" + Guid.NewGuid().ToString("N").Substring(0, 10);
        int level;
        using (SystemDb.LogIn())
        {
            UserClientService.AddUserToClient("admin", user, "", "Password test", 2, "", 1, SolverenCommon.GeneratePasswordHash("old"), 0, -1);
            // The current level is kept so the finally can put it back.
            level = (int)CommonSettings()["LantaLioDbLevel"];
            // Passwords need an upper case letter.
            SolverenDbSettingService.SaveLantaLioDbSettingsToDb("admin", 0, level | 2048, null);
        }
        try
        {
            using (SystemDb.LogIn(user, "old"))
            {
                using (FillPassword("New password for " + user, "lower1"))
                {
                    // A lowercase-only password is refused under the rule added above.
                    AddInHost.Press("btnChangeAdminPassword").ShouldContain(d => d.Contains("does not contain any uppercase characters"));
                }
                using (FillPassword("New password for " + user, "Upper1"))
                {
                    AddInHost.Press("btnChangeAdminPassword").ShouldContain(d => d.Contains("The password of " + user + " is changed."));
                }
            }
            // After the change, the old password no longer logs in.
            SystemDb.PressLogin(user, "old").ShouldContain(d => d.Contains("wrong password"));
            using (SystemDb.LogIn(user, "Upper1"))
            {
                // The stored connection now holds the new password, because the login wrote it
                // back.
                SolverenAdminConnectionService.GetConnectionByName(SystemDb.ConnectionName).Password.ShouldBe("Upper1");
            }
        }
        finally
        {
            // Logs in as admin again to restore the level, which a normal user cannot change.
            using (SystemDb.LogIn())
            {
                SolverenDbSettingService.SaveLantaLioDbSettingsToDb("admin", 0, level, null);
            }
        }
    }

    [Fact]
    public void Local_Admin_Mode_Is_Entered_With_Its_Password_And_Both_Modes_Are_Kept()
    {
        var settings = AddInHost.AddIn.Settings;
        (settings.LocalAdminMode, settings.LocalAdminPasswordHash) = (false, "");

        // With no password stored, the first press opens "Set the Local Admin password" and turns
        // the mode on.
        using (FillPassword("Set the Local Admin password", "secret"))
        {
            AddInHost.Press("btnAdminMode");
        }
        (settings.LocalAdminMode, AddInHost.Control("btnAdminMode").Label, AddInHost.Control("btnRepoDBConnections").Enabled).ShouldBe((true, "&Local Admin Mode (on)", true));
        // Pressing again turns the mode off and disables the Connections button.
        AddInHost.Press("btnAdminMode");
        (settings.LocalAdminMode, AddInHost.Control("btnRepoDBConnections").Enabled).ShouldBe((false, false));
        // A wrong password leaves the mode off.
        using (FillPassword("Local Admin password", "wrong"))
        {
            AddInHost.Press("btnAdminMode").ShouldContain(d => d.Contains("Wrong Local Admin password."));
        }
        settings.LocalAdminMode.ShouldBeFalse();
        using (FillPassword("Local Admin password", "secret"))
        {
            AddInHost.Press("btnAdminMode");
        }
        // Changing the password is only possible in Local Admin mode, which was just entered
        // again.
        using (FillPassword("New Local Admin password", "changed"))
        {
            AddInHost.Press("btnChangeAdminPassword").ShouldContain(d => d.Contains("The Local Admin password is changed."));
        }
        AddInHost.Press("btnDevMode");
        // Reloads the settings file to show that both modes and the new hash were saved.
        SolverenSettingService.ReadOrCreateSettingsFromFileWithDecryption();
        (settings.LocalAdminMode, settings.DeveloperMode, SolverenCommon.VerifyHashedPassword(settings.LocalAdminPasswordHash, "changed"))
            .ShouldBe((true, true, true));

        // Each button toggles its mode, so a second press turns both modes off again.
        AddInHost.Press("btnAdminMode");
        AddInHost.Press("btnDevMode");
        (settings.LocalAdminMode, settings.DeveloperMode, AddInHost.Control("btnDevMode").Label).ShouldBe((false, false, "Developer Mode"));
    }

    [Fact]
    public void Test_Environment_Runs_The_Functions_On_The_Test_Table_Until_It_Is_Left()
    {
        // The report is seen first with a value that the update must overwrite.
        Excel.Workbook workbook = AddInHost.OpenExample();
        Excel.Worksheet report = workbook.Worksheets["Report"];
        report.Range["B4"].Value2 = "Stale";

        // The button toggles, and the finally presses it again so later tests run outside the test
        // environment.
        AddInHost.Press("btnTestEnvironment");
        try
        {
            AddInHost.AddIn.UseTestEnvironment.ShouldBeTrue();
            AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
            ((object)report.Range["B4"].Value2).ShouldBeNull();
        }
        finally
        {
            AddInHost.Press("btnTestEnvironment");
        }

        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
        ((object)report.Range["B4"].Value2).ShouldBe("Nordic Boats");
    }
}
