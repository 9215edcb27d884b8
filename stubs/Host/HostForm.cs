// Stand-in for Excel's window: the add-in's ribbon tab with its groups, split buttons, menus and buttons, the active
// sheet in an editable grid (a cell with a list validation offers a drop-down), the sheet tabs and the status bar.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class HostForm : Form
    {
        private readonly Excel.Application _application;
        private readonly List<RibbonBase> _ribbons;
        private readonly Dictionary<RibbonControl, object> _views = new Dictionary<RibbonControl, object>();
        private readonly DataGridView _grid = new DataGridView();
        private readonly ToolStrip _sheetTabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private bool _showing;
        private bool _changed;
        private string _shownSelection;

        public HostForm(Excel.Application application, List<RibbonBase> ribbons)
        {
            _application = application;
            _ribbons = ribbons;
            Text = "Excel stand-in";
            Size = new Size(1200, 800);

            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.RowHeadersWidth = 60;
            _grid.CellBeginEdit += (s, e) =>
            {
                // Excel refuses to edit a locked cell of a protected sheet.
                e.Cancel = _application.ActiveSheet.ProtectContents && true.Equals(Cell(e.RowIndex, e.ColumnIndex).Locked);
                if (e.Cancel) MessageBox.Show(this, "The cell is on a protected sheet.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else if (!(_grid[e.ColumnIndex, e.RowIndex] is DataGridViewComboBoxCell)) _grid[e.ColumnIndex, e.RowIndex].Value = Cell(e.RowIndex, e.ColumnIndex).Formula;
            };
            _grid.DataError += (s, e) => e.ThrowException = false;
            // A click on a cell with a drop-down opens it.
            _grid.CellClick += (s, e) =>
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0 || !(_grid[e.ColumnIndex, e.RowIndex] is DataGridViewComboBoxCell)) return;
                _grid.BeginEdit(false);
                if (_grid.EditingControl is ComboBox box) box.DroppedDown = true;
            };
            _grid.SelectionChanged += (s, e) =>
            {
                var cells = _grid.SelectedCells.Cast<DataGridViewCell>().ToList();
                if (cells.Count == 0 || _showing) return;
                int top = cells.Min(c => c.RowIndex), left = cells.Min(c => c.ColumnIndex);
                Cell(top, left).get_Resize(cells.Max(c => c.RowIndex) - top + 1, cells.Max(c => c.ColumnIndex) - left + 1).Select();
                _shownSelection = SelectionKey();
            };
            _grid.CellEndEdit += (s, e) =>
            {
                Cell(e.RowIndex, e.ColumnIndex).Formula = _grid[e.ColumnIndex, e.RowIndex].Value?.ToString() ?? "";
                // After the grid has finished the edit (Enter moves on to the next cell), as it is drawn anew.
                BeginInvoke(new Action(ShowSheet));
            };
            Controls.Add(_grid);
            Controls.Add(_sheetTabs);
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.Add(statusStrip);
            Controls.Add(BuildRibbon());

            // Cells written outside a press, such as from the add-in's task pane, are shown once the writing is done.
            _application.SheetChange += (sheet, target) =>
            {
                if (_changed || !IsHandleCreated) return;
                _changed = true;
                BeginInvoke(new Action(() =>
                {
                    _changed = false;
                    ShowSheet();
                }));
            };
            // Ribbon state reaches the buttons and menu items only on this half-second tick and
            // after a press. A handler's change of Enabled, Label or Checked therefore shows up to
            // 500 ms late, while a VSTO ribbon shows such a change at once.
            var refresh = new Timer { Interval = 500 };
            refresh.Tick += (s, e) =>
            {
                RefreshRibbon();
                // The add-in may select cells from a window of its own.
                if (!_grid.IsCurrentCellInEditMode && SelectionKey() != _shownSelection) ShowSheet();
            };
            refresh.Start();
            Load += (s, e) =>
            {
                foreach (var ribbon in _ribbons) ribbon.OnLoad();
                ShowSheet();
            };
        }

        private Excel.Range Cell(int gridRow, int gridColumn) => _application.ActiveSheet.Cells[gridRow + 1, gridColumn + 1];

        private string SelectionKey() => _application.ActiveSheet.Name + "!" + ((Excel.Range)_application.Selection).get_Address();

        /// <summary>
        /// The values a list validation's Formula1 offers: the values it lists, or those of the cells it names.
        /// </summary>
        private object[] ListValues(string formula)
        {
            if (!formula.StartsWith("=")) return formula.Split(',');
            var values = _application.ActiveSheet.Range[formula.Substring(1)].Value2;
            return (values is object[,] array ? array.Cast<object>() : new object[] { values }).Where(v => v != null).Select(v => (object)v.ToString()).ToArray();
        }

        private Control BuildRibbon()
        {
            var tabs = new TabControl { Dock = DockStyle.Top, Height = 210 };
            foreach (var tab in _ribbons.SelectMany(r => r.Tabs))
            {
                var page = new TabPage(tab.Label);
                var groups = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
                foreach (var group in tab.Groups)
                {
                    var box = new GroupBox { Text = group.Label };
                    var items = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
                    foreach (var control in group.Items.Where(c => !(c is RibbonSeparator)))
                    {
                        items.Controls.Add(BuildControl(control));
                    }
                    box.Controls.Add(items);
                    box.Size = new Size(items.PreferredSize.Width + 12, items.PreferredSize.Height + 24);
                    groups.Controls.Add(box);
                }
                page.Controls.Add(groups);
                tabs.TabPages.Add(page);
            }
            return tabs;
        }

        private Control BuildControl(RibbonControl control)
        {
            var button = new Button { Text = control.Label, AutoSize = true, Tag = control };
            if (control is RibbonMenu menu)
            {
                var dropDown = new ContextMenuStrip();
                AddItems(dropDown.Items, menu);
                var isSplit = control is RibbonSplitButton;
                button.Text = control.Label + " \u25BE";
                button.Click += (s, e) =>
                {
                    if (isSplit && button.PointToClient(Cursor.Position).X < button.Width - 18) Press(control);
                    else dropDown.Show(button, new Point(0, button.Height));
                };
            }
            else
            {
                button.Click += (s, e) => Press(control);
            }
            new ToolTip().SetToolTip(button, control.SuperTip ?? control.ScreenTip ?? "");
            _views[control] = button;
            return button;
        }

        private void AddItems(ToolStripItemCollection items, RibbonMenu menu)
        {
            foreach (var control in menu.Items)
            {
                if (control is RibbonSeparator)
                {
                    items.Add(new ToolStripSeparator());
                    continue;
                }
                var item = new ToolStripMenuItem(control.Label);
                if (control is RibbonMenu subMenu && !(control is RibbonSplitButton)) AddItems(item.DropDownItems, subMenu);
                else item.Click += (s, e) => Press(control);
                _views[control] = item;
                items.Add(item);
            }
        }

        private void RefreshRibbon()
        {
            foreach (var view in _views)
            {
                if (view.Value is Control c) c.Enabled = view.Key.Enabled;
                // A handler may change a label, such as the publish options toggle's or Local Admin Mode's.
                if (view.Value is ToolStripItem i) (i.Enabled, i.Text) = (view.Key.Enabled, view.Key.Label);
                if (view.Value is Button b)
                {
                    b.Text = view.Key.Label + (view.Key is RibbonMenu ? " \u25BE" : "");
                    // A pressed toggle button is drawn pressed in.
                    if (view.Key is RibbonToggleButton toggle) b.BackColor = toggle.Checked ? SystemColors.ControlDark : SystemColors.Control;
                }
            }
            _status.Text = _application.StatusBar is string text ? text : "Ready";
        }

        /// <summary>
        /// Presses the ribbon control of that name; false when there is none or it is disabled.
        /// </summary>
        public bool Press(string name)
        {
            var control = _views.Keys.FirstOrDefault(c => c.Name == name);
            if (control == null)
            {
                Console.WriteLine("no enabled control " + name);
                return false;
            }
            return Press(control);
        }

        private bool Press(RibbonControl control)
        {
            var pressed = false;
            try
            {
                if (control is RibbonToggleButton toggle && toggle.Enabled) toggle.Checked = !toggle.Checked;
                pressed = control.PerformClick();
                if (!pressed) Console.WriteLine("no enabled control " + control.Name);
            }
            catch (Exception ex)
            {
                // Excel shows an error of an add-in's handler instead of stopping; the control was pressed.
                pressed = true;
                MessageBox.Show(this, ex.Message, control.Label, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshRibbon();
            ShowSheet();
            return pressed;
        }

        /// <summary>
        /// Shows the active sheet: its used cells, and the tabs of the workbook's sheets.
        /// </summary>
        public void ShowSheet()
        {
            var sheet = _application.ActiveSheet;
            Excel.Range selection = _application.Selection;
            _showing = true;
            var used = sheet.UsedCells.Select(c => c.Key).ToList();
            // Only part of the sheet is shown, unlike Excel, whose grid spans the whole sheet: at
            // least 50 rows and 26 columns, or 10 rows and 3 columns past the last used cell if
            // that is more. A last used cell at row 45, column 30 gives 55 rows and 33 columns.
            var rows = Math.Max(50, used.Count == 0 ? 0 : used.Max(k => k.Item1) + 10);
            var columns = Math.Max(26, used.Count == 0 ? 0 : used.Max(k => k.Item2) + 3);
            _grid.Columns.Clear();
            for (var column = 1; column <= columns; column++)
            {
                _grid.Columns.Add(column.ToString(), Excel.CellRange.ColumnName(column));
                _grid.Columns[column - 1].Visible = !sheet.HiddenColumns.Contains(column);
                _grid.Columns[column - 1].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            _grid.Rows.Add(rows);
            for (var row = 1; row <= rows; row++)
            {
                _grid.Rows[row - 1].HeaderCell.Value = row.ToString();
                _grid.Rows[row - 1].Visible = !sheet.HiddenRows.Contains(row);
            }
            foreach (var cell in sheet.UsedCells)
            {
                _grid[cell.Key.Item2 - 1, cell.Key.Item1 - 1].Value = sheet.Cells[cell.Key.Item1, cell.Key.Item2].Text;
            }
            // A cell with a list validation offers its values in a drop-down; a cell's fill and bold or italic font show.
            for (var row = 1; row <= rows; row++)
                for (var column = 1; column <= columns; column++)
                {
                    var cell = sheet.GetCell(row, column, false);
                    if (cell == null) continue;
                    if (cell.Validation != null)
                    {
                        var list = new DataGridViewComboBoxCell { DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox };
                        list.Items.AddRange(ListValues(cell.Validation));
                        list.Value = _grid[column - 1, row - 1].Value;
                        _grid[column - 1, row - 1] = list;
                        // Mono's cell collection inserts a cell set by index: the old one, now after it, goes.
                        if (_grid.Rows[row - 1].Cells.Count > columns) _grid.Rows[row - 1].Cells.RemoveAt(column);
                    }
                    var style = _grid[column - 1, row - 1].Style;
                    if (cell.Color.HasValue) style.BackColor = ColorTranslator.FromWin32(cell.Color.Value);
                    // Of a cell's format, only its fill and a bold or italic font are drawn. Excel
                    // also draws borders, font colour, size and alignment, which this grid leaves
                    // out.
                    if (cell.Bold || cell.Italic) style.Font = new Font(_grid.Font, (cell.Bold ? FontStyle.Bold : FontStyle.Regular) | (cell.Italic ? FontStyle.Italic : FontStyle.Regular));
                }
            var window = _application.ActiveWindow;
            _grid.CellBorderStyle = window.DisplayGridlines ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.None;
            _grid.RowHeadersVisible = _grid.ColumnHeadersVisible = window.DisplayHeadings;
            for (var row = 0; window.FreezePanes && row < Math.Min(window.SplitRow, rows); row++) _grid.Rows[row].Frozen = true;
            for (var column = 0; window.FreezePanes && column < Math.Min(window.SplitColumn, columns); column++) _grid.Columns[column].Frozen = true;
            _grid.ClearSelection();
            foreach (Excel.Range cell in selection.Cells)
            {
                // A selected cell beyond the shown rows or columns is not marked anywhere in the
                // grid, unlike in Excel, where every cell of the selection shows as selected.
                if (cell.Row <= rows && cell.Column <= columns) _grid[cell.Column - 1, cell.Row - 1].Selected = true;
            }
            _showing = false;
            _shownSelection = SelectionKey();

            _sheetTabs.Items.Clear();
            foreach (var each in _application.ActiveWorkbook.Worksheets)
            {
                var tab = new ToolStripButton(each.Name) { Checked = each == sheet };
                var target = each;
                tab.Click += (s, e) =>
                {
                    target.Activate();
                    ShowSheet();
                };
                _sheetTabs.Items.Add(tab);
            }
            Text = _application.ActiveWorkbook.Name + " - Excel stand-in";
        }
    }
}
