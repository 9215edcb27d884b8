/*
 * Opens a modal editor over the application's global list of connections, where the user picks a
 * name to show its fields, edits them, and then saves, tests or deletes. The generic base form
 * owns the list box, the field grid and the buttons. It calls back into the concrete form to read
 * names, fill fields, store, remove and test. Store and Remove change the shared in-memory list
 * first and then write the whole list to the connections file. After each change the list box is
 * rebuilt from that same list.
 */
using System;
using System.Collections.Generic;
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
            // The using block disposes the form once the modal dialog has closed.
            using (var form = new ConnectionsForm())
            {
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        private class ConnectionsForm : ConnectionsEditorForm
        {
            private readonly ComboBox cmbType = new ComboBox { Name = "cmbType", DropDownStyle = ComboBoxStyle.DropDownList };
            private readonly TextBox txtSchema = new TextBox { Name = "txtSchema" };
            private readonly TextBox txtTimeout = new TextBox { Name = "txtTimeout" };
            private readonly TextBox txtLeftIdentifier = new TextBox { Name = "txtLeftIdentifier" };
            private readonly TextBox txtRightIdentifier = new TextBox { Name = "txtRightIdentifier" };

            public ConnectionsForm()
                : base("Connections")
            {
                // These four types are the only choices, and ODBC is the default that
                // ShowConnection picks for a new connection.
                cmbType.Items.AddRange(new object[]
                {
                    SolverenConnection.CONN_TYPE_ODBC, SolverenConnection.CONN_TYPE_MSSQL, SolverenConnection.CONN_TYPE_OLEDB,
                    SolverenConnection.CONN_TYPE_IFS_APPLICATIONS
                });
                // Fields are added in pairs, so each call makes one grid row, and the call order
                // is the row order from top to bottom.
                AddField("Name", txtName);
                AddField("Type", cmbType);
                AddField("Connection string", txtConnectionString);
                AddField("Server", txtServer);
                AddField("Port", txtPort);
                AddField("Schema", txtSchema);
                AddField("Timeout (s)", txtTimeout);
                AddField("Left identifier", txtLeftIdentifier);
                AddField("Right identifier", txtRightIdentifier);
                // This runs only after every field exists, because with no selection
                // ShowConnection fills all of them with new-connection defaults.
                ListConnections(null);
            }

            /// <summary>
            /// Put and RemoveAll change this same list, so ListConnections shows a change as soon
            /// as it is made.
            /// </summary>
            protected override IEnumerable<string> Names => Globals.PelbeRo.Connections.Select(c => c.ConnectionName);

            /// <summary>
            /// The fields of the named connection, or empty ones for a new ODBC connection.
            /// </summary>
            protected override bool ShowConnection(string name)
            {
                // A null name, or a name that is not found, leaves connection null, so the method
                // returns false and the caller clears the list selection.
                SolverenConnection connection = name == null ? null : new SolverenConnectionServiceExcel().GetConnectionByName(name);
                txtName.Text = connection?.ConnectionName ?? "";
                cmbType.SelectedItem = connection?.ConnectionType ?? SolverenConnection.CONN_TYPE_ODBC;
                // The stored connection string is shown when there is one; otherwise the
                // Connectionstring value is shown.
                txtConnectionString.Text = connection == null ? "" : connection._storedConnectionstring ?? connection.Connectionstring;
                txtServer.Text = connection?.Server ?? "";
                txtPort.Text = connection?.Port ?? "";
                txtSchema.Text = connection?.DefaultSchema ?? "";
                // A new connection starts with a timeout of 300 seconds.
                txtTimeout.Text = (connection?.TimeOut ?? 300).ToString();
                txtLeftIdentifier.Text = connection?.LeftIdentifier ?? "";
                txtRightIdentifier.Text = connection?.RightIdentifier ?? "";
                return connection != null;
            }

            /// <summary>
            /// Builds a connection from the current, unsaved fields, so both Save and Test use what
            /// is typed rather than what is stored.
            /// </summary>
            private SolverenConnection ConnectionFromFields()
            {
                int timeout;
                // Name, server, port and schema are trimmed, but the connection string and
                // identifiers are not; timeout text that does not parse, such as "abc", gives
                // null, while "60" gives 60.
                return SolverenConnectionService.GetSolverenConnection(txtName.Text.Trim(), txtConnectionString.Text, (string)cmbType.SelectedItem,
                    txtServer.Text.Trim(), txtPort.Text.Trim(), txtSchema.Text.Trim(), null, int.TryParse(txtTimeout.Text, out timeout) ? timeout : (int?)null,
                    0, "", "", null, txtLeftIdentifier.Text, txtRightIdentifier.Text);
            }

            protected override void Store(string replaced)
            {
                // The list is changed before the file is written, so the file always receives the
                // whole updated list.
                Put(Globals.PelbeRo.Connections, c => c.ConnectionName, replaced, ConnectionFromFields());
                new SolverenConnectionServiceExcel().SaveConnectionsToFile();
            }

            protected override void Remove(string name)
            {
                // Only names that match exactly, including case, are removed, whereas Put matches
                // replaced names ignoring case.
                Globals.PelbeRo.Connections.RemoveAll(c => c.ConnectionName == name);
                new SolverenConnectionServiceExcel().SaveConnectionsToFile();
            }

            /// <summary>
            /// Test reports the result for the fields as typed, even if they have not been saved.
            /// </summary>
            protected override bool Works() => ConnectionFromFields().isValidConnection(true, true);
        }
    }

    /// <summary>
    /// The frame of a connections editor: the names on the left, the fields, and New, Save, Test, Delete and Close;
    /// the editor of each kind of connection adds its fields and says how a connection is shown, kept and tested.
    /// </summary>
    internal abstract class ConnectionsEditorForm : Form
    {
        private readonly ListBox lstConnections = new ListBox { Name = "lstConnections", Dock = DockStyle.Left, Width = 180 };
        private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
        protected readonly TextBox txtName = new TextBox { Name = "txtName" };
        protected readonly TextBox txtConnectionString = new TextBox { Name = "txtConnectionString", Multiline = true, Height = 60 };
        protected readonly TextBox txtServer = new TextBox { Name = "txtServer" };
        protected readonly TextBox txtPort = new TextBox { Name = "txtPort" };

        protected ConnectionsEditorForm(string text)
        {
            Text = text;
            Size = new Size(720, 460);
            StartPosition = FormStartPosition.CenterParent;
            // The label column is fixed at 130 pixels, and the control column takes the rest of
            // the width.
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // Right-to-left flow puts the first button added, Close, at the far right, and New at
            // the far left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnClose = AddButton(buttons, "btnClose", "Close", (s, e) => Close());
            AddButton(buttons, "btnDelete", "Delete", (s, e) => DeleteConnection());
            AddButton(buttons, "btnTest", "Test", (s, e) => MessageBox.Show(this, Works() ? "The connection works." : "The connection does not work.", Text));
            AddButton(buttons, "btnSave", "Save", (s, e) => SaveConnection());
            AddButton(buttons, "btnNew", "New", (s, e) => ShowOrClear(null));
            // Enter and Escape both close the form, so Save has to be clicked.
            AcceptButton = btnClose;
            CancelButton = btnClose;

            // Docking follows the reverse of the add order, so the button bar, added last, docks
            // first along the bottom under the list; the list then takes the left side, and the
            // fields fill the top of the remaining space.
            Controls.Add(fields);
            Controls.Add(lstConnections);
            Controls.Add(buttons);
            lstConnections.SelectedIndexChanged += (s, e) => ShowOrClear(lstConnections.SelectedItem as string);
        }

        protected abstract IEnumerable<string> Names { get; }

        /// <summary>
        /// Fills the fields from the named connection, or empties them for a new one; false when there is none.
        /// </summary>
        protected abstract bool ShowConnection(string name);

        /// <summary>
        /// Keeps the connection of the fields in place of the one named replaced, or as a new one, and saves the file.
        /// </summary>
        protected abstract void Store(string replaced);

        protected abstract void Remove(string name);

        /// <summary>
        /// Puts the connection in place of the one named replaced, or adds it.
        /// </summary>
        protected static void Put<T>(List<T> connections, Func<T, string> name, string replaced, T connection)
        {
            // Names are matched ignoring case, so "SALES" replaces "Sales"; when no match is
            // found, or replaced is null, the connection is appended.
            int index = connections.FindIndex(c => name(c).Equals(replaced, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                connections[index] = connection;
            }
            else
            {
                connections.Add(connection);
            }
        }

        protected abstract bool Works();

        protected void AddField(string label, Control control)
        {
            AddField(fields, label, control);
        }

        /// <summary>
        /// Docking the control to Fill stretches it across the second column, which has the 100
        /// percent width.
        /// </summary>
        internal static void AddField(TableLayoutPanel fields, string label, Control control)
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

        protected void ListConnections(string selected)
        {
            lstConnections.Items.Clear();
            lstConnections.Items.AddRange(Names.Select(n => (object)n).ToArray());
            // Contains compares strings exactly, so a name that is no longer listed falls through
            // to clearing the fields.
            if (selected != null && lstConnections.Items.Contains(selected))
            {
                // Selecting an item raises SelectedIndexChanged, and the constructor's handler
                // then refills the fields from that connection.
                lstConnections.SelectedItem = selected;
            }
            else
            {
                ShowOrClear(null);
            }
        }

        /// <summary>
        /// Clearing the selection after an empty or unknown name means a later Save adds a new
        /// connection instead of replacing the one that was selected.
        /// </summary>
        private void ShowOrClear(string name)
        {
            if (!ShowConnection(name))
            {
                lstConnections.ClearSelected();
            }
        }

        /// <summary>
        /// Replaces the selected connection, or the one of the same name, or adds a new one.
        /// </summary>
        private void SaveConnection()
        {
            string name = txtName.Text.Trim();
            // A name that is empty after trimming is refused, and nothing is stored.
            if (name == "")
            {
                MessageBox.Show(this, "A connection needs a name.", Text);
                return;
            }
            // The selected name is replaced, so renaming works: with "Sales" selected and "Sales2"
            // typed, the Sales entry becomes Sales2, and with nothing selected the typed name
            // itself is matched.
            Saving(() => Store(lstConnections.SelectedItem as string ?? name));
            // The list is rebuilt even if saving failed, and it reselects the trimmed name.
            ListConnections(name);
        }

        private void DeleteConnection()
        {
            // With nothing selected, Delete does nothing, and it never asks for confirmation.
            if (lstConnections.SelectedItem is string name)
            {
                Saving(() => Remove(name));
                ListConnections(null);
            }
        }

        /// <summary>
        /// Runs a change that saves the connections file; a file that could not be read, and so is not saved over,
        /// says so in a message.
        /// </summary>
        private void Saving(Action change)
        {
            // Only IOException is caught and shown in a message, so any other exception still
            // propagates out of the button click.
            try
            {
                change();
            }
            catch (System.IO.IOException ex)
            {
                MessageBox.Show(this, ex.Message, Text);
            }
        }
    }
}
