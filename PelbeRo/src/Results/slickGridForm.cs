using System.Windows.Forms;
using LanteNor.Classes;
using PelbeRo;

namespace Lantalio.Report.Results
{
    /// <summary>
    /// The grid window of Compare: the rows of a query result.
    /// </summary>
    public class slickGridForm
    {
        /// <summary>
        /// Shows the rows of the JSON of Inspect.DataTable2Json; nothing when there is no result.
        /// </summary>
        public void showSlickGridForm(string result)
        {
            if (result == null)
            {
                return;
            }
            using (var form = new Form { Text = "Compare", Width = 800, Height = 500, StartPosition = FormStartPosition.CenterParent })
            {
                form.Controls.Add(new DataGridView { Name = "grid", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, DataSource = Inspect.Json2DataTable(result) });
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }
    }
}
