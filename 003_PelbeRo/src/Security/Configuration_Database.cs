using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.DataService;
using PelbeRo;
using PelbeRo.DataService;

namespace Lantalio.Report.Security
{
    /// <summary>
    /// The Connections editor: lists the user's connections and adds, edits, tests and deletes
    /// them; every change is saved to the connections file at once.
    /// </summary>
    public static class Configuration_Database
    {
        public static void change_database()
        {
            using (var form = new ConnectionsForm())
            {
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        private class ConnectionsForm : Form
        {
            private readonly ListBox lstConnections = new ListBox { Name = "lstConnections", Dock = DockStyle.Left, Width = 180 };
            private readonly TextBox txtName = new TextBox { Name = "txtName" };
            private readonly ComboBox cmbType = new ComboBox { Name = "cmbType", DropDownStyle = ComboBoxStyle.DropDownList };
            private readonly TextBox txtConnectionString = new TextBox { Name = "txtConnectionString", Multiline = true, Height = 60 };
            private readonly TextBox txtServer = new TextBox { Name = "txtServer" };
            private readonly TextBox txtPort = new TextBox { Name = "txtPort" };
            private readonly TextBox txtSchema = new TextBox { Name = "txtSchema" };
            private readonly TextBox txtTimeout = new TextBox { Name = "txtTimeout" };
            private readonly TextBox txtLeftIdentifier = new TextBox { Name = "txtLeftIdentifier" };
            private readonly TextBox txtRightIdentifier = new TextBox { Name = "txtRightIdentifier" };

            public ConnectionsForm()
            {
                Text = "Connections";
                Size = new Size(720, 460);
                StartPosition = FormStartPosition.CenterParent;
                cmbType.Items.AddRange(new object[]
                {
                    SolverenConnection.CONN_TYPE_ODBC, SolverenConnection.CONN_TYPE_MSSQL, SolverenConnection.CONN_TYPE_OLEDB,
                    SolverenConnection.CONN_TYPE_IFS_APPLICATIONS
                });

                var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
                fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
                fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                AddField(fields, "Name", txtName);
                AddField(fields, "Type", cmbType);
                AddField(fields, "Connection string", txtConnectionString);
                AddField(fields, "Server", txtServer);
                AddField(fields, "Port", txtPort);
                AddField(fields, "Schema", txtSchema);
                AddField(fields, "Timeout (s)", txtTimeout);
                AddField(fields, "Left identifier", txtLeftIdentifier);
                AddField(fields, "Right identifier", txtRightIdentifier);

                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var btnClose = AddButton(buttons, "btnClose", "Close", (s, e) => Close());
                AddButton(buttons, "btnDelete", "Delete", (s, e) => DeleteConnection());
                AddButton(buttons, "btnTest", "Test", (s, e) => TestConnection());
                AddButton(buttons, "btnSave", "Save", (s, e) => SaveConnection());
                AddButton(buttons, "btnNew", "New", (s, e) => ShowConnection(null));
                AcceptButton = btnClose;
                CancelButton = btnClose;

                Controls.Add(fields);
                Controls.Add(lstConnections);
                Controls.Add(buttons);
                lstConnections.SelectedIndexChanged += (s, e) => ShowConnection(lstConnections.SelectedItem as string);
                ListConnections(null);
            }

            private static void AddField(TableLayoutPanel fields, string label, Control control)
            {
                control.Dock = DockStyle.Fill;
                fields.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
                fields.Controls.Add(control);
            }

            private static Button AddButton(FlowLayoutPanel buttons, string name, string text, EventHandler click)
            {
                var button = new Button { Name = name, Text = text };
                button.Click += click;
                buttons.Controls.Add(button);
                return button;
            }

            private void ListConnections(string selected)
            {
                lstConnections.Items.Clear();
                lstConnections.Items.AddRange(Globals.PelbeRo.Connections.Select(c => (object)c.ConnectionName).ToArray());
                if (selected != null && lstConnections.Items.Contains(selected))
                {
                    lstConnections.SelectedItem = selected;
                }
                else
                {
                    ShowConnection(null);
                }
            }

            /// <summary>
            /// The fields of the named connection, or empty ones for a new ODBC connection.
            /// </summary>
            private void ShowConnection(string name)
            {
                SolverenConnection connection = name == null ? null : new SolverenConnectionServiceExcel().GetConnectionByName(name);
                txtName.Text = connection?.ConnectionName ?? "";
                cmbType.SelectedItem = connection?.ConnectionType ?? SolverenConnection.CONN_TYPE_ODBC;
                txtConnectionString.Text = connection == null ? "" : connection._storedConnectionstring ?? connection.Connectionstring;
                txtServer.Text = connection?.Server ?? "";
                txtPort.Text = connection?.Port ?? "";
                txtSchema.Text = connection?.DefaultSchema ?? "";
                txtTimeout.Text = (connection?.TimeOut ?? 300).ToString();
                txtLeftIdentifier.Text = connection?.LeftIdentifier ?? "";
                txtRightIdentifier.Text = connection?.RightIdentifier ?? "";
                if (connection == null)
                {
                    lstConnections.ClearSelected();
                }
            }

            private SolverenConnection ConnectionFromFields()
            {
                int timeout;
                return SolverenConnectionService.GetSolverenConnection(txtName.Text.Trim(), txtConnectionString.Text, (string)cmbType.SelectedItem,
                    txtServer.Text.Trim(), txtPort.Text.Trim(), txtSchema.Text.Trim(), null, int.TryParse(txtTimeout.Text, out timeout) ? timeout : (int?)null,
                    0, "", "", null, txtLeftIdentifier.Text, txtRightIdentifier.Text);
            }

            /// <summary>
            /// Replaces the selected connection, or the one of the same name, or adds a new one.
            /// </summary>
            private void SaveConnection()
            {
                SolverenConnection connection = ConnectionFromFields();
                if (connection.ConnectionName == "")
                {
                    MessageBox.Show(this, "A connection needs a name.", Text);
                    return;
                }
                string replaced = lstConnections.SelectedItem as string ?? connection.ConnectionName;
                int index = Globals.PelbeRo.Connections.FindIndex(c => c.ConnectionName.Equals(replaced, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    Globals.PelbeRo.Connections[index] = connection;
                }
                else
                {
                    Globals.PelbeRo.Connections.Add(connection);
                }
                new SolverenConnectionServiceExcel().SaveConnectionsToFile();
                ListConnections(connection.ConnectionName);
            }

            private void DeleteConnection()
            {
                if (lstConnections.SelectedItem is string name)
                {
                    Globals.PelbeRo.Connections.RemoveAll(c => c.ConnectionName == name);
                    new SolverenConnectionServiceExcel().SaveConnectionsToFile();
                    ListConnections(null);
                }
            }

            private void TestConnection()
            {
                SolverenConnection connection = ConnectionFromFields();
                MessageBox.Show(this, connection.isValidConnection(true, true) ? "The connection works." : "The connection does not work.", Text);
            }
        }
    }
}
