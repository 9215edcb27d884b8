using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using PelbeRo;
using PelbeRo.DataService;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        private static string TmpFolder => Path.Combine(Globals.PelbeRo.DataDirectory, "TmpSolverenFiles");

        /// <summary>
        /// Downloads the report chosen in the documents dialog to the temporary folder, under its name without the
        /// Solveren id, and opens it as a workbook; with no report chosen it does nothing.
        /// </summary>
        public static void execOpenDocument()
        {
            DataRow document;
            using (var dialog = new DocumentsForm(DocumentsForm.Mode.Open, ""))
            {
                document = dialog.Ask() ? dialog.Tree.SelectedDocument : null;
            }
            if (document == null || DocumentTree.IsFolder(document))
            {
                return;
            }
            string fileName = SolverenCommon.RemoveSolverenIdFromFileName(document["Description"].ToString());
            string path = Path.Combine(TmpFolder, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            DocService.DownloadFileFromDb(fileName, (int)document["ID"]);
            Globals.PelbeRo.Application.Workbooks.Open(path);
        }

        /// <summary>
        /// Uploads a copy of the active workbook under the name given, into the folder chosen; a report of that name
        /// is replaced once the user agrees.
        /// </summary>
        public static void execSaveDocument()
        {
            Excel.Workbook workbook = Globals.PelbeRo.Application.ActiveWorkbook;
            string name;
            int folderId;
            using (var dialog = new DocumentsForm(DocumentsForm.Mode.Publish, SolverenCommon.RemoveSolverenIdFromFileName(workbook.Name)))
            {
                if (!dialog.Ask() || dialog.DocumentName == "")
                {
                    return;
                }
                (name, folderId) = (dialog.DocumentName, dialog.Tree.FolderId);
            }
            if (SolverenCommon.GetFileExtFromFileName(name) == "")
            {
                name += ".xlsx";
            }
            string userName = Globals.PelbeRo.AdminConnection.Username;
            DataSet existing = DocService.SelectFirstDocId(userName, name);
            int? id = existing != null && existing.Tables[0].Rows.Count > 0 ? (int?)existing.Tables[0].Rows[0]["ID"] : null;
            if (id != null && MessageBox.Show(new LantaLioRibbon.ParentWnd(), "A report named " + name + " exists in SolverenSystem. Replace it?",
                    "Publish", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            Directory.CreateDirectory(TmpFolder);
            string path = Path.Combine(TmpFolder, "SolverenUpload_" + name);
            workbook.SaveCopyAs(path);
            if (id == null)
            {
                DocService.UploadFileToDb(name, folderId, userName);
            }
            else
            {
                DocService.InsertUpdateDoc(userName, "u", id.Value, name, File.ReadAllBytes(path), folderId, "file");
            }
        }

        /// <summary>
        /// The documents dialog with its new folder, rename, delete and favourite buttons.
        /// </summary>
        public static void execManageDocument()
        {
            using (var dialog = new DocumentsForm(DocumentsForm.Mode.Manage, ""))
            {
                dialog.Ask();
            }
        }
    }

    /// <summary>
    /// The documents of SolverenSystem for the logged-in user: the favourites under "Favourites", then the folders
    /// and reports under their parents. A node's Name is its document's ID and its Tag the document's row (ID,
    /// ParentId, Description, Status); the folders the user opens are kept in DocumentExpandedNodeState, by path.
    /// A dialog hosts it to have a document chosen.
    /// </summary>
    public class DocumentTree : TreeView
    {
        public const string Favourites = "Favourites";

        public DocumentTree()
        {
            Name = "treeDocuments";
            HideSelection = false;
            AfterExpand += (s, e) =>
            {
                if (!ExpandedNodes.Contains(e.Node.FullPath))
                {
                    ExpandedNodes.Add(e.Node.FullPath);
                }
            };
            AfterCollapse += (s, e) => ExpandedNodes.Remove(e.Node.FullPath);
            AfterSelect += (s, e) => SelectedDocument = e.Node?.Tag as DataRow;
        }

        private static List<string> ExpandedNodes => Globals.PelbeRo.AdminConnection.DocumentExpandedNodeState;

        /// <summary>
        /// The document of the node selected last; kept when the dialog closes, as Mono's tree then forgets its node.
        /// </summary>
        public DataRow SelectedDocument { get; private set; }

        public static bool IsFolder(DataRow document) => document["Status"].ToString() == "folder";

        public bool IsFavourite(int id) => Nodes[Favourites].Nodes.ContainsKey(id.ToString());

        /// <summary>
        /// The folder chosen: the selected folder, else the folder of the selected report, else the first top folder.
        /// </summary>
        public int FolderId
        {
            get
            {
                DataRow document = SelectedDocument ?? Nodes.Cast<TreeNode>().Select(n => n.Tag as DataRow).First(d => d != null);
                return IsFolder(document) ? (int)document["ID"] : (int)document["ParentId"];
            }
        }

        /// <summary>
        /// Reads the documents anew and selects the one of that ID.
        /// </summary>
        public void Reload(int selectId = 0)
        {
            string userName = Globals.PelbeRo.AdminConnection.Username;
            string version = Globals.PelbeRo.DbUser.LantaLioDbVersionId;
            BeginUpdate();
            Nodes.Clear();
            SelectedDocument = null;
            TreeNode favourites = Nodes.Add(Favourites, Favourites);
            foreach (DataRow row in Rows(DocService.SelectDocumentFavorites(userName, version, 0)))
            {
                favourites.Nodes.Add(NewNode(row));
            }
            List<DataRow> documents = Rows(DocService.SelectDocs(userName, 0, null, version, 0)).ToList();
            Dictionary<int, TreeNode> nodes = documents.ToDictionary(row => (int)row["ID"], NewNode);
            foreach (DataRow row in documents)
            {
                bool inFolder = row["ParentId"] is int parent && nodes.ContainsKey(parent);
                (inFolder ? nodes[(int)row["ParentId"]].Nodes : Nodes).Add(nodes[(int)row["ID"]]);
            }
            foreach (TreeNode node in All(Nodes).Where(n => ExpandedNodes.Contains(n.FullPath)).ToList())
            {
                node.Expand();
            }
            if (nodes.ContainsKey(selectId))
            {
                SelectedNode = nodes[selectId];
            }
            EndUpdate();
        }

        private static IEnumerable<DataRow> Rows(DataSet data) => data == null ? Enumerable.Empty<DataRow>() : data.Tables[0].Rows.Cast<DataRow>();

        private static TreeNode NewNode(DataRow row) => new TreeNode(row["Description"].ToString()) { Name = row["ID"].ToString(), Tag = row };

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => All(n.Nodes).Prepend(n));
    }

    /// <summary>
    /// The documents dialog: Open (choose a report), Publish (choose a folder and give the report's name) and Manage
    /// (new folder, rename, delete, favourite on and off, at once).
    /// </summary>
    public class DocumentsForm : Form
    {
        public enum Mode
        {
            Open,
            Publish,
            Manage
        }

        public readonly DocumentTree Tree = new DocumentTree { Dock = DockStyle.Fill };
        private readonly TextBox txtName = new TextBox { Name = "txtName", Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };

        public DocumentsForm(Mode mode, string name)
        {
            Text = mode == Mode.Manage ? "Manage Documents" : mode + " Document";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 520);
            txtName.Text = name;
            Controls.Add(Tree);
            if (mode != Mode.Open)
            {
                var namePanel = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 30, ColumnCount = 2 };
                namePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
                namePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                namePanel.Controls.Add(new Label { Text = "Name", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
                namePanel.Controls.Add(txtName);
                Controls.Add(namePanel);
            }
            Controls.Add(buttons);
            if (mode == Mode.Manage)
            {
                CancelButton = AddButton("btnClose", "Close", null);
                AddButton("btnFavourite", "Favourite", ToggleFavourite);
                AddButton("btnDelete", "Delete", Delete);
                AddButton("btnRename", "Rename", Rename);
                AddButton("btnNewFolder", "New Folder", NewFolder);
            }
            else
            {
                CancelButton = AddButton("btnCancel", "Cancel", null);
                AcceptButton = AddButton("btnOK", mode == Mode.Open ? "Open" : "Publish", null);
                ((Button)AcceptButton).DialogResult = DialogResult.OK;
            }
            // In Publish a report chosen gives its name, to replace it.
            Tree.AfterSelect += (s, e) =>
            {
                if (mode == Mode.Publish && Tree.SelectedDocument != null && !DocumentTree.IsFolder(Tree.SelectedDocument))
                {
                    txtName.Text = Tree.SelectedDocument["Description"].ToString();
                }
            };
            Tree.Reload();
        }

        public string DocumentName => txtName.Text.Trim();

        public bool Ask()
        {
            return ShowDialog(new LantaLioRibbon.ParentWnd()) == DialogResult.OK;
        }

        private Button AddButton(string name, string text, System.Action click)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true, DialogResult = click == null ? DialogResult.Cancel : DialogResult.None };
            if (click != null)
            {
                button.Click += (s, e) => click();
            }
            buttons.Controls.Add(button);
            return button;
        }

        private static string UserName => Globals.PelbeRo.AdminConnection.Username;

        /// <summary>
        /// The selected document below the top folders, which stay.
        /// </summary>
        private DataRow Chosen => Tree.SelectedNode?.Parent != null ? Tree.SelectedDocument : null;

        private void NewFolder()
        {
            if (DocumentName != "")
            {
                Tree.Reload(Globals.PelbeRo.AdminConnection.AddFolder(DocumentName, Tree.FolderId));
            }
        }

        private void Rename()
        {
            if (Chosen != null && DocumentName != "")
            {
                int id = (int)Chosen["ID"];
                DocService.RenameDocOrFolder(UserName, id, DocumentName);
                Tree.Reload(id);
            }
        }

        private void Delete()
        {
            if (Chosen != null)
            {
                DocService.DeleteDoc(UserName, (int)Chosen["ID"]);
                Tree.Reload();
            }
        }

        private void ToggleFavourite()
        {
            if (Tree.SelectedDocument != null)
            {
                int id = (int)Tree.SelectedDocument["ID"];
                DocService.InsertDeleteDocumentFavorite(UserName, id, Tree.IsFavourite(id) ? "d" : "c");
                Tree.Reload(id);
            }
        }
    }
}
