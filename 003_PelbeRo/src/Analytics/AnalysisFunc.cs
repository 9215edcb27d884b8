using System.Collections.Generic;
using System.Data;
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
            Dictionary<string, int> groups = UserClientService.SelectGroupWhereClient(connection.UserName)?.Tables[0].Rows.Cast<DataRow>()
                .GroupBy(r => r["Name"].ToString()).ToDictionary(g => g.Key, g => (int)g.First()["ID"]) ?? new Dictionary<string, int>();
            var lstViews = new ListBox { Name = "lstViews", Height = 160 };
            var lstGroups = new CheckedListBox { Name = "lstGroups", Height = 160, CheckOnClick = true };
            lstViews.Items.AddRange(views.Keys.ToArray<object>());
            lstGroups.Items.AddRange(groups.Keys.ToArray<object>());
            bool showing = false;
            lstViews.SelectedIndexChanged += (s, e) =>
            {
                showing = true;
                for (int i = 0; i < lstGroups.Items.Count; i++)
                {
                    lstGroups.SetItemChecked(i, views[(string)lstViews.SelectedItem].Groups.ContainsKey((string)lstGroups.Items[i]));
                }
                showing = false;
            };
            lstGroups.ItemCheck += (s, e) =>
            {
                if (showing || lstViews.SelectedItem == null)
                {
                    return;
                }
                SolverenViewItem view = views[(string)lstViews.SelectedItem];
                string group = (string)lstGroups.Items[e.Index];
                if (e.NewValue == CheckState.Checked)
                {
                    view.Groups[group] = groups[group];
                }
                else
                {
                    view.Groups.Remove(group);
                }
                view.Status = "u";
            };
            if (lstViews.Items.Count > 0)
            {
                lstViews.SelectedIndex = 0;
            }
            using (var dialog = new FieldsDialog("View Permissions", ("View", lstViews), ("Groups that may use it", lstGroups)))
            {
                if (dialog.Ask())
                {
                    InfoSetService.SaveInfoSetsToDb(connection.UserName, views);
                }
            }
        }
    }
}
