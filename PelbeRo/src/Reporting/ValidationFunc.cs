using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Report.Security;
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
            var txtSource = new TextBox { Name = "txtSource" };
            var cmbConnection = new ComboBox { Name = "cmbConnection", DropDownStyle = ComboBoxStyle.DropDownList };
            cmbConnection.Items.Add("");
            cmbConnection.Items.AddRange(Globals.PelbeRo.Connections.Select(c => (object)c.ConnectionName).ToArray());
            cmbConnection.SelectedIndex = 0;
            using (var dialog = new FieldsDialog("Validation List", ("Range or query", txtSource), ("Connection (none for a range)", cmbConnection)))
            {
                if (!dialog.Ask() || txtSource.Text == "")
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
