/*
 * Exercises the Admin menu dialogs against the system database by pressing ribbon buttons and
 * filling each modal dialog by control name. Every dialog is driven the same way: Dialog registers
 * a filler for the dialog's title, presses the button, and lets the filler act and then close the
 * window. The small helpers pick grid rows, add rows and tick list items. Results are checked
 * after the dialog closes, through the service classes that read the same database. Each test
 * starts from a logged-in session and builds its users, groups, dimensions and infosets under
 * fresh names, so tests do not depend on one another.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The Admin menu's dialogs of SolverenSystem (Users, Groups, Document Permissions, Dimensions, Objects, Object
/// Permissions, Infosets), pressed as the host presses them, against the system DB stand-in; and what the
/// permissions let a user see.
/// </summary>
[Collection("AddIn")]
public class SystemAdminTests
{
    /// <summary>
    /// Appends the first 10 hex characters of a new GUID to the prefix, so Fresh("user") gives
    /// "user" plus 10 characters that differ on each call; names cannot collide with rows left over
    /// from earlier runs.
    /// </summary>
    internal static string Fresh(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>
    /// Opens the dialog of the control, acts in it (find gives its controls by name) and closes it with the button.
    /// </summary>
    internal static void Dialog(string control, string title, Action<Func<string, Control>> act, string close = "btnClose")
    {
        // The filler has to be registered before the press, because Press only returns once the
        // modal dialog has closed; the filler's last step clicks the close button, which ends that
        // modal loop.
        using (SystemDb.Fill(title, find =>
        {
            // The caller's actions run inside the open dialog, before it is closed.
            act(find);
            Click(find, close);
        }))
        {
            // Press returns the texts of the dialogs that followed, so an empty list means the
            // dialog closed without raising an error or a message.
            AddInHost.Press(control).ShouldBeEmpty();
        }
    }

    /// <summary>
    /// A find that matches no control throws inside Single, and the cast throws if the control is
    /// not a Button.
    /// </summary>
    private static void Click(Func<string, Control> find, string button) => ((Button)find(button)).PerformClick();

    /// <summary>
    /// Every Admin dialog driven here names its grid "grid".
    /// </summary>
    private static DataGridView Grid(Func<string, Control> find) => (DataGridView)find("grid");

    /// <summary>
    /// Assumes the grid is bound directly to a DataTable; rows the dialog has deleted but not yet
    /// saved are still in the table with the Deleted state.
    /// </summary>
    private static DataRow[] Rows(Func<string, Control> find) => ((DataTable)Grid(find).DataSource).Rows.Cast<DataRow>().ToArray();

    /// <summary>
    /// Makes the grid's row whose column holds the value the chosen one.
    /// </summary>
    private static DataRow Choose(Func<string, Control> find, string column, object value)
    {
        // Single throws when no row matches or when more than one does; Equals compares boxed
        // values, so an int value matches only an int column and not a string holding the same
        // digits.
        DataGridViewRow row = Grid(find).Rows.Cast<DataGridViewRow>().Single(r => ((DataRowView)r.DataBoundItem).Row[column].Equals(value));
        // Making a cell of the row current makes that row the grid's CurrentRow, which is the row
        // the tests then delete, edit or read the ticked lists of.
        Grid(find).CurrentCell = row.Cells[column];
        return ((DataRowView)row.DataBoundItem).Row;
    }

    /// <summary>
    /// Assumes btnAdd makes its new row the grid's current row; the values are then written into
    /// the bound DataRow, column by column.
    /// </summary>
    private static DataRow Add(Func<string, Control> find, params (string Column, object Value)[] values)
    {
        Click(find, "btnAdd");
        DataRow row = ((DataRowView)Grid(find).CurrentRow.DataBoundItem).Row;
        foreach (var (column, value) in values)
        {
            // Writing the DataRow directly sets the values without going through the grid cells.
            row[column] = value;
        }
        return row;
    }

    /// <summary>
    /// Items are found by their text; IndexOf gives -1 for a missing item, and SetItemChecked then
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private static void Tick(Func<string, Control> find, string list, string item, bool tick)
    {
        var box = (CheckedListBox)find(list);
        box.SetItemChecked(box.Items.IndexOf(item), tick);
    }

    /// <summary>
    /// The cast to string assumes the list holds plain strings, as the names ticked by Tick are.
    /// </summary>
    private static string[] Ticked(Func<string, Control> find, string list) => ((CheckedListBox)find(list)).CheckedItems.Cast<string>().ToArray();

    /// <summary>
    /// A user of role User (not an administrator) with the password, in the groups.
    /// </summary>
    private static void NewUser(string user, string password, params int[] groups)
    {
        // The password is stored only as the hash from GeneratePasswordHash, so a login has to
        // present the same plaintext.
        UserClientService.AddUserToClient("admin", user, "", user, 2, "", 1, SolverenCommon.GeneratePasswordHash(password), 0, -1);
        // The group service takes the memberships as a one-column table of group IDs; with no
        // groups passed the table is empty.
        var list = new DataTable();
        list.Columns.Add("ID", typeof(int));
        foreach (int group in groups)
        {
            list.Rows.Add(group);
        }
        // The user's ID is looked up again by name after the insert, and the user's memberships
        // are replaced with the table's IDs.
        UserClientService.DeleteAndAddGroupsForUser("admin", list, (int)UserClientService.GetUserData(user).Tables[0].Rows[0]["ID"]);
    }

    /// <summary>
    /// Reads whether the ribbon control is enabled for the current login.
    /// </summary>
    private static bool Enabled(string name) => AddInHost.Control(name).Enabled;

    [Fact]
    public void Users_Adds_A_User_In_A_Group_Who_Logs_In_With_The_Password_Until_The_Last_Day_Then_Deletes_It()
    {
        // The group name holds a space, which is also how the group shows in the lstGroups list
        // that Tick searches.
        string user = Fresh("user"), group = Fresh("Group ");
        string[] ticked = null;
        using (SystemDb.LogIn())
        {
            // The group must exist before the Users dialog opens, so that it appears in lstGroups.
            UserClientService.SaveGroup("admin", "c", 0, group, "");
            Dialog("btnUsers", "Users", find =>
            {
                // RolesID 2 with a plain password; the asserts below show that the dialog stores a
                // hash of it that the login accepts.
                Add(find, ("UserName", user), ("Name", "New user"), ("Email", "new@example.invalid"), ("RolesID", 2), ("Password", "secret"));
                Tick(find, "lstGroups", group, true);
                // The row is chosen again after the save, so the ticked groups are read as the
                // dialog reloads them and not as they were ticked before saving.
                Click(find, "btnSave");
                Choose(find, "UserName", user);
                ticked = Ticked(find, "lstGroups");
            });
        }
        // Checked outside the dialog, once it has closed, from the value captured inside it.
        ticked.ShouldBe(new[] { group });

        // The stored hash is the password's: another does not log in.
        SystemDb.PressLogin(user, "wrong").ShouldContain(d => d.Contains("Unknown or expired user, or wrong password."));
        // The new user logs in but only Open Document is enabled, while the admin dialogs stay
        // disabled.
        using (SystemDb.LogIn(user, "secret"))
        {
            (Enabled("btnOpenDocument"), Enabled("btnUsers"), Enabled("btnGroups"), Enabled("btnViews")).ShouldBe((true, false, false, false));
        }

        // Active holds the last day the user may log in; an edit without a password keeps the stored one.
        foreach (var (day, logsIn) in new[] { (DateTime.Today, true), (DateTime.Today.AddDays(-1), false) })
        {
            // Each pass logs in as admin again, because changing Active needs the Users dialog.
            using (SystemDb.LogIn())
            {
                Dialog("btnUsers", "Users", find =>
                {
                    // The date is written as an int in ActiveEndDateFormat; with today's date the
                    // login still works, with yesterday's it is refused. No Password is written,
                    // so the stored hash must survive the save.
                    Choose(find, "UserName", user)["Active"] = int.Parse(day.ToString(SolverenUser.ActiveEndDateFormat));
                    Click(find, "btnSave");
                });
            }
            (SystemDb.PressLogin(user, "secret").Count == 0).ShouldBe(logsIn);
        }

        // Captured inside the dialog after Save, so it shows whether the grid still lists the
        // user.
        bool deleted = false;
        using (SystemDb.LogIn())
        {
            Dialog("btnUsers", "Users", find =>
            {
                Choose(find, "UserName", user);
                // Delete then Save: the deletion reaches the database only on Save, which the
                // GetUserData count below confirms.
                Click(find, "btnDelete");
                Click(find, "btnSave");
                deleted = Rows(find).All(r => !r["UserName"].Equals(user));
            });
            (deleted, UserClientService.GetUserData(user).Tables[0].Rows.Count).ShouldBe((true, 0));
        }
    }

    /// <summary>
    /// Creates a group with a member, renames it, and deletes it, checking the memberships through
    /// ReadUsersFromDb.
    /// </summary>
    [Fact]
    public void Groups_Adds_A_Group_With_A_Member_Then_Renames_And_Deletes_It()
    {
        // The user is created first, so that it appears in the Groups dialog's lstUsers.
        string group = Fresh("Group "), renamed = Fresh("Renamed "), user = Fresh("member");
        string[] members = null;
        using (SystemDb.LogIn())
        {
            // Created with no groups; membership is given through the Groups dialog.
            NewUser(user, "pw");
            Dialog("btnGroups", "Groups", find =>
            {
                // The member is ticked on the new row before the save that stores both.
                Add(find, ("Name", group), ("Description", "Readers"));
                Tick(find, "lstUsers", user, true);
                Click(find, "btnSave");
            });
            Dialog("btnGroups", "Groups", find =>
            {
                // The row is renamed in the grid, and the ticked members are read before the save,
                // from the group as it was loaded.
                Choose(find, "Name", group)["Name"] = renamed;
                members = Ticked(find, "lstUsers");
                Click(find, "btnSave");
            });
            members.ShouldBe(new[] { user });
            // ReadUsersFromDb fills this dictionary, keyed by user name.
            var users = new System.Collections.Generic.Dictionary<string, SolverenUser>();
            UserClientService.ReadUsersFromDb("admin", users);
            // MemberOf is keyed by group name, so the rename must have reached the membership as
            // well.
            users[user].MemberOf.Keys.ShouldBe(new[] { renamed });

            // Deleting the group must also drop the member's membership, as the empty MemberOf
            // below shows.
            Dialog("btnGroups", "Groups", find =>
            {
                Choose(find, "Name", renamed);
                Click(find, "btnDelete");
                Click(find, "btnSave");
                // Checked after the save, on the grid as reloaded.
                Rows(find).ShouldNotContain(r => r["Name"].Equals(renamed));
            });
            // The same dictionary is filled again from the database after the delete.
            UserClientService.ReadUsersFromDb("admin", users);
            users[user].MemberOf.ShouldBeEmpty();
        }
    }

    [Fact]
    public void Document_Permissions_Give_A_Group_A_Report_That_Open_Shows_Only_To_Its_Members()
    {
        // Two reports are made, so that the user seeing exactly one of them shows the permission
        // filters rather than shows everything.
        string user = Fresh("reader"), group = Fresh("Group "), report = Fresh("Report ") + ".xlsx", other = Fresh("Other ") + ".xlsx";
        string[] ticked = null, shown = null;
        // Kept outside the try, so the finally can delete whatever reports were created.
        int id = 0, otherId = 0;
        try
        {
            using (SystemDb.LogIn())
            {
                // SaveGroup's result is passed as the group ID for the new user's only membership.
                NewUser(user, "pw", UserClientService.SaveGroup("admin", "c", 0, group, ""));
                (id, otherId) = (DocumentTests.Report(report), DocumentTests.Report(other));
                Dialog("btnReportRights", "Document Permissions", find =>
                {
                    // The report's node is selected before ticking, so the tick applies to that
                    // report.
                    DocumentTests.Tree(find).SelectedNode = DocumentTests.Node(find, id);
                    Tick(find, "lstGroups", group, true);
                }, "btnOK");
                Dialog("btnReportRights", "Document Permissions", find =>
                {
                    DocumentTests.Tree(find).SelectedNode = DocumentTests.Node(find, id);
                    ticked = Ticked(find, "lstGroups");
                }, "btnCancel");
            }
            // As the new member, Open Document's tree is read for its top-level nodes, leaving out
            // Favourites.
            using (SystemDb.LogIn(user, "pw"))
            {
                Dialog("btnOpenDocument", "Open Document", find =>
                    shown = DocumentTests.Tree(find).Nodes.Cast<TreeNode>().Where(n => n.Name != "Favourites").Select(n => n.Text).ToArray(), "btnCancel");
            }
        }
        finally
        {
            // Both reports are removed even when an assertion or login above fails.
            DocumentTests.Delete(id);
            DocumentTests.Delete(otherId);
        }
        ticked.ShouldBe(new[] { group });
        // Only the report granted to the user's group is shown; the other report is hidden.
        shown.ShouldBe(new[] { report });
    }

    [Fact]
    public void Dimensions_Adds_Renames_And_Deletes_A_Dimension_With_Its_Objects()
    {
        // Adds a dimension, renames it and deletes it with one of its objects, checking each step
        // through AccountingObjectService.
        string dimension = Fresh("Dimension "), renamed = Fresh("Renamed ");
        using (SystemDb.LogIn())
        {
            int id = 0;
            // The new dimension's ID is known only after the save, so the row is chosen again by
            // name to read it.
            Dialog("btnDimensions", "Dimensions", find =>
            {
                Add(find, ("Name", dimension));
                Click(find, "btnSave");
                id = (int)Choose(find, "Name", dimension)["ID"];
            });
            Dialog("btnDimensions", "Dimensions", find =>
            {
                // Chosen by ID, because the name is about to change.
                Choose(find, "ID", id)["Name"] = renamed;
                Click(find, "btnSave");
            });
            // Select returns the rows with that ID; Single requires exactly one.
            AccountingObjectService.SelectDimensions("admin").Tables[0].Select("ID = " + id).Single()["Name"].ShouldBe(renamed);

            // Gives the dimension one object, so the delete below also has to remove objects.
            AccountingObjectService.InsertUpdateAccountingObject("admin", "c", 0, "Nordic Boats", 0, id, "1");
            Dialog("btnDimensions", "Dimensions", find =>
            {
                Choose(find, "ID", id);
                Click(find, "btnDelete");
                Click(find, "btnSave");
            });
            (AccountingObjectService.SelectDimensions("admin").Tables[0].Select("ID = " + id).Length,
                AccountingObjectService.SelectAccountingObject("admin", id, 1).Tables[0].Rows.Count).ShouldBe((0, 0));
        }
    }

    /// <summary>
    /// Keeps two objects of one dimension, the second with the first as its parent, and then
    /// deletes both.
    /// </summary>
    [Fact]
    public void Objects_Keeps_Two_Objects_Of_A_Dimension_The_Second_Under_The_First_And_Deletes_Them()
    {
        using (SystemDb.LogIn())
        {
            // SaveDimension's result is used as the dimension's ID.
            int dimension = AccountingObjectService.SaveDimension("admin", "c", 0, Fresh("Dimension "));
            // Every opening of Objects first selects the dimension in cmbDimension, whose items
            // start with the ID and a space, before the caller's actions run.
            void Objects(Action<Func<string, Control>> act) => Dialog("btnAccObj", "Objects", find =>
            {
                var choice = (ComboBox)find("cmbDimension");
                // The trailing space in the match keeps, for example, ID 12 from matching an item
                // for ID 123.
                choice.SelectedItem = choice.Items.Cast<string>().Single(i => i.StartsWith(dimension + " "));
                act(find);
            });

            int parent = 0;
            Objects(find =>
            {
                // The parent is saved first; its ID comes from the database and only then can the
                // child refer to it in ParentID.
                Add(find, ("Code", "10"), ("Description", "Nordic"));
                Click(find, "btnSave");
                parent = (int)Choose(find, "Code", "10")["ID"];
                Add(find, ("Code", "11"), ("Description", "Nordic Boats"), ("ParentID", parent));
                Click(find, "btnSave");
            });
            // Read back in order: the parent has no ParentID (DBNull), and the child points at the
            // parent's ID.
            AccountingObjectService.SelectAccountingObject("admin", dimension, 1).Tables[0].Rows.Cast<DataRow>()
                .Select(r => (r["Code"], r["Description"], r["ParentID"])).ShouldBe(new[] { ((object)"10", (object)"Nordic", (object)DBNull.Value), ("11", "Nordic Boats", parent) });

            // Starts at -1, so a callback that never ran cannot pass as zero rows.
            int left = -1;
            Objects(find =>
            {
                // The child is deleted before its parent, and a single Save stores both deletions.
                Choose(find, "Code", "11");
                Click(find, "btnDelete");
                Choose(find, "Code", "10");
                Click(find, "btnDelete");
                Click(find, "btnSave");
                left = Rows(find).Length;
            });
            (left, AccountingObjectService.SelectAccountingObject("admin", dimension, 1).Tables[0].Rows.Count).ShouldBe((0, 0));
        }
    }

    /// <summary>
    /// Grants a group one of two objects and checks, through Evaluate SQL, which object keys each
    /// login gets from SolverenInPermission.
    /// </summary>
    [Fact]
    public void Object_Permissions_Give_A_Group_An_Object_That_Only_Its_Members_Get_From_In_Permission()
    {
        string user = Fresh("reader"), group = Fresh("Group ");
        string[] ticked = null;
        int dimension;
        // Opens the example workbook and uses its Report sheet for the formula.
        Excel.Worksheet sheet = AddInHost.OpenExample().Worksheets["Report"];
        // dimension is assigned before Keys is first called, which C# requires for a captured
        // local.
        string Keys()
        {
            // CHOOSE(1, …) evaluates to its first argument, so the cell shows the query text
            // ending in SolverenInPermission; the other arguments stay in the formula with the
            // dimension ID spliced in.
            sheet.Range["H3"].Formula = "=\"select name from customers where \"&CHOOSE(1,\"SolverenInPermission\",\"1\"," + dimension + ",\"id\",\"NUMERIC\")";
            sheet.Range["H3"].Select();
            // The evaluation answers with exactly one dialog, which carries the SQL after
            // expansion.
            return AddInHost.Press("btnEvaluateSQL").Single();
        }
        using (SystemDb.LogIn())
        {
            dimension = AccountingObjectService.SaveDimension("admin", "c", 0, Fresh("Dimension "));
            // Two objects with keys "1" and "3"; only the one shown as "3 Arctic Air" is granted
            // below.
            AccountingObjectService.InsertUpdateAccountingObject("admin", "c", 0, "Nordic Boats", 0, dimension, "1");
            AccountingObjectService.InsertUpdateAccountingObject("admin", "c", 0, "Arctic Air", 0, dimension, "3");
            // SaveGroup's result is used as the only group ID of the new user.
            NewUser(user, "pw", UserClientService.SaveGroup("admin", "c", 0, group, ""));
            // Each opening selects the dimension and then the object "3 Arctic Air" before the
            // caller acts; close picks OK to keep the ticks or Cancel to leave them as they are.
            void Permissions(Action<Func<string, Control>> act, string close) => Dialog("btnAccObjRights", "Object Permissions", find =>
            {
                var choice = (ComboBox)find("cmbDimension");
                choice.SelectedItem = choice.Items.Cast<string>().Single(i => i.StartsWith(dimension + " "));
                ((ListBox)find("lstObjects")).SelectedItem = "3 Arctic Air";
                act(find);
            }, close);
            Permissions(find => Tick(find, "lstGroups", group, true), "btnOK");
            Permissions(find => ticked = Ticked(find, "lstGroups"), "btnCancel");
            // The admin gets both keys, 1 and 3.
            Keys().ShouldContain("where id IN (1,3)");
        }
        ticked.ShouldBe(new[] { group });
        using (SystemDb.LogIn(user, "pw"))
        {
            // The group member gets only the key granted to the group.
            Keys().ShouldContain("where id IN (3)");
        }
    }

    /// <summary>
    /// Keeps a new infoset with a group, edits its SQL and removes the group, then deletes the
    /// infoset, reading it back through InfoSetService.
    /// </summary>
    [Fact]
    public void Infosets_Keeps_A_New_Infoset_With_Its_Group_Then_Edits_And_Deletes_It()
    {
        string infoSet = Fresh("Infoset "), group = Fresh("Group ");
        string[] ticked = null;
        // ReadInfoSetsFromDb fills this dictionary, keyed by infoset name; it is reused for the
        // second read.
        var read = new System.Collections.Generic.Dictionary<string, SolverenViewItem>();
        using (SystemDb.LogIn())
        {
            UserClientService.SaveGroup("admin", "c", 0, group, "");
            Dialog("btnViews", "Infosets", find =>
            {
                Add(find, ("Name", infoSet), ("Description", "Customers"), ("Sql", "select name from customers"), ("ConnectionName", "Example"));
                Tick(find, "lstGroups", group, true);
                Click(find, "btnSave");
            });
            Dialog("btnViews", "Infosets", find =>
            {
                Choose(find, "Name", infoSet)["Sql"] = "select city from customers";
                // The ticks are read before unticking, so they show what the first save stored.
                ticked = Ticked(find, "lstGroups");
                Tick(find, "lstGroups", group, false);
                Click(find, "btnSave");
            });
            ticked.ShouldBe(new[] { group });
            // Description and connection stay as first saved, the SQL is the edited one, and no
            // groups remain.
            InfoSetService.ReadInfoSetsFromDb("admin", read, 0);
            (read[infoSet].Description, read[infoSet].Sql, read[infoSet].ConnectionName, read[infoSet].Groups.Count).ShouldBe(
                ("Customers", "select city from customers", "Example", 0));

            Dialog("btnViews", "Infosets", find =>
            {
                Choose(find, "Name", infoSet);
                Click(find, "btnDelete");
                Click(find, "btnSave");
            });
            // Read again into the same dictionary; the deleted infoset must not be present.
            InfoSetService.ReadInfoSetsFromDb("admin", read, 0);
            read.ShouldNotContainKey(infoSet);
        }
    }

    /// <summary>
    /// Points both services at an address that does not answer, and checks that reads come back
    /// empty and saves throw.
    /// </summary>
    [Fact]
    public void A_System_DB_That_Does_Not_Answer_Gives_No_Users_Nor_Infosets_And_Fails_The_Infoset_Save()
    {
        // The two connection strings are saved here and restored in the finally, so later tests
        // are not affected.
        var (users, infoSets) = (UserClientService.connstring, InfoSetService.connectionString);
        // Replacing port 14330 with 1 leaves a connection string that cannot reach the database.
        UserClientService.connstring = InfoSetService.connectionString = SystemDb.ConnectionString.Replace("14330", "1");
        try
        {
            var readUsers = new System.Collections.Generic.Dictionary<string, SolverenUser>();
            var list = new DataTable();
            UserClientService.ReadUsersFromDb("admin", readUsers);
            // The overload that also returns a table leaves it null when the database does not
            // answer.
            UserClientService.ReadUsersFromDb("admin", readUsers, ref list);
            (readUsers.Count, list).ShouldBe((0, null));
            var read = new System.Collections.Generic.Dictionary<string, SolverenViewItem>();
            InfoSetService.ReadInfoSetsFromDb("admin", read, 0);
            read.ShouldBeEmpty();
            // Each save status in turn, creating, updating and deleting, must throw rather than
            // fail silently.
            foreach (string status in new[] { "c", "u", "d" })
            {
                // The entry is replaced under the same key on each pass, so only one infoset is
                // saved at a time.
                read["0"] = new SolverenViewItem(1, "Infoset", "", "select 1", "Example") { Status = status };
                Should.Throw<Exception>(() => InfoSetService.SaveInfoSetsToDb("admin", read));
            }
        }
        finally
        {
            (UserClientService.connstring, InfoSetService.connectionString) = (users, infoSets);
        }
    }
}
