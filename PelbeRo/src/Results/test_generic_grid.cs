/*
 * Opens a modal grid of the global help index with one column per help field, where rows can be
 * typed in, edited or removed. Nothing changes the index until Save: SaveHelp then clears the
 * index, rebuilds it from the grid rows, so rows removed from the grid drop out, and writes it to
 * the help file. Close only leaves the dialog; an earlier Save stays in effect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRo;
using PelbeRo.Classes;

namespace Lantalio.Report.Results
{
    /// <summary>
    /// The help editor: the help entries in a grid, where rows are added, edited and deleted; Save writes them to
    /// the help file.
    /// </summary>
    public class test_generic_grid
    {
        public void generated_query()
        {
            using (var form = new Form { Text = "Edit Help", Size = new Size(900, 500), StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new DataGridView { Name = "grid", Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true };
                // Each name is both header and column key; SaveHelp reads cells by these same
                // names, so a change here must be made there too.
                foreach (var column in new[] { "IndexName", "Helpstring", "Status", "ToDo", "ToTest", "Prio", "HelpHeaderID" })
                {
                    grid.Columns.Add(column, column);
                }
                foreach (var help in Globals.PelbeRo.HelpIndex)
                {
                    grid.Rows.Add(help.IndexName, help.Helpstring, help.Status, help.ToDo, help.ToTest, help.Prio, help.HelpHeaderID);
                }
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel };
                var btnSave = new Button { Name = "btnSave", Text = "Save" };
                var btnDelete = new Button { Name = "btnDelete", Text = "Delete" };
                btnSave.Click += (s, e) => SaveHelp(grid);
                btnDelete.Click += (s, e) =>
                {
                    foreach (DataGridViewRow row in grid.SelectedRows)
                    {
                        // The new-row placeholder is skipped because the grid cannot remove it.
                        if (!row.IsNewRow)
                        {
                            grid.Rows.Remove(row);
                        }
                    }
                };
                // With RightToLeft flow, Close ends up at the right edge and Delete at the left.
                buttons.Controls.AddRange(new Control[] { btnClose, btnSave, btnDelete });
                form.Controls.Add(grid);
                form.Controls.Add(buttons);
                form.CancelButton = btnClose;
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// The rows with a name become the help index, which is written to the help file.
        /// </summary>
        private static void SaveHelp(DataGridView grid)
        {
            // Commits the cell still being edited, so a value just typed is saved too.
            grid.EndEdit();
            // Clearing first makes the index hold exactly the grid rows that pass the checks
            // below.
            Globals.PelbeRo.HelpIndex.Clear();
            foreach (DataGridViewRow row in grid.Rows)
            {
                string Text(string column) => row.Cells[column].Value?.ToString() ?? "";
                // Rows with an empty IndexName, including the new-row placeholder, are left out,
                // so blanking a name drops that entry on save.
                if (row.IsNewRow || Text("IndexName") == "")
                {
                    continue;
                }
                // An empty or non-numeric HelpHeaderID leaves helpHeaderID at 0, e.g. "abc" gives
                // 0.
                int.TryParse(Text("HelpHeaderID"), out int helpHeaderID);
                var help = SolverenHelpService.GetRepoHelp(Text("IndexName"), Text("Helpstring"), helpHeaderID, Text("ToDo"), Text("ToTest"), Text("Prio"));
                // Status is not among GetRepoHelp's parameters, so it is set afterwards.
                help.Status = Text("Status");
                Globals.PelbeRo.HelpIndex.Add(help);
            }
            SolverenHelpService.SaveHelpToFile();
        }
    }
}
