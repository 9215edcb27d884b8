/*
 * Ribbon entry points hand off to SystemLogin, which logs in and out of SolverenSystem, edits the
 * local and common settings, changes passwords and switches Local Admin and Developer Mode. A
 * login first checks that the connection answers. It then points UserClientService at that
 * connection to fetch the user and verify the password hash. SetLogin then writes one connection
 * string into every service and stores the connection, with the typed credentials, and the user in
 * Globals.PelbeRo; a logout passes nulls down the same path. ReadUserSettings copies the common
 * settings onto DbUser, so AdminConnection and DbUser must be set first. SystemConnectionsForm
 * fills in the ConnectionsEditorForm hooks for the connections in Globals.PelbeRo.AdminConnections
 * and saves them to file after each change.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Report.Security;
using LanteNor.Classes;
using LanteNor.DataService;
using PelbeRo;
using PelbeRo.Classes;
using PelbeRo.DataService;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        /// <summary>
        /// Each of these forwards straight to SystemLogin and does no checks of its own.
        /// </summary>
        public static void execUserLogOnOff() => SystemLogin.LogOnOff();

        public static void execSettings() => SystemLogin.EditSettings();

        public static void execLocalAdmin() => SystemLogin.ToggleLocalAdmin();

        public static void execDeveloperMode() => SystemLogin.ToggleDeveloperMode();
    }
}

namespace Lantalio.Report.Security
{
    /// <summary>
    /// Login and logout to SolverenSystem, which set Globals.PelbeRo.AdminConnection (the chosen system connection
    /// with the user), Globals.PelbeRo.DbUser and the services' connection strings; the Settings dialog, Change
    /// Password, Local Admin Mode and Developer Mode.
    /// </summary>
    public static class SystemLogin
    {
        /// <summary>
        /// Titles of the message boxes for login and password changes; AskPassword titles its
        /// mismatch message with its own prompt instead.
        /// </summary>
        private const string LoginCaption = "Login";
        private const string PasswordCaption = "Change Password";

        /// <summary>
        /// The level bits of the common settings, as SolverenDbUser reads them.
        /// </summary>
        private static readonly (int Bit, string Label)[] LevelBits =
        {
            (1, "Smart selections"), (2, "Recent documents"), (4, "Send running trace to SolverenSystem (EWR)"),
            (8, "Send data trace to SolverenSystem (EWR)"), (16, "Send debug trace to SolverenSystem (EWR)"),
            (32, "Send running trace to SolverenSystem (EOR)"), (64, "Send data trace to SolverenSystem (EOR)"),
            (128, "Send debug trace to SolverenSystem (EOR)"), (1024, "Allow Windows authentication"),
            (2048, "Passwords need an upper case letter"), (4096, "Passwords need a lower case letter"),
            (8192, "Passwords need a digit"), (16384, "Passwords need a special character")
        };

        /// <summary>
        /// Logs out when logged in; else logs in with the first system connection set to auto login, or else with
        /// the connection, user and password chosen in the login dialog.
        /// </summary>
        public static void LogOnOff()
        {
            // Any non-null AdminConnection counts as logged in, so the same command logs out
            // without asking.
            if (Globals.PelbeRo.AdminConnection != null)
            {
                SetLogin(null, null);
            }
            else if (Globals.PelbeRo.AdminConnections.Count == 0)
            {
                // Without a connection the login dialog could not work, because AskLogin sets
                // SelectedIndex to 0, which throws on an empty combo box.
                TraceInfo.MessageBoxShow("There is no SolverenSystem connection: make one in Admin > SolverenSystem Connections (in Local Admin Mode).", LoginCaption, "OK");
            }
            else
            {
                // AutoLogin is a string compared with bool.TrueString ("True"); the editor writes
                // it with Checked.ToString(), which gives exactly that. When several connections
                // qualify, the first in list order wins.
                SolverenAdminConnection auto = Globals.PelbeRo.AdminConnections.FirstOrDefault(c => c.AutoLogin == bool.TrueString);
                if (auto != null)
                {
                    // The stored credentials are used without a dialog; a refusal still shows its
                    // message and leaves the add-in logged out.
                    Login(auto, auto.Username, auto.Password);
                }
                else
                {
                    AskLogin();
                }
            }
            // Runs on every branch, including a refused or cancelled login, so the ribbon buttons
            // follow whatever state resulted.
            Globals.Ribbons.LantaLioRibbon.setRepoDBButtons();
        }

        private static void AskLogin()
        {
            // These controls are laid out by FieldsDialog and read here once Ask returns true.
            var cmbConnection = new ComboBox { Name = "cmbConnection", DropDownStyle = ComboBoxStyle.DropDownList };
            var txtUserName = new TextBox { Name = "txtUserName" };
            var txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };
            // The user and password stored with the connection fill the fields.
            cmbConnection.SelectedIndexChanged += (s, e) =>
            {
                SolverenAdminConnection stored = SolverenAdminConnectionService.GetConnectionByName((string)cmbConnection.SelectedItem);
                txtUserName.Text = stored.Username;
                txtPassword.Text = stored.Password;
            };
            cmbConnection.Items.AddRange(Globals.PelbeRo.AdminConnections.Select(c => (object)c.Connection.ConnectionName).ToArray());
            // The handler is attached before this line, so the selection fires it and prefills the
            // first connection's user and password.
            cmbConnection.SelectedIndex = 0;
            using (var dialog = new FieldsDialog("Login to SolverenSystem", ("SolverenSystem", cmbConnection), ("User name", txtUserName), ("Password", txtPassword)))
            {
                if (dialog.Ask())
                {
                    // The user name is trimmed but the password is not, so leading or trailing
                    // spaces count as part of it. The connection is looked up again from the name
                    // that is selected when OK is pressed.
                    Login(SolverenAdminConnectionService.GetConnectionByName((string)cmbConnection.SelectedItem), txtUserName.Text.Trim(), txtPassword.Text);
                }
            }
        }

        /// <summary>
        /// Checks the user and the password against SolverenSystem; a refusal is shown and changes nothing.
        /// </summary>
        private static void Login(SolverenAdminConnection connection, string userName, string password)
        {
            // Checked before any service is touched, so an unreachable server leaves all login
            // state as it was.
            if (!connection.Connection.isValidConnection(true, true))
            {
                TraceInfo.MessageBoxShow("SolverenSystem (" + connection.Connection.ConnectionName + ") does not answer.", LoginCaption, "OK");
                return;
            }
            // GetUser needs a connection string, so UserClientService is pointed at the server
            // ahead of SetLogin.
            UserClientService.connstring = connection.Connection.Connectionstring;
            SolverenDbUser user = UserClientService.GetUser(userName);
            // An unknown user and a wrong password get the same message.
            if (user == null || !SolverenCommon.VerifyHashedPassword(user.PasswordHash, password))
            {
                // Put back to null, the value SetLogin(null, null) leaves; LogOnOff calls Login
                // only while logged out.
                UserClientService.connstring = null;
                TraceInfo.MessageBoxShow("Unknown or expired user, or wrong password.", LoginCaption, "OK");
                return;
            }
            // The typed credentials go onto the result of ShallowClone and not onto the listed
            // connection, so AdminConnection carries exactly what was typed.
            SolverenAdminConnection login = connection.ShallowClone();
            login.Username = userName;
            login.Password = password;
            SetLogin(login, user);
        }

        /// <summary>
        /// Sets the login, or clears it with nulls: the add-in's system connection and user, the services' connection
        /// strings and the user's settings.
        /// </summary>
        private static void SetLogin(SolverenAdminConnection login, SolverenDbUser user)
        {
            // A null login gives a null string, which clears every service below in one pass.
            string connstring = login?.Connection.Connectionstring;
            DocService.connstring = connstring;
            InputTagService.connstring = connstring;
            TraceLogService.connstring = connstring;
            RdiJobService.connstring = connstring;
            UserClientService.connstring = connstring;
            AccountingObjectService.Connstring = connstring;
            InfoSetService.connectionString = connstring;
            SolverenDbSettingService.connstring = connstring;
            // Set after the services and before ReadUserSettings, which reads
            // AdminConnection.Username and writes into DbUser.
            Globals.PelbeRo.AdminConnection = login;
            Globals.PelbeRo.DbUser = user;
            if (login != null)
            {
                // The returned row is not needed here; only the values copied into DbUser matter.
                ReadUserSettings();
            }
        }

        /// <summary>
        /// The common settings of the logged-in user; their level bits and minimum password length are the user's
        /// (trace to SolverenSystem, password rules). Null when SolverenSystem gives none.
        /// </summary>
        private static DataRow ReadUserSettings()
        {
            // The settings are looked up by the logged-in user's name.
            DataSet settings = SolverenDbSettingService.ReadLantaLioDbSettingsFromDB(Globals.PelbeRo.AdminConnection.Username);
            // A null set, no table or no row all give null, and DbUser keeps its earlier values.
            DataRow row = settings != null && settings.Tables.Count > 0 && settings.Tables[0].Rows.Count > 0 ? settings.Tables[0].Rows[0] : null;
            if (row != null)
            {
                // A direct cast: the column must hold an int. The minimum length goes through its
                // text and ConvertToIntNullAsZero instead.
                Globals.PelbeRo.DbUser.GlobalLantaLioDbLevel = (int)row["LantaLioDbLevel"];
                Globals.PelbeRo.DbUser.PasswordLength = SolverenCommon.ConvertToIntNullAsZero(row["MinPasswordLength"].ToString());
            }
            return row;
        }

        /// <summary>
        /// The local settings, and when logged in the common settings of SolverenSystem.
        /// </summary>
        public static void EditSettings()
        {
            Settings local = Globals.PelbeRo.Settings;
            var txtComputerName = new TextBox { Name = "txtComputerName", Text = local.ComputerName };
            var txtCurrentUser = new TextBox { Name = "txtCurrentUser", Text = local.CurrentUser };
            var txtLicenseService = new TextBox { Name = "txtLicenseService", Text = local.LicenseService };
            var txtDefaultSmartScreen = new TextBox { Name = "txtDefaultSmartScreen" };
            var lstLevel = new CheckedListBox { Name = "lstLevel", Height = 230, CheckOnClick = true };
            var txtDefaultConnection = new TextBox { Name = "txtDefaultConnection" };
            var txtMinPasswordLength = new TextBox { Name = "txtMinPasswordLength" };
            // The local fields always show; the common ones are added only when logged in and a
            // settings row is read.
            var fields = new List<(string, Control)> { ("Computer name", txtComputerName), ("Current user", txtCurrentUser), ("Licence service", txtLicenseService) };
            // Reading again also refreshes DbUser's level and minimum password length before the
            // dialog opens.
            DataRow common = Globals.PelbeRo.AdminConnection == null ? null : ReadUserSettings();
            if (common != null)
            {
                txtDefaultSmartScreen.Text = common["DefaultSmartScreenID"].ToString();
                // Items are added in LevelBits order, so item i is LevelBits[i], which the save
                // loop relies on. For example, level 5 (1 | 4) checks "Smart selections" and the
                // EWR running trace.
                foreach (var bit in LevelBits)
                {
                    lstLevel.Items.Add(bit.Label, ((int)common["LantaLioDbLevel"] & bit.Bit) != 0);
                }
                txtDefaultConnection.Text = common["DefaultConnectionId"].ToString();
                txtMinPasswordLength.Text = common["MinPasswordLength"].ToString();
                fields.Add(("Default smart screen (id)", txtDefaultSmartScreen));
                fields.Add(("Level", lstLevel));
                fields.Add(("Default connection (id)", txtDefaultConnection));
                fields.Add(("Minimum password length", txtMinPasswordLength));
            }
            using (var dialog = new FieldsDialog("Settings", fields.ToArray()))
            {
                // Cancel leaves both the local and the common settings untouched.
                if (!dialog.Ask())
                {
                    return;
                }
                local.ComputerName = txtComputerName.Text.Trim();
                local.CurrentUser = txtCurrentUser.Text.Trim();
                local.LicenseService = txtLicenseService.Text.Trim();
                // The local settings are saved whether or not there are common settings.
                SolverenSettingService.SaveSettingsToFileWithEncryption();
                if (common != null)
                {
                    // Bits that the list does not name stay as they are.
                    int level = (int)common["LantaLioDbLevel"];
                    // Example: a level of 517 (512 + 4 + 1) with the EWR running trace unchecked
                    // gives 513. Bit 512 has no item, so it stays.
                    for (int i = 0; i < LevelBits.Length; i++)
                    {
                        level = lstLevel.GetItemChecked(i) ? level | LevelBits[i].Bit : level & ~LevelBits[i].Bit;
                    }
                    // The cloud image settings, which the dialog does not show, are sent as they were read.
                    SolverenDbSettingService.SaveLantaLioDbSettingsToDb(Globals.PelbeRo.AdminConnection.Username,
                        SolverenCommon.ConvertToIntNullAsZero(txtDefaultSmartScreen.Text), level, SolverenCommon.ConvertToIntNullAsNull(txtDefaultConnection.Text),
                        common["SolverenCloudImageURI"] as string, common["SolverenCloudImageQS"] as string, common["SolverenCloudImageContentType"] as string,
                        SolverenCommon.ConvertToIntNullAsZero(txtMinPasswordLength.Text));
                    // Read back so that DbUser's level and minimum length match what was just
                    // saved.
                    ReadUserSettings();
                }
            }
        }

        /// <summary>
        /// The logged-in user's password, checked against the user's password rules, in SolverenSystem and in the
        /// stored system connection; when logged out, the Local Admin password, in Local Admin Mode.
        /// </summary>
        public static void ChangePassword()
        {
            SolverenAdminConnection login = Globals.PelbeRo.AdminConnection;
            // Logged out and outside Local Admin Mode there is no password to change.
            if (login == null && !Globals.PelbeRo.Settings.LocalAdminMode)
            {
                TraceInfo.MessageBoxShow("Log in to change your password, or enter Local Admin Mode to change the Local Admin password.", PasswordCaption, "OK");
                return;
            }
            // A new password is always typed twice.
            string password = AskPassword(login == null ? "New Local Admin password" : "New password for " + login.Username, true);
            if (password == null)
            {
                return;
            }
            // Reached only in Local Admin Mode, by the check above; the user's password rules do
            // not apply to this password.
            if (login == null)
            {
                Globals.PelbeRo.Settings.LocalAdminPasswordHash = SolverenCommon.GeneratePasswordHash(password);
                SolverenSettingService.SaveSettingsToFileWithEncryption();
                TraceInfo.MessageBoxShow("The Local Admin password is changed.", PasswordCaption, "OK");
                return;
            }
            // Any non-empty text from TestPassword is shown as is and stops the change; an empty
            // string lets it go on.
            string broken = Globals.PelbeRo.DbUser.TestPassword(password, login.Username);
            if (broken != "")
            {
                TraceInfo.MessageBoxShow(broken, PasswordCaption, "OK");
                return;
            }
            // Hashed once, so the same value is sent and then compared.
            string hash = SolverenCommon.GeneratePasswordHash(password);
            UserClientService.UpdateUserPassword(login.Username, Globals.PelbeRo.DbUser.Id, hash);
            // The update logs its errors and says nothing: the stored hash tells.
            if (UserClientService.GetUser(login.Username)?.PasswordHash != hash)
            {
                TraceInfo.MessageBoxShow("The password could not be changed in SolverenSystem.", PasswordCaption, "OK");
                return;
            }
            // Only after SolverenSystem holds the new hash are the in-memory user, the login and
            // the stored connection updated, so a failure leaves all three on the old password.
            Globals.PelbeRo.DbUser.PasswordHash = hash;
            login.Password = password;
            // The stored connection gets the new password as well, so auto login and the prefilled
            // login dialog use it next time.
            SolverenAdminConnectionService.UpdateConnection(login.Connection.ConnectionName, login.Username, password);
            SolverenAdminConnectionService.SaveConnectionsToFile();
            TraceInfo.MessageBoxShow("The password of " + login.Username + " is changed.", PasswordCaption, "OK");
        }

        /// <summary>
        /// Local Admin Mode on or off. It is entered with the Local Admin password; the first entry sets it.
        /// </summary>
        public static void ToggleLocalAdmin()
        {
            Settings settings = Globals.PelbeRo.Settings;
            if (!settings.LocalAdminMode)
            {
                // An empty hash means no password has been set yet. The first entry asks twice and
                // sets the password without checking it.
                bool first = settings.LocalAdminPasswordHash == "";
                string password = AskPassword(first ? "Set the Local Admin password" : "Local Admin password", first);
                if (password == null)
                {
                    return;
                }
                if (first)
                {
                    settings.LocalAdminPasswordHash = SolverenCommon.GeneratePasswordHash(password);
                }
                else if (!SolverenCommon.VerifyHashedPassword(settings.LocalAdminPasswordHash, password))
                {
                    TraceInfo.MessageBoxShow("Wrong Local Admin password.", "Local Admin Mode", "OK");
                    return;
                }
            }
            // Reached when leaving the mode, which needs no password, or after the password was
            // set or verified.
            settings.LocalAdminMode = !settings.LocalAdminMode;
            SaveModes();
        }

        /// <summary>
        /// Switched with no password and no login.
        /// </summary>
        public static void ToggleDeveloperMode()
        {
            Globals.PelbeRo.Settings.DeveloperMode = !Globals.PelbeRo.Settings.DeveloperMode;
            SaveModes();
        }

        /// <summary>
        /// Used by both mode switches: the settings file keeps the mode, and the ribbon buttons
        /// follow it.
        /// </summary>
        private static void SaveModes()
        {
            SolverenSettingService.SaveSettingsToFileWithEncryption();
            Globals.Ribbons.LantaLioRibbon.setRepoDBButtons();
        }

        /// <summary>
        /// A password typed once, or twice when it is a new one; null when the dialog is cancelled or the two differ.
        /// </summary>
        private static string AskPassword(string text, bool twice)
        {
            var txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };
            var txtRepeat = new TextBox { Name = "txtRepeat", UseSystemPasswordChar = true };
            using (var dialog = twice ? new FieldsDialog(text, ("Password", txtPassword), ("Repeat password", txtRepeat)) : new FieldsDialog(text, ("Password", txtPassword)))
            {
                if (!dialog.Ask())
                {
                    return null;
                }
                // The two texts are compared exactly as typed, without trimming.
                if (twice && txtPassword.Text != txtRepeat.Text)
                {
                    TraceInfo.MessageBoxShow("The two passwords differ.", text, "OK");
                    return null;
                }
                return txtPassword.Text;
            }
        }
    }

    /// <summary>
    /// A dialog of labelled fields with OK and Cancel.
    /// </summary>
    internal class FieldsDialog : Form
    {
        public FieldsDialog(string text, params (string Label, Control Control)[] fieldList)
        {
            Text = text;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Two columns: labels get a fixed 170 px and the controls take the rest of the width.
            var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (var field in fieldList)
            {
                // Each pair is placed by the same AddField helper that ConnectionsEditorForm uses.
                ConnectionsEditorForm.AddField(fields, field.Label, field.Control);
            }
            // Flowing right to left, Cancel, added first, sits at the far right, with OK to its
            // left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            // Enter presses OK and Esc presses Cancel; each closes the form with its DialogResult.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.Add(fields);
            Controls.Add(buttons);
            // The height fits the fields' preferred height at 480 px wide, plus the button row and
            // 8 px. For example, fields 200 px high give 200 + 36 + 8 = 244.
            ClientSize = new Size(480, fields.GetPreferredSize(new Size(480, 0)).Height + buttons.Height + 8);
        }

        public bool Ask()
        {
            // Closing the window any other way than OK, the title bar's close button included,
            // gives false.
            return ShowDialog(new LantaLioRibbon.ParentWnd()) == DialogResult.OK;
        }
    }

    /// <summary>
    /// SolverenSystem Connections: the system connections (SQL Server) with the user to log in as, kept with
    /// SolverenAdminConnectionService.
    /// </summary>
    internal class SystemConnectionsForm : ConnectionsEditorForm
    {
        /// <summary>
        /// The fields added here go beyond the name, connection string, server and port that the
        /// base form shows.
        /// </summary>
        private readonly TextBox txtUserName = new TextBox { Name = "txtUserName" };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };
        private readonly CheckBox chkAutoLogin = new CheckBox { Name = "chkAutoLogin" };
        private readonly ComboBox cmbAuthenticationMethod = new ComboBox { Name = "cmbAuthenticationMethod" };

        public SystemConnectionsForm()
            : base("SolverenSystem Connections")
        {
            // Only one method is listed, but the combo box keeps the default DropDown style, so
            // other text can be typed.
            cmbAuthenticationMethod.Items.Add("UsernameAndPassword");
            AddField("Name", txtName);
            AddField("Connection string", txtConnectionString);
            AddField("Server", txtServer);
            AddField("Port", txtPort);
            AddField("User name", txtUserName);
            AddField("Password", txtPassword);
            AddField("Auto login", chkAutoLogin);
            AddField("Authentication", cmbAuthenticationMethod);
            ListConnections(null);
        }

        /// <summary>
        /// The connection names, in list order.
        /// </summary>
        protected override IEnumerable<string> Names => Globals.PelbeRo.AdminConnections.Select(c => c.Connection.ConnectionName);

        /// <summary>
        /// A null or unknown name fills every field with its empty default; the result tells
        /// whether a connection was found.
        /// </summary>
        protected override bool ShowConnection(string name)
        {
            SolverenAdminConnection connection = name == null ? null : SolverenAdminConnectionService.GetConnectionByName(name);
            txtName.Text = connection?.Connection.ConnectionName ?? "";
            txtConnectionString.Text = connection?.Connection.Connectionstring ?? "";
            txtServer.Text = connection?.Connection.Server ?? "";
            txtPort.Text = connection?.Connection.Port ?? "";
            txtUserName.Text = connection?.Username ?? "";
            txtPassword.Text = connection?.Password ?? "";
            // Checked only when the stored text is exactly "True".
            chkAutoLogin.Checked = connection?.AutoLogin == bool.TrueString;
            cmbAuthenticationMethod.Text = connection?.AuthenticationMethod ?? "UsernameAndPassword";
            return connection != null;
        }

        private SolverenAdminConnection ConnectionFromFields()
        {
            // Always built as an MSSQL connection from the current fields. The password is taken
            // untrimmed, like at login.
            return new SolverenAdminConnection(SolverenConnectionService.GetSolverenConnection(txtName.Text.Trim(), txtConnectionString.Text,
                    SolverenConnection.CONN_TYPE_MSSQL, txtServer.Text.Trim(), txtPort.Text.Trim(), "", null, null, 0, "", ""),
                txtUserName.Text.Trim(), txtPassword.Text, chkAutoLogin.Checked.ToString(), cmbAuthenticationMethod.Text);
        }

        protected override void Store(string replaced)
        {
            // A new connection is built from the fields on each store, and the file is saved after
            // every change.
            Put(Globals.PelbeRo.AdminConnections, c => c.Connection.ConnectionName, replaced, ConnectionFromFields());
            SolverenAdminConnectionService.SaveConnectionsToFile();
        }

        protected override void Remove(string name)
        {
            // Every connection with that name goes, duplicates included.
            Globals.PelbeRo.AdminConnections.RemoveAll(c => c.Connection.ConnectionName == name);
            SolverenAdminConnectionService.SaveConnectionsToFile();
        }

        /// <summary>
        /// Tests the fields as typed, without storing them.
        /// </summary>
        protected override bool Works() => ConnectionFromFields().Connection.isValidConnection(true, true);
    }
}
