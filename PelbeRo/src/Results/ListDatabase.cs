/*
 * Lists the tables and views of a chosen connection in a tree, with each one's columns and their
 * types, and shows the catalog columns of the one selected in a grid. The List button builds a new
 * connection from the combo's name, fills its schema first with tables and then with views, and
 * AddNodes turns the connection's DbSchema tables into nodes that carry their DataTable in Tag.
 * Selecting a node passes that Tag to ShowColumns, which works on the same connection field that
 * List last set, so columns can only be shown after a listing has filled the tree.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using NLog;
using PelbeRo;
using PelbeRo.DataService;

namespace Lantalio.Report.Results
{
    /// <summary>
    /// List Database: the tables and views of a connection with their columns, from the connection's schema
    /// methods; a chosen table's or view's columns are shown in detail.
    /// </summary>
    public class ListDatabase : Form
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly ComboBox cmbConnection = new ComboBox { Name = "cmbConnection", DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
        private readonly TreeView treeSchema = new TreeView { Name = "treeSchema", Dock = DockStyle.Left, Width = 320 };
        private readonly DataGridView gridColumns = new DataGridView { Name = "gridColumns", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        /// <summary>
        /// Set by each List and read by ShowColumns; it is replaced before the schema calls, so it
        /// is set even when a listing fails.
        /// </summary>
        private SolverenConnection connection;

        public ListDatabase()
        {
            Text = "List Database";
            Size = new Size(900, 560);
            cmbConnection.Items.AddRange(Globals.PelbeRo.Connections.Select(c => (object)c.ConnectionName).ToArray());
            // With no connections defined nothing is selected, and List then passes null as the
            // connection name.
            if (cmbConnection.Items.Count > 0)
            {
                cmbConnection.SelectedIndex = 0;
            }
            var btnList = new Button { Name = "btnList", Text = "List" };
            btnList.Click += (s, e) => ListSchema();
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            top.Controls.AddRange(new Control[] { cmbConnection, btnList });
            // Only table and view nodes carry a DataTable in Tag; label and column nodes give
            // null, which ShowColumns ignores.
            treeSchema.AfterSelect += (s, e) => ShowColumns(e.Node.Tag as DataTable);
            // The Fill grid is added first and the top panel last because WinForms docks from the
            // last added control backwards: the panel takes the top strip, the tree the left side,
            // and the grid the rest.
            Controls.Add(gridColumns);
            Controls.Add(treeSchema);
            Controls.Add(top);
        }

        /// <summary>
        /// Lists the tables, then the views, of the chosen connection; an error of the connection is shown.
        /// </summary>
        private void ListSchema()
        {
            // Cleared before connecting, so a failed listing leaves only the nodes it added before
            // failing.
            treeSchema.Nodes.Clear();
            try
            {
                connection = new SolverenConnectionServiceExcel().GetNewConnectionByName(cmbConnection.SelectedItem as string);
                // AddNodes reads connection.DbSchema as it stands, so each schema call must come
                // just before the AddNodes of its label.
                connection.GetSimpleTableSchema();
                AddNodes("Tables");
                connection.GetSimpleViewSchema();
                AddNodes("Views");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("List Database: {0}", ex));
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds one parent node for the label, one child per schema table with the DataTable in
        /// Tag, and one grandchild per column as name and type, e.g. an Int32 column ID gives "ID
        /// (Int32)".
        /// </summary>
        private void AddNodes(string label)
        {
            var parent = treeSchema.Nodes.Add(label);
            foreach (DataTable table in connection.DbSchema.Tables)
            {
                var node = parent.Nodes.Add(table.TableName);
                node.Tag = table;
                foreach (DataColumn column in table.Columns)
                {
                    node.Nodes.Add(column.ColumnName + " (" + column.DataType.Name + ")");
                }
            }
            parent.Expand();
        }

        /// <summary>
        /// The catalog's columns of a table or view (GetColumnsSchema).
        /// </summary>
        private void ShowColumns(DataTable table)
        {
            if (table == null)
            {
                return;
            }
            // When the connection has no DefaultSchema, the table name holds the schema plus one
            // separator character as a prefix, which is cut off: schema "dbo" and name
            // "dbo.Orders" give Substring(4), "Orders"; with a default schema the name is passed
            // as it is.
            var schema = table.ExtendedProperties[SolverenConnection.TABLE_SCHEMA]?.ToString();
            var name = string.IsNullOrEmpty(connection.DefaultSchema) ? table.TableName.Substring(schema.Length + 1) : table.TableName;
            try
            {
                // On failure the error is logged and shown, and the grid keeps what it showed
                // before.
                gridColumns.DataSource = connection.GetColumnsSchema(schema, name);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("List Database: {0}", ex));
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
