using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Report.Security;
using LanteNor.Classes;
using PelbeRo;
using PelbeRo.Classes;
using PelbeRo.DataService;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        public static void execRegisterSpreadsheet() => Registration.RegisterServer();
    }
}

namespace Lantalio.Report.Security
{
    /// <summary>
    /// Register (the add-in's licence, with the versions) and Register Servers (the licence row of the system DB's
    /// server): both ask the licence service (LantalioLicenseUtil) and show its answer. Only a key that the service
    /// gave is stored.
    /// </summary>
    public static class Registration
    {
        private const string Service = "Prod";

        public static string AddInVersion => typeof(Registration).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The versions and the registration fields; Register, Reregister or Unregister sends them to the service
        /// (Ewr licences through its Ewr call) and shows its answer.
        /// </summary>
        public static void Register()
        {
            var txtCustomerNumber = new TextBox { Name = "txtCustomerNumber" };
            var txtCustomerPin = new TextBox { Name = "txtCustomerPin" };
            var txtUserEmail = new TextBox { Name = "txtUserEmail" };
            var chkAcceptsEmail = new CheckBox { Name = "chkAcceptsEmail" };
            var cmbLicenseType = new ComboBox { Name = "cmbLicenseType", DropDownStyle = ComboBoxStyle.DropDownList };
            cmbLicenseType.Items.AddRange(new object[] { "Developer", "Reader", "Ewr" });
            cmbLicenseType.SelectedIndex = 0;
            var fields = new List<(string, Control)> { ("Lantalio version", new Label { Name = "lblVersion", Text = AddInVersion }) };
            if (Globals.PelbeRo.AdminConnection != null)
            {
                fields.Add(("SolverenSystem version", new Label { Name = "lblSystemVersion", Text = Globals.PelbeRo.AdminConnection.VersionNumber() }));
            }
            fields.AddRange(new (string, Control)[]
            {
                ("Customer number", txtCustomerNumber), ("PIN", txtCustomerPin), ("E-mail", txtUserEmail), ("Accepts e-mail", chkAcceptsEmail),
                ("Licence type", cmbLicenseType)
            });
            string action = AskAction("Register", fields, "Register", "Reregister", "Unregister");
            if (action == null)
            {
                return;
            }
            Settings settings = Globals.PelbeRo.Settings;
            LantalioLicenseModel model = NewModel(txtCustomerNumber.Text, txtCustomerPin.Text, settings.ComputerName, settings.CurrentUser,
                (string)cmbLicenseType.SelectedItem, AddInVersion);
            model.UserEmail = txtUserEmail.Text.Trim();
            model.AcceptsEmail = chkAcceptsEmail.Checked;
            string answer = model.LicenseType == "Ewr"
                ? LantalioLicenseUtil.CallRestServiceEwr(action, model, Service)
                : LantalioLicenseUtil.CallRestServiceEor(action, model, Service);
            TraceInfo.MessageBoxShow(answer, "Licence service", "OK");
        }

        /// <summary>
        /// The system DB's server, its licence row and the customer to register it for; Register asks the service
        /// for the server's key and stores the row with it, or shows the refusal and stores nothing.
        /// </summary>
        public static void RegisterServer()
        {
            SolverenAdminConnection login = Globals.PelbeRo.AdminConnection;
            string server = SolverenSpreadsheetSettingService.GetServerName();
            SolverenSpreadsheetSetting row = SolverenSpreadsheetSettingService.GetRepoSpreadsheetSetting(login.Connection.Connectionstring);
            var txtCustomerNumber = new TextBox { Name = "txtCustomerNumber", Text = row?.CustomerNumber ?? "" };
            var txtCustomerPin = new TextBox { Name = "txtCustomerPin", Text = row?.CustomerPin ?? "" };
            var fields = new List<(string, Control)>
            {
                ("Server", new Label { Name = "lblServerName", Text = server }),
                ("Registered server", new Label { Name = "lblRegistered", Text = row?.ComputerName ?? "(none)" }),
                ("Key", new Label { Name = "lblKey", Text = row?.Key ?? "" }),
                ("Customer number", txtCustomerNumber), ("PIN", txtCustomerPin)
            };
            if (AskAction("Register Servers", fields, "Register") == null)
            {
                return;
            }
            LantalioLicenseModel model = NewModel(txtCustomerNumber.Text, txtCustomerPin.Text, server, login.Username, "Ewr",
                SolverenSpreadsheetSettingService.GetLicenseVersion());
            string answer = LantalioLicenseUtil.CallRestServiceEwr("register", model, Service);
            if (model.LicenseKey != "")
            {
                SolverenSpreadsheetSettingService.SaveSpreadsheetSettingsToDB(new SolverenSpreadsheetSetting
                {
                    ComputerName = server, CustomerNumber = model.CustomerNumber, CustomerPin = model.CustomerPin, Key = model.LicenseKey
                }, login.Connection.Connectionstring);
            }
            TraceInfo.MessageBoxShow(answer, "Licence service", "OK");
        }

        private static LantalioLicenseModel NewModel(string customerNumber, string customerPin, string computerName, string currentUser, string licenseType,
            string licenseVersion)
        {
            var model = new LantalioLicenseModel
            {
                CustomerNumber = customerNumber.Trim(), CustomerPin = customerPin.Trim(), ComputerName = computerName, CurrentUser = currentUser,
                LicenseType = licenseType, UserEmail = "", AcceptsEmail = false, LicenseKey = "", LicenseVersion = licenseVersion
            };
            model.AccessToken = LantalioLicenseUtil.BuildAccessTokenHash(model.CustomerNumber, model.CustomerPin, model.CurrentUser, model.LicenseVersion);
            return model;
        }

        /// <summary>
        /// The fields with a button per action (the first is the accept button) and Cancel; the action chosen, in
        /// lower case, or null when cancelled. The call follows once the dialog is closed.
        /// </summary>
        private static string AskAction(string text, List<(string, Control)> fields, params string[] actions)
        {
            string chosen = actions[0];
            using (var dialog = new FieldsDialog(text, fields.ToArray()))
            {
                var accept = (Button)dialog.AcceptButton;
                accept.Name = "btn" + actions[0];
                accept.Text = actions[0];
                foreach (string action in actions.Skip(1))
                {
                    var button = new Button { Name = "btn" + action, Text = action, DialogResult = DialogResult.OK };
                    button.Click += (s, e) => chosen = action;
                    accept.Parent.Controls.Add(button);
                }
                return dialog.Ask() ? chosen.ToLowerInvariant() : null;
            }
        }
    }
}
