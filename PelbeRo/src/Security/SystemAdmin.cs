/*
 * Provides the administration dialogs over the SolverenSystem services for the logged-in
 * administrator's client. Users, Groups, Dimensions, Objects and Infosets run in AdminGridForm:
 * Read loads a DataTable, edits leave DataRow states, and Write walks the rows, turning each state
 * into a "c", "u" or "d" status for the services, after which the form reads the rows anew. Group
 * memberships are dictionaries of group name to ID that GroupList ticks edit in place, its
 * callback marking the owning row or object so the save picks it up. Object and Document
 * Permissions instead keep the objects they loaded and, on OK, save only those marked changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Report.Reporting;
using Lantalio.Report.Security;
using LanteNor.Classes;
using LanteNor.DataService;
using PelbeRo;
using PelbeRo.DataService;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        /// <summary>
        /// Each ParseFunc entry here only opens the matching SystemAdmin dialog.
        /// </summary>
        public static void execAdminUser() => SystemAdmin.Users();

        public static void execAdminGroup() => SystemAdmin.Groups();

        public static void execReportRights() => SystemAdmin.DocumentPermissions();

        public static void execDimensions() => SystemAdmin.Dimensions();

        public static void execAccessObjects() => SystemAdmin.Objects();

        public static void execAccessObjectsRights() => SystemAdmin.ObjectPermissions();

        public static void execViews() => SystemAdmin.Infosets();
    }
}

namespace Lantalio.Report.Security
{
    /// <summary>
    /// The Admin menu's dialogs of SolverenSystem, for the logged-in administrator: users, groups, dimensions, objects
    /// and infosets in grids that save through their services, and the groups that may open a document or see an
    /// object. A permission is a group membership: a user sees what the user's groups may see.
    /// </summary>
    public static class SystemAdmin
    {
        /// <summary>
        /// Read from the admin connection on each use and passed to every service call as the
        /// acting user.
        /// </summary>
        private static string UserName => Globals.PelbeRo.AdminConnection.Username;

        /// <summary>
        /// What the save must do with the row: "c" create, "u" update, "d" delete, "" nothing.
        /// </summary>
        private static string Status(DataRow row) =>
            row.RowState == DataRowState.Added ? "c" : row.RowState == DataRowState.Modified ? "u" : row.RowState == DataRowState.Deleted ? "d" : "";

        /// <summary>
        /// Added rows have no stored ID yet, so 0; other rows read the Original version, which
        /// deleted rows still allow and which ignores an edited ID cell.
        /// </summary>
        private static int Id(DataRow row) => row.RowState == DataRowState.Added ? 0 : (int)row["ID", DataRowVersion.Original];

        /// <summary>
        /// Only added and modified rows carry values to copy; a deleted row needs just its ID and
        /// status.
        /// </summary>
        private static bool Kept(DataRow row) => row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified;

        /// <summary>
        /// The client's groups by name.
        /// </summary>
        internal static Dictionary<string, int> ClientGroups() =>
            UserClientService.SelectGroupWhereClient(UserName)?.Tables[0].Rows.Cast<DataRow>()
                .GroupBy(r => r["Name"].ToString()).ToDictionary(g => g.Key, g => (int)g.First()["ID"]) ?? new Dictionary<string, int>();

        /// <summary>
        /// Gives an empty sequence when the DataSet is null or lacks that table, e.g. table 1 of a
        /// one-table DataSet, so callers loop without checks.
        /// </summary>
        private static IEnumerable<DataRow> Rows(DataSet data, int table) =>
            data != null && data.Tables.Count > table ? data.Tables[table].Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();

        /// <summary>
        /// Users: user name (kept once made), name, e-mail, role, active (1, 0 or the last day as yyyyMMdd) and a new
        /// password (empty: unchanged), with the user's groups ticked. A password must meet the password rules.
        /// </summary>
        public static void Users()
        {
            // The loaded users keyed by user name, refilled by each Read; added maps new grid rows
            // to their own fresh user objects, as those rows have no entry here.
            var users = new Dictionary<string, SolverenUser>();
            var added = new Dictionary<DataRow, SolverenUser>();
            var groups = new GroupList(ClientGroups());
            using (var form = new AdminGridForm("Users", "UserName", "Name", "Email", "RolesID", "Active", "Password"))
            {
                // Loaded rows are found by their Original UserName, so an edited name cell still
                // finds the user read from the database.
                SolverenUser UserOf(DataRow row) => row.RowState == DataRowState.Added ? added[row] : users[(string)row["UserName", DataRowVersion.Original]];
                form.Read = () =>
                {
                    DataTable list = null;
                    // ReadUsersFromDb fills both the users and the table; the Password column is
                    // added for the grid only and starts empty on every row, so an empty value
                    // means the password is left as it is.
                    UserClientService.ReadUsersFromDb(UserName, users, ref list);
                    // Rows of the old table are gone after a read, so their added entries are
                    // dropped too.
                    added.Clear();
                    list.Columns.Add("Password", typeof(string));
                    return list;
                };
                form.Write = table =>
                {
                    // Collects TestPassword's messages for every non-empty new password; any
                    // message stops the whole save, so nothing is written.
                    string broken = "";
                    // Keyed by a running count, "0", "1" and so on, as only the values matter to
                    // the save.
                    var changed = new Dictionary<string, SolverenUser>();
                    foreach (DataRow row in table.Rows)
                    {
                        SolverenUser user = UserOf(row);
                        user.Status = Status(row);
                        if (Kept(row))
                        {
                            // An existing user keeps the stored name; only a new row takes its
                            // name from the cell, trimmed.
                            user.UserName = row.RowState == DataRowState.Added ? row["UserName"].ToString().Trim() : user.UserName;
                            (user.Name, user.Email, user.Password) = (row["Name"].ToString(), row["Email"].ToString(), row["Password"].ToString());
                            user.RoleID = SolverenCommon.ConvertToIntNullAsZero(row["RolesID"].ToString());
                            user.Active = SolverenCommon.ConvertToIntNullAsZero(row["Active"].ToString());
                            // Every added or edited user is marked so its group memberships are
                            // written with it.
                            user.StatusGroups = "u";
                            broken += user.Password == "" ? "" : Globals.PelbeRo.DbUser.TestPassword(user.Password, user.UserName);
                        }
                        // Unchanged rows stay out of the save; deleted rows go in with status "d".
                        if (user.Status != "")
                        {
                            changed.Add(changed.Count.ToString(), user);
                        }
                    }
                    if (broken != "")
                    {
                        // Returning false leaves the edits in the grid and skips the reload.
                        TraceInfo.MessageBoxShow(broken, "Users", "OK");
                        return false;
                    }
                    UserClientService.SaveUsersToDb(UserName, changed);
                    return true;
                };
                form.RowAdded += row =>
                {
                    // A new row starts active in the grid, and its user object is kept in added
                    // until Write copies the cells into it.
                    row["Active"] = 1;
                    added[row] = new SolverenUser(0, "", 1, 0, "", "", 0, -1, "", null, null, null);
                };
                // Ticks edit the chosen user's MemberOf dictionary in place, and Changed marks an
                // unchanged row modified so Write includes that user.
                form.RowChosen += row => groups.ShowGroups(row == null ? null : UserOf(row).MemberOf, () => AdminGridForm.Changed(row));
                form.Grid.CellFormatting += (s, e) =>
                {
                    // Only the display is masked, e.g. "abc" shows as "***"; the cell keeps the
                    // text Write reads and tests.
                    if (form.Grid.Columns[e.ColumnIndex].Name == "Password" && e.Value is string password)
                    {
                        (e.Value, e.FormattingApplied) = (new string('*', password.Length), true);
                    }
                };
                form.Controls.Add(groups);
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// Groups: name and description, with the client's users ticked that are in the chosen group.
        /// </summary>
        public static void Groups()
        {
            // The ticked user names per group row, filled the first time a row is chosen; Write
            // changes memberships only for groups in it.
            var members = new Dictionary<DataRow, HashSet<string>>();
            var lstUsers = new CheckedListBox { Name = "lstUsers", CheckOnClick = true, Dock = DockStyle.Right, Width = 220 };
            // The row whose set the user list edits; null while the list is rebuilt, so those
            // ticks change no set.
            DataRow shown = null;
            HashSet<string> Names(DataSet users) => new HashSet<string>(Rows(users, 0).Select(r => r["UserName"].ToString()));
            using (var form = new AdminGridForm("Groups", "Name", "Description"))
            {
                form.Read = () =>
                {
                    members.Clear();
                    // The old table's rows are gone after a read, so their member sets are
                    // dropped.
                    return UserClientService.SelectGroupWhereClient(UserName)?.Tables[0];
                };
                form.Write = table =>
                {
                    // For each row, the ID to use: the stored one for unchanged rows, otherwise
                    // what SaveGroup returns for the row it saved.
                    var ids = new Dictionary<DataRow, int>();
                    foreach (DataRow row in table.Rows)
                    {
                        string status = Status(row);
                        ids[row] = status == "" ? Id(row) : UserClientService.SaveGroup(UserName, status, Id(row),
                            status == "d" ? null : row["Name"].ToString().Trim(), status == "d" ? null : row["Description"].ToString());
                    }
                    // The memberships shown are written to the users whose groups they change.
                    var users = new Dictionary<string, SolverenUser>();
                    UserClientService.ReadUsersFromDb(UserName, users);
                    // Only groups shown, not deleted, and with a non-zero ID get their memberships
                    // written.
                    foreach (var group in members.Where(m => m.Key.RowState != DataRowState.Deleted && ids.ContainsKey(m.Key) && ids[m.Key] != 0))
                    {
                        int id = ids[group.Key];
                        // Picks the users whose membership differs from the ticks: ticked but not
                        // a member, or a member but not ticked.
                        foreach (SolverenUser user in users.Values.Where(u => group.Value.Contains(u.UserName) != u.MemberOf.ContainsValue(id)))
                        {
                            // Every name mapped to this ID is removed, whatever name it was stored
                            // under, before the current trimmed name is added back if ticked;
                            // ToList is needed because removing while enumerating the dictionary
                            // would throw.
                            foreach (string name in user.MemberOf.Where(g => g.Value == id).Select(g => g.Key).ToList())
                            {
                                user.MemberOf.Remove(name);
                            }
                            if (group.Value.Contains(user.UserName))
                            {
                                user.MemberOf[group.Key["Name"].ToString().Trim()] = id;
                            }
                            user.StatusGroups = "u";
                        }
                    }
                    // All users read are passed; the ones changed here carry StatusGroups "u".
                    UserClientService.SaveUsersToDb(UserName, users);
                    return true;
                };
                form.RowChosen += row =>
                {
                    shown = null;
                    lstUsers.Items.Clear();
                    if (row != null)
                    {
                        // A row's members are read once; later choices reuse the set with its
                        // edits, and a new row asks with ID 0.
                        if (!members.TryGetValue(row, out HashSet<string> inGroup))
                        {
                            inGroup = members[row] = Names(UserClientService.SelectUserWhereClientAndInGroup(UserName, Id(row)));
                        }
                        // Shows the union of members and non-members, sorted by name, with members
                        // ticked.
                        foreach (string user in inGroup.Union(Names(UserClientService.SelectUserWhereClientAndNotInGroup(UserName, Id(row)))).OrderBy(n => n))
                        {
                            lstUsers.Items.Add(user, inGroup.Contains(user));
                        }
                    }
                    shown = row;
                };
                lstUsers.ItemCheck += (s, e) =>
                {
                    if (shown != null)
                    {
                        string user = (string)lstUsers.Items[e.Index];
                        // NewValue is the state about to be applied, so the set follows the tick.
                        if (e.NewValue == CheckState.Checked)
                        {
                            members[shown].Add(user);
                        }
                        else
                        {
                            members[shown].Remove(user);
                        }
                    }
                };
                form.Controls.Add(lstUsers);
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// Dimensions: the ID (the dimension of SolverenInPermission) and the name.
        /// </summary>
        public static void Dimensions()
        {
            using (var form = new AdminGridForm("Dimensions", "ID", "Name"))
            {
                // The ID column is read-only in the grid (AdminGridForm sets it so), and Each
                // calls SaveDimension only for changed rows, with a null name for deletions.
                form.Read = () => AccountingObjectService.SelectDimensions(UserName)?.Tables[0];
                form.Write = table => Each(table, (row, status) =>
                    AccountingObjectService.SaveDimension(UserName, status, Id(row), status == "d" ? null : row["Name"].ToString().Trim()));
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// Objects: those of the dimension chosen, with their ID, code, description and parent (an object's ID; none: 0).
        /// </summary>
        public static void Objects()
        {
            ComboBox cmbDimension = DimensionChoice(out DataRow[] dimensions);
            // 0 when no dimension is chosen, else the ID of the row at the combo's index, whose
            // items are in the same order as dimensions.
            int Dimension() => cmbDimension.SelectedIndex < 0 ? 0 : (int)dimensions[cmbDimension.SelectedIndex]["ID"];
            var choice = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            choice.Controls.Add(new Label { Text = "Dimension", AutoSize = true, Margin = new Padding(6, 8, 0, 0) });
            choice.Controls.Add(cmbDimension);
            using (var form = new AdminGridForm("Objects", "ID", "Code", "Description", "ParentID"))
            {
                // With no dimension chosen Read gives null, so the grid is empty and Save does
                // nothing.
                form.Read = () => Dimension() == 0 ? null : AccountingObjectService.SelectAccountingObject(UserName, Dimension(), 1)?.Tables[0];
                form.Write = table => Each(table, (row, status) =>
                {
                    if (status == "d")
                    {
                        AccountingObjectService.DeleteAccountingObject(UserName, Id(row));
                    }
                    else
                    {
                        // Created and updated objects are saved under the dimension chosen at the
                        // time of the save.
                        AccountingObjectService.InsertUpdateAccountingObject(UserName, status, Id(row), row["Description"].ToString(),
                            SolverenCommon.ConvertToIntNullAsZero(row["ParentID"].ToString()), Dimension(), row["Code"].ToString().Trim());
                    }
                });
                // The first dimension is chosen before the handler is attached, so only the form's
                // Load reads the rows; later changes read them anew and drop unsaved edits.
                if (dimensions.Length > 0)
                {
                    cmbDimension.SelectedIndex = 0;
                }
                cmbDimension.SelectedIndexChanged += (s, e) => form.Reload();
                form.Controls.Add(choice);
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// Object Permissions: for the object chosen (of the dimension chosen) the groups that may see it; OK saves.
        /// </summary>
        public static void ObjectPermissions()
        {
            // Objects loaded so far, by ID, kept across dimension changes, so group edits on an
            // earlier dimension's objects are still saved on OK.
            var objects = new Dictionary<int, SolverenAccObj>();
            // The objects in list order, so a list index maps straight to its object.
            var shown = new List<SolverenAccObj>();
            var lstObjects = new ListBox { Name = "lstObjects", Height = 140 };
            var groups = new GroupList(ClientGroups()) { Height = 160 };
            ComboBox cmbDimension = DimensionChoice(out DataRow[] dimensions);
            cmbDimension.SelectedIndexChanged += (s, e) =>
            {
                // Table 0 of the result holds the objects and table 1 their groups, linked by
                // AccObjID.
                DataSet data = AccountingObjectService.SelectAccountingObject(UserName, (int)dimensions[cmbDimension.SelectedIndex]["ID"], 1);
                (lstObjects.SelectedIndex, shown) = (-1, new List<SolverenAccObj>());
                lstObjects.Items.Clear();
                foreach (DataRow row in Rows(data, 0))
                {
                    // An object met before keeps its edited groups instead of being read again.
                    if (!objects.TryGetValue((int)row["ID"], out SolverenAccObj accObj))
                    {
                        accObj = objects[(int)row["ID"]] = new SolverenAccObj((int)row["ID"]);
                        foreach (DataRow group in Rows(data, 1).Where(g => g["AccObjID"].Equals(row["ID"])))
                        {
                            accObj.Groups[group["GroupName"].ToString()] = (int)group["GroupID"];
                        }
                    }
                    shown.Add(accObj);
                    lstObjects.Items.Add(row["Code"] + " " + row["Description"]);
                }
                // After a dimension change no object is selected, so the group list is cleared and
                // disabled.
                groups.ShowGroups(null, null);
            };
            lstObjects.SelectedIndexChanged += (s, e) =>
            {
                SolverenAccObj accObj = lstObjects.SelectedIndex < 0 ? null : shown[lstObjects.SelectedIndex];
                // Ticks edit the object's Groups in place and mark it "u"; with nothing selected
                // GroupList ignores ticks, so the callback never runs on null.
                groups.ShowGroups(accObj?.Groups, () => accObj.StatusGroups = "u");
            };
            if (dimensions.Length > 0)
            {
                // Chosen after the handler is attached, so the first dimension's objects are
                // listed at once.
                cmbDimension.SelectedIndex = 0;
            }
            using (var dialog = new FieldsDialog("Object Permissions", ("Dimension", cmbDimension), ("Object", lstObjects), ("Groups that may see it", groups)))
            {
                if (dialog.Ask())
                {
                    // Only objects marked "u" are written; Cancel writes nothing.
                    foreach (SolverenAccObj accObj in objects.Values.Where(o => o.StatusGroups == "u"))
                    {
                        AccountingObjectService.DeleteAndAddGroupsForAccountingObject(UserName, accObj);
                    }
                }
            }
        }

        /// <summary>
        /// Document Permissions: for the document or folder chosen in the documents' tree the groups that may open it;
        /// OK saves.
        /// </summary>
        public static void DocumentPermissions()
        {
            var docs = new Dictionary<int, SolverenDoc>();
            // Read once; table 1 holds the groups of each document, linked by DocumentID.
            DataSet data = DocService.SelectDocs(UserName, 1, null, Globals.PelbeRo.DbUser.LantaLioDbVersionId, 1);
            var tree = new DocumentTree { Height = 260 };
            var groups = new GroupList(ClientGroups()) { Height = 160 };
            tree.AfterSelect += (s, e) =>
            {
                SolverenDoc doc = null;
                // A document's groups are read from that table the first time it is chosen; later
                // choices reuse the object with its edits. No document selected leaves doc null
                // and the list disabled.
                if (tree.SelectedDocument != null && !docs.TryGetValue((int)tree.SelectedDocument["ID"], out doc))
                {
                    doc = docs[(int)tree.SelectedDocument["ID"]] = new SolverenDoc((int)tree.SelectedDocument["ID"]);
                    foreach (DataRow group in Rows(data, 1).Where(g => g["DocumentID"].Equals(doc.ID)))
                    {
                        doc.Groups[group["GroupName"].ToString()] = (int)group["GroupID"];
                    }
                }
                groups.ShowGroups(doc?.Groups, () => doc.StatusGroups = "u");
            };
            tree.Reload();
            groups.ShowGroups(null, null);
            using (var dialog = new FieldsDialog("Document Permissions", ("Document or folder", tree), ("Groups that may open it", groups)))
            {
                if (dialog.Ask())
                {
                    // Only documents marked "u" are written; Cancel writes nothing.
                    foreach (SolverenDoc doc in docs.Values.Where(d => d.StatusGroups == "u"))
                    {
                        DocService.DeleteAndAddGroupsForDoc(UserName, doc);
                    }
                }
            }
        }

        /// <summary>
        /// Infosets: name, description, SQL and connection, with the groups that may use the chosen one ticked.
        /// </summary>
        public static void Infosets()
        {
            // The loaded infosets keyed by name; added holds the objects of new grid rows, as in
            // Users.
            var infosets = new Dictionary<string, SolverenViewItem>();
            var added = new Dictionary<DataRow, SolverenViewItem>();
            var groups = new GroupList(ClientGroups());
            using (var form = new AdminGridForm("Infosets", "Name", "Description", "Sql", "ConnectionName"))
            {
                // Loaded rows are found by their Original Name, so an edited name still finds the
                // infoset read.
                SolverenViewItem InfoSetOf(DataRow row) => row.RowState == DataRowState.Added ? added[row] : infosets[(string)row["Name", DataRowVersion.Original]];
                form.Read = () =>
                {
                    InfoSetService.ReadInfoSetsFromDb(UserName, infosets, 0);
                    added.Clear();
                    var table = new DataTable();
                    foreach (string column in new[] { "Name", "Description", "Sql", "ConnectionName" })
                    {
                        table.Columns.Add(column);
                    }
                    foreach (SolverenViewItem infoSet in infosets.Values)
                    {
                        table.Rows.Add(infoSet.Name, infoSet.Description, infoSet.Sql, infoSet.ConnectionName);
                    }
                    // Marks the rows built here Unchanged, so Status sees only the user's edits.
                    table.AcceptChanges();
                    return table;
                };
                form.Write = table =>
                {
                    var changed = new Dictionary<string, SolverenViewItem>();
                    foreach (DataRow row in table.Rows)
                    {
                        SolverenViewItem infoSet = InfoSetOf(row);
                        infoSet.Status = Status(row);
                        if (Kept(row))
                        {
                            (infoSet.Name, infoSet.Description) = (row["Name"].ToString().Trim(), row["Description"].ToString());
                            (infoSet.Sql, infoSet.ConnectionName) = (row["Sql"].ToString(), row["ConnectionName"].ToString().Trim());
                        }
                        if (infoSet.Status != "")
                        {
                            changed.Add(changed.Count.ToString(), infoSet);
                        }
                    }
                    // Nothing is checked before the save, so it always reports success and the
                    // form reloads.
                    InfoSetService.SaveInfoSetsToDb(UserName, changed);
                    return true;
                };
                form.RowAdded += row => added[row] = new SolverenViewItem(0, "", "", "", "");
                // Ticks edit the infoset's Groups in place, and Changed marks the row so Write
                // includes it.
                form.RowChosen += row => groups.ShowGroups(row == null ? null : InfoSetOf(row).Groups, () => AdminGridForm.Changed(row));
                form.Controls.Add(groups);
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// Saves each row that changed by its status; true.
        /// </summary>
        private static bool Each(DataTable table, Action<DataRow, string> save)
        {
            // Rows are saved in table order, deleted ones included.
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => Status(r) != ""))
            {
                save(row, Status(row));
            }
            // Always true, so the form reloads after the save.
            return true;
        }

        /// <summary>
        /// A drop-down of the client's dimensions (their rows).
        /// </summary>
        private static ComboBox DimensionChoice(out DataRow[] dimensions)
        {
            // Items read "ID Name", e.g. ID 3 and name Cost give "3 Cost", in the order of the
            // returned rows, so an item index is also the index into dimensions.
            dimensions = Rows(AccountingObjectService.SelectDimensions(UserName), 0).ToArray();
            var cmbDimension = new ComboBox { Name = "cmbDimension", DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
            cmbDimension.Items.AddRange(dimensions.Select(d => (object)(d["ID"] + " " + d["Name"])).ToArray());
            return cmbDimension;
        }
    }

    /// <summary>
    /// The client's groups, ticked as the groups of the row shown (a dictionary of group names and IDs); a tick changes
    /// that dictionary and says so. Nothing shown: no ticks, disabled.
    /// </summary>
    internal class GroupList : CheckedListBox
    {
        /// <summary>
        /// The client's groups by name and ID, fixed for the life of the list.
        /// </summary>
        private readonly Dictionary<string, int> all;
        /// <summary>
        /// The caller's dictionary being edited in place, or null when nothing is shown.
        /// </summary>
        private Dictionary<string, int> shown;
        private Action changed;

        public GroupList(Dictionary<string, int> all)
        {
            this.all = all;
            Name = "lstGroups";
            CheckOnClick = true;
            Dock = DockStyle.Right;
            Width = 220;
            Items.AddRange(all.Keys.ToArray<object>());
            ItemCheck += (s, e) =>
            {
                // Ticks are ignored while nothing is shown and while ShowGroups sets them.
                if (shown == null)
                {
                    return;
                }
                string group = (string)Items[e.Index];
                // Entries with the ticked group's ID are removed whatever their name, e.g. {"Sales
                // old": 5} when "Sales" has ID 5, so a re-tick stores it as "Sales"; ToList avoids
                // changing the dictionary while enumerating it.
                foreach (string name in shown.Where(g => g.Value == all[group]).Select(g => g.Key).ToList())
                {
                    shown.Remove(name);
                }
                if (e.NewValue == CheckState.Checked)
                {
                    shown[group] = all[group];
                }
                // Lets the owner mark its row or object changed.
                changed();
            };
        }

        public void ShowGroups(Dictionary<string, int> groups, Action change)
        {
            // Cleared first so the ticks set below change no dictionary and call no callback.
            shown = null;
            for (int i = 0; i < Items.Count; i++)
            {
                // Ticked by ID, not name, so a group stored under another name with the same ID is
                // still ticked.
                SetItemChecked(i, groups != null && groups.ContainsValue(all[(string)Items[i]]));
            }
            Enabled = groups != null;
            (shown, changed) = (groups, change);
        }
    }

    /// <summary>
    /// A grid of rows of SolverenSystem, the columns named shown, with Add, Delete, Save and Close. Read gives the rows;
    /// Save hands them to Write, their RowState telling what changed, and shows them read anew when it saved.
    /// </summary>
    internal class AdminGridForm : Form
    {
        /// <summary>
        /// Public so callers can hook formatting; users cannot add rows in the grid, so every row
        /// comes through Add and raises RowAdded.
        /// </summary>
        public readonly DataGridView Grid = new DataGridView
        {
            Name = "grid", Dock = DockStyle.Fill, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false
        };
        /// <summary>
        /// The names of the visible columns, in display order.
        /// </summary>
        private readonly string[] columns;
        /// <summary>
        /// Read and Write must be set before the form loads, as Load calls Reload and Save calls
        /// Write; true from Write means saved.
        /// </summary>
        public Func<DataTable> Read;
        public Func<DataTable, bool> Write;
        /// <summary>
        /// RowAdded fires before the row joins the table, so handlers can set defaults and map it;
        /// RowChosen passes null when no row is chosen.
        /// </summary>
        public event Action<DataRow> RowAdded;
        public event Action<DataRow> RowChosen;

        public AdminGridForm(string title, params string[] columns)
        {
            this.columns = columns;
            Text = title;
            Size = new Size(900, 460);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel };
            var btnSave = new Button { Name = "btnSave", Text = "Save" };
            var btnDelete = new Button { Name = "btnDelete", Text = "Delete" };
            var btnAdd = new Button { Name = "btnAdd", Text = "Add" };
            btnAdd.Click += (s, e) => Add();
            // Delete on a loaded row marks it Deleted, so Write sees status "d"; on an added row
            // ADO.NET removes it at once.
            btnDelete.Click += (s, e) => Chosen?.Delete();
            btnSave.Click += (s, e) =>
            {
                // EndEdit commits the cell and EndCurrentEdit the row view, so the row's RowState
                // reflects the last edit before Write reads it.
                Grid.EndEdit();
                if (Table != null)
                {
                    BindingContext[Table].EndCurrentEdit();
                    try
                    {
                        // The grid is read anew only when Write reports success; false or an
                        // exception keeps the edits.
                        if (Write(Table))
                        {
                            Reload();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A save that failed keeps the edits in the grid.
                        MessageBox.Show(this, ex.Message, Text);
                    }
                }
            };
            Grid.SelectionChanged += (s, e) => RowChosen?.Invoke(Chosen);
            buttons.Controls.AddRange(new Control[] { btnClose, btnSave, btnDelete, btnAdd });
            Controls.Add(Grid);
            Controls.Add(buttons);
            // Close and the Escape key close the form without saving.
            CancelButton = btnClose;
            // The first read happens when the form loads, after the caller has set Read, Write and
            // handlers.
            Load += (s, e) => Reload();
        }

        /// <summary>
        /// Null when Read returned null; Save and Add then do nothing.
        /// </summary>
        public DataTable Table => Grid.DataSource as DataTable;

        /// <summary>
        /// The row selected (a click on its header selects it and leaves the current cell where it was), else the current row.
        /// </summary>
        public DataRow Chosen => ((Grid.SelectedRows.Cast<DataGridViewRow>().FirstOrDefault() ?? Grid.CurrentRow)?.DataBoundItem as DataRowView)?.Row;

        /// <summary>
        /// A change beside the grid (a tick) marks the row changed.
        /// </summary>
        public static void Changed(DataRow row)
        {
            // Only an unchanged row is marked: an added row is saved anyway, and SetModified is
            // only allowed on unchanged rows.
            if (row.RowState == DataRowState.Unchanged)
            {
                row.SetModified();
            }
        }

        public void Reload()
        {
            DataTable table = Read();
            // The columns shown come first, in their order.
            foreach (string name in columns.Where(name => table != null && table.Columns.Contains(name)))
            {
                // Each listed column is moved to its index in columns, e.g. with "Name",
                // "Description" Name goes to 0 and Description to 1.
                table.Columns[name].SetOrdinal(Array.IndexOf(columns, name));
            }
            // Binding regenerates the grid columns, so visibility and read-only are set again
            // after each read.
            Grid.DataSource = table;
            foreach (DataGridViewColumn column in Grid.Columns)
            {
                column.Visible = columns.Contains(column.Name);
                // ID is read-only in every grid that shows it.
                column.ReadOnly = column.Name == "ID";
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            // Raised after each read, so side lists follow the new table's chosen row.
            RowChosen?.Invoke(Chosen);
        }

        private void Add()
        {
            if (Table != null)
            {
                DataRow row = Table.NewRow();
                RowAdded?.Invoke(row);
                Table.Rows.Add(row);
                // Moves to the first visible cell of the grid's last row, where an unsorted grid
                // shows the new row.
                Grid.CurrentCell = Grid.Rows[Grid.Rows.Count - 1].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            }
        }
    }
}
