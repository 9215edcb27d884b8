using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Library.Data;
using Lantalio.Report.Security;
using LanteNor.Classes;
using LanteNor.DataService;

namespace Lantalio.Report.Analytics
{
    /// <summary>
    /// Analysis > View Permissions: each view (info set) of the client with the groups that may use it.
    /// </summary>
    public class AnalysisFunc
    {
        /// <summary>
        /// Choosing a view shows its groups ticked; a change of the ticks marks the view changed, and OK saves the
        /// changed views. Nothing without a login (connection null).
        /// </summary>
        public void ShowAnaViewRights(ConnectionDB connection)
        {
            if (connection == null)
            {
                return;
            }
            var views = new Dictionary<string, SolverenViewItem>();
            InfoSetService.ReadInfoSetsFromDb(connection.UserName, views, 0);
            var lstViews = new ListBox { Name = "lstViews", Height = 160 };
            var groups = new GroupList(SystemAdmin.ClientGroups()) { Height = 160 };
            lstViews.Items.AddRange(views.Keys.ToArray<object>());
            lstViews.SelectedIndexChanged += (s, e) =>
            {
                SolverenViewItem view = views[(string)lstViews.SelectedItem];
                groups.ShowGroups(view.Groups, () => view.Status = "u");
            };
            if (lstViews.Items.Count > 0)
            {
                lstViews.SelectedIndex = 0;
            }
            using (var dialog = new FieldsDialog("View Permissions", ("View", lstViews), ("Groups that may use it", groups)))
            {
                if (dialog.Ask())
                {
                    InfoSetService.SaveInfoSetsToDb(connection.UserName, views);
                }
            }
        }
    }
}
