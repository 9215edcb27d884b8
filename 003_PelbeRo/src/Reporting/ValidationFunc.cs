using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using PelbeRo;
using PelbeRo.DataService;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Reporting
{
    /// <summary>
    /// Validation List: a drop-down list (Excel's list validation) on the selected cells.
    /// </summary>
    public static class ValidationFunc
    {
        /// <summary>
        /// Asks for the list's source: a range, or a query whose first column gives the values on the connection
        /// picked (none for a range); then puts the list on the selected cells. An error is shown.
        /// </summary>
        public static void ShowValidationList()
        {
            Excel.Range selection = Globals.PelbeRo.Application.Selection;
            using (var form = new Form { Text = "Validation List", Size = new Size(520, 200), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                var txtSource = new TextBox { Name = "txtSource", Dock = DockStyle.Fill };
                var cmbConnection = new ComboBox { Name = "cmbConnection", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
                cmbConnection.Items.Add("");
                cmbConnection.Items.AddRange(Globals.PelbeRo.Connections.Select(c => (object)c.ConnectionName).ToArray());
                cmbConnection.SelectedIndex = 0;
                var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
                fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170));
                fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                fields.Controls.AddRange(new Control[]
                {
                    new Label { Text = "Range or query", AutoSize = true }, txtSource,
                    new Label { Text = "Connection (none for a range)", AutoSize = true }, cmbConnection
                });
                var ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(fields);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog(new LantaLioRibbon.ParentWnd()) != DialogResult.OK || txtSource.Text == "")
                {
                    return;
                }
                try
                {
                    string formula1 = cmbConnection.Text == "" ? "=" + txtSource.Text.TrimStart('=') : QueryValues(cmbConnection.Text, txtSource.Text);
                    selection.Validation.Delete();
                    selection.Validation.Add(Excel.XlDVType.xlValidateList, Excel.XlDVAlertStyle.xlValidAlertStop, Type.Missing, formula1);
                }
                catch (Exception ex)
                {
                    TraceInfo.DebugTraceInfo("ValidationFunc.ShowValidationList: " + ex);
                    MessageBox.Show(new LantaLioRibbon.ParentWnd(), ex.Message, "Validation List", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The first column of the query's rows, joined by the list separator.
        /// </summary>
        private static string QueryValues(string connectionName, string query)
        {
            SolverenConnection connection = new SolverenConnectionServiceExcel().GetNewConnectionByName(connectionName);
            connection.Query = query;
            DataTable data = connection.getDbData(true);
            return string.Join(SolverenCore.listSeparator, data.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }
    }
}
