/*
 * Tests publishing, opening and managing documents through the add-in's dialogs while logged in.
 * Each outcome is checked in the table SOLVEREN_Document by the row's Description. Each test makes
 * its names unique with a fresh GUID part, drives a dialog through a fill callback set up around
 * the ribbon press, and reads or deletes rows with direct SQL. Rows a test creates are deleted in
 * finally blocks, so a failed assertion still removes them.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Open, Publish and Manage of the Documents group, pressed as the host presses them, against the system DB stand-in.
/// </summary>
[Collection("AddIn")]
public class DocumentTests
{
    /// <summary>
    /// Eight hex digits of a new GUID follow the prefix, so a lookup by Description finds only this
    /// run's rows.
    /// </summary>
    private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// The documents of that description in the stand-in: ID and ParentId each.
    /// </summary>
    private static List<(int Id, int ParentId)> Documents(string description)
    {
        // Reads the system database directly, not through the add-in, to see what a dialog
        // actually stored.
        using (var connection = new SqlConnection(SystemDb.ConnectionString))
        using (var command = new SqlCommand("select ID, ParentId from SOLVEREN_Document where Description = @Description", connection))
        {
            command.Parameters.AddWithValue("@Description", description);
            connection.Open();
            var rows = new List<(int, int)>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A row without a parent, such as a top folder, reads as ParentId 0.
                    rows.Add((reader.GetInt32(0), reader.IsDBNull(1) ? 0 : reader.GetInt32(1)));
                }
            }
            return rows;
        }
    }

    internal static TreeView Tree(Func<string, Control> find) => (TreeView)find("treeDocuments");

    /// <summary>
    /// The node of a document in the folders' tree (a favourite is also under Favourites, first).
    /// </summary>
    internal static TreeNode Node(Func<string, Control> find, int id) => Tree(find).Nodes.Find(id.ToString(), true).Last();

    /// <summary>
    /// Publishes the active workbook under the name, into the folder of that ID (the top folder when 0); returns the
    /// dialogs that followed.
    /// </summary>
    private static List<string> Publish(string name, int folderId = 0)
    {
        // The fill picks the folder, names the document and confirms, while the press below has
        // the window open.
        using (SystemDb.Fill("Publish Document", find =>
        {
            // With 0 the folder selection is left as the window opened it.
            if (folderId != 0) Tree(find).SelectedNode = Node(find, folderId);
            find("txtName").Text = name;
            ((Button)find("btnOK")).PerformClick();
        }))
        {
            // Returned inside the using, so the fill is disposed only after the press has
            // finished.
            return AddInHost.Press("btnSaveDocument");
        }
    }

    private static List<string> Manage(Action<Func<string, Control>> fill)
    {
        using (SystemDb.Fill("Manage Documents", find =>
        {
            // The caller's clicks run first; Close is then clicked, which ends every Manage call
            // of this class.
            fill(find);
            ((Button)find("btnClose")).PerformClick();
        }))
        {
            return AddInHost.Press("btnManageDocument");
        }
    }

    /// <summary>
    /// A published report of that name in the top folder, put into the stand-in directly; its ID.
    /// </summary>
    internal static int Report(string name) => (int)LogTests.SystemSql(
        "insert into SOLVEREN_Document (ParentId, Published, Description, Status, CreatedBY, ClientId) output inserted.ID " +
        "select min(ID), 1, @Value, 'file', 'admin', 59 from SOLVEREN_Document where ParentId is null", name);

    /// <summary>
    /// An ID already gone matches no row, so this does nothing after the test deleted that row
    /// itself.
    /// </summary>
    internal static void Delete(int id) => LogTests.SystemSql("delete from SOLVEREN_Document where ID = @Value", id);

    [Fact]
    public void Publish_Uploads_The_Active_Workbook_And_Asks_Before_It_Replaces_A_Report()
    {
        var name = NewName("Publish") + ".xlsx";
        using (SystemDb.LogIn())
        {
            Excel.Workbook workbook = AddInHost.OpenExample();
            // A first publish under a new name asks nothing.
            Publish(name).ShouldBeEmpty();
            var published = Documents(name).ShouldHaveSingleItem();
            try
            {
                // Without a folder choice the report lands in a top folder described as Documents.
                Documents("Documents").ShouldContain(top => top.Id == published.ParentId);
                // Publishing leaves the open workbook under its own name.
                workbook.Name.ShouldBe("Example.xlsx");

                workbook.Worksheets["Report"].Range["B2"].Value2 = 3;
                // Published again without the extension, the name still meets the existing report,
                // so the extension is added. The one dialog asks to replace it and is answered
                // with its default button.
                Publish(name.Replace(".xlsx", "")).ShouldHaveSingleItem().ShouldContain("A report named " + name + " exists in SolverenSystem. Replace it?");
                // Replacing keeps the same row and ID rather than adding a second row.
                Documents(name).ShouldHaveSingleItem().Id.ShouldBe(published.Id);
                using (SystemDb.Fill("Open Document", find =>
                {
                    Tree(find).SelectedNode = Node(find, published.Id);
                    ((Button)find("btnOK")).PerformClick();
                }))
                {
                    // Opening the replaced report must show the 3 written into B2 before the
                    // second publish.
                    AddInHost.Press("btnOpenDocument");
                }
                ((object)AddInHost.Application.ActiveWorkbook.Worksheets["Report"].Range["B2"].Value2).ShouldBe(3.0);
            }
            finally
            {
                // Runs even when an assertion fails, so no published row is left behind.
                Delete(published.Id);
            }
        }
    }

    [Fact]
    public void Open_Opens_The_Chosen_Report_As_A_Workbook_And_Nothing_Without_A_Choice()
    {
        var name = NewName("Open") + ".xlsx";
        using (SystemDb.LogIn())
        {
            Excel.Workbook example = AddInHost.OpenExample();
            Publish(name).ShouldBeEmpty();
            int id = Documents(name).Single().Id;
            try
            {
                // Pressing OK with nothing selected must open no workbook, so the count before is
                // kept to compare with.
                int count = AddInHost.Application.Workbooks.Count;
                using (SystemDb.Fill("Open Document", find => ((Button)find("btnOK")).PerformClick()))
                {
                    AddInHost.Press("btnOpenDocument").ShouldBeEmpty();
                }
                AddInHost.Application.Workbooks.Count.ShouldBe(count);

                using (SystemDb.Fill("Open Document", find =>
                {
                    Tree(find).SelectedNode = Node(find, id);
                    ((Button)find("btnOK")).PerformClick();
                }))
                {
                    AddInHost.Press("btnOpenDocument").ShouldBeEmpty();
                }
                Excel.Workbook opened = AddInHost.Application.ActiveWorkbook;
                (opened.Name, Path.GetFileName(Path.GetDirectoryName(opened.FullName))).ShouldBe((name, "TmpSolverenFiles"));
                // The opened copy must have the example's sheet names in the same order, and the
                // same formula and value in two sample cells.
                opened.Worksheets.Select(s => s.Name).ShouldBe(example.Worksheets.Select(s => s.Name));
                Excel.Worksheet report = opened.Worksheets["Report"];
                (report.Range["H3"].Formula, (object)report.Range["A8"].Value2).ShouldBe(
                    (example.Worksheets["Report"].Range["H3"].Formula, example.Worksheets["Report"].Range["A8"].Value2));
            }
            finally
            {
                Delete(id);
            }
        }
    }

    [Fact]
    public void A_Later_System_Database_Version_Lists_The_Reports_Named_With_An_Underscore_To_The_Rdi_Jobs()
    {
        // The name starts with an underscore, which is the case this test is about.
        var name = NewName("_Hidden") + ".xlsx";
        using (SystemDb.LogIn())
        {
            // Inserted with SQL, not through Publish.
            int id = Report(name);
            object[] reports = null;
            try
            {
                // As read at the login from a system database of version 6.10, which is later than 6.3.
                AddInHost.AddIn.DbUser.LantaLioDbVersionId = "6.10.0.0";
                // Reads the report list of the RDI Jobs window while it is open; the array is kept
                // for the assertion after cleanup.
                SystemAdminTests.Dialog("btnJobs", "RDI Jobs", find => reports = ((ComboBox)find("cmbReport")).Items.Cast<object>().ToArray());
            }
            finally
            {
                Delete(id);
            }
            // Asserted after the finally, so the row is deleted even when the list lacks the name.
            reports.ShouldContain(name);
        }
    }

    [Fact]
    public void Manage_Makes_A_Folder_Renames_Favours_And_Deletes_Reports_And_Keeps_The_Open_Folders()
    {
        string folder = NewName("Folder"), name = NewName("Manage") + ".xlsx", renamed = NewName("Renamed") + ".xlsx";
        using (SystemDb.LogIn())
        {
            // The first top folder described as Documents becomes the parent of the new folder.
            int top = Documents("Documents").First().Id;
            Manage(find =>
            {
                Tree(find).SelectedNode = Node(find, top);
                find("txtName").Text = folder;
                ((Button)find("btnNewFolder")).PerformClick();
            }).ShouldBeEmpty();
            var made = Documents(folder).ShouldHaveSingleItem();
            try
            {
                // The new folder is made under the node that was selected before the click.
                made.ParentId.ShouldBe(top);
                AddInHost.OpenExample();
                Publish(name, made.Id).ShouldBeEmpty();
                var report = Documents(name).ShouldHaveSingleItem();
                report.ParentId.ShouldBe(made.Id);
                int id = report.Id;

                bool favourite = false;
                // The folder's node is expanded before its report's node is selected.
                Manage(find =>
                {
                    Node(find, made.Id).Expand();
                    Tree(find).SelectedNode = Node(find, id);
                    find("txtName").Text = renamed;
                    ((Button)find("btnRename")).PerformClick();
                    ((Button)find("btnFavourite")).PerformClick();
                    // The favourite appears directly under Favourites with the new name, so both
                    // the rename and the favourite took effect before the window closed.
                    favourite = Tree(find).Nodes["Favourites"].Nodes.Find(id.ToString(), false).Single().Text == renamed;
                });
                (favourite, Documents(name).Count, Documents(renamed).Single().Id).ShouldBe((true, 0, id));

                bool expanded = false, unfavoured = true;
                Manage(find =>
                {
                    // Read on a fresh opening: the folder expanded in the previous Manage must
                    // still be expanded.
                    expanded = Node(find, made.Id).IsExpanded;
                    Tree(find).SelectedNode = Node(find, id);
                    ((Button)find("btnFavourite")).PerformClick();
                    // Pressing Favourite again on a favourite removes it from Favourites.
                    unfavoured = Tree(find).Nodes["Favourites"].Nodes.Find(id.ToString(), false).Length == 0;
                    // Deleting the folder also removes the report inside it, as the counts below
                    // show.
                    Tree(find).SelectedNode = Node(find, made.Id);
                    ((Button)find("btnDelete")).PerformClick();
                });
                (expanded, unfavoured, Documents(folder).Count, Documents(renamed).Count).ShouldBe((true, true, 0, 0));
            }
            finally
            {
                // Removes the folder's row if the test stopped before its own delete.
                Delete(made.Id);
            }
        }
    }
}
