/*
 * The Servers menu's two windows, each opened modally over the ribbon's parent window only when
 * ConnectionDB.GetInstance yields a login, whose user name they are given. TraceLogForm reads its
 * filter controls afresh on every Show and Delete, builds the procedure name from the chosen log
 * and rebinds its grid to the first table returned. JobsForm loads the non-folder documents once
 * into reports, whose order matches cmbReport's items, so a combo index is also an index into
 * reports. Every Add, Save or Delete goes through Store, which writes the job and then reloads the
 * grid.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Library.Data;
using Lantalio.Report.Security;
using LanteNor.Classes;
using PelbeRo;
using PelbeRo.DataService;

namespace Lantalio.Report.Analytics
{
    /// <summary>
    /// The Servers menu's windows over SolverenSystem: the RDI jobs and the trace log; both need the login.
    /// </summary>
    public class RdiFunc
    {
        /// <summary>
        /// The trace log of SolverenSystem, filtered to the source given (all when empty).
        /// </summary>
        public void ShowLog(string source = "")
        {
            // GetInstance has already told the user when nobody is logged in, so a null here just
            // ends the call.
            ConnectionDB connection = ConnectionDB.GetInstance();
            if (connection != null)
            {
                // The using block disposes the form once the modal dialog closes.
                using (var form = new TraceLogForm(connection.UserName, source))
                {
                    form.ShowDialog(new LantaLioRibbon.ParentWnd());
                }
            }
        }

        public void ShowJobs()
        {
            ConnectionDB connection = ConnectionDB.GetInstance();
            if (connection != null)
            {
                using (var form = new JobsForm(connection.UserName))
                {
                    form.ShowDialog(new LantaLioRibbon.ParentWnd());
                }
            }
        }
    }

    /// <summary>
    /// A log of SolverenSystem (running, data or debug; a procedure each) as its filter gives it: user and source
    /// (all when empty), the days from and to, at most Top rows (0: all), newest first. Delete deletes those rows.
    /// </summary>
    internal class TraceLogForm : Form
    {
        private readonly string userName;
        private readonly ComboBox cmbLog = new ComboBox { Name = "cmbLog", DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly TextBox txtUser = new TextBox { Name = "txtUser", Width = 90 };
        private readonly ComboBox cmbSource = new ComboBox { Name = "cmbSource", Width = 110 };
        private readonly DateTimePicker dtpFrom = new DateTimePicker { Name = "dtpFrom", Format = DateTimePickerFormat.Short, Width = 100 };
        private readonly DateTimePicker dtpTo = new DateTimePicker { Name = "dtpTo", Format = DateTimePickerFormat.Short, Width = 100 };
        /// <summary>
        /// Top runs from 0, the NumericUpDown's default minimum, to 100000, and starts at 100.
        /// </summary>
        private readonly NumericUpDown numTop = new NumericUpDown { Name = "numTop", Maximum = 100000, Value = 100, Width = 70 };
        private readonly DataGridView grid = new DataGridView { Name = "grid", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

        public TraceLogForm(string userName, string source)
        {
            this.userName = userName;
            Text = "SolverenSystem Log";
            Size = new Size(1000, 500);
            StartPosition = FormStartPosition.CenterParent;
            cmbLog.Items.AddRange(new object[] { "Running", "Data", "Debug" });
            cmbLog.SelectedIndex = 0;
            cmbSource.Items.AddRange(new object[] { "", TraceInfo.GetProductName(), "EOR", "RDI" });
            // The source combo accepts typed text, so a source that is not among the items still
            // shows and filters.
            cmbSource.Text = source;
            // Only From is set to today; To keeps the picker's default of the current date, so the
            // first view covers today.
            dtpFrom.Value = DateTime.Today;
            var btnShow = new Button { Name = "btnShow", Text = "Show" };
            var btnDelete = new Button { Name = "btnDelete", Text = "Delete" };
            var btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel };
            btnShow.Click += (s, e) => ShowRows();
            btnDelete.Click += (s, e) =>
            {
                // Delete sends exactly the filter that Show uses, then reloads the grid, so the
                // grid reflects the rows left under that filter.
                TraceLogService.DeleteTraceLog(Procedure, userName, cmbSource.Text.Trim(), dtpFrom.Value.Date, dtpTo.Value.Date, (int)numTop.Value, txtUser.Text.Trim());
                ShowRows();
            };
            var filters = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Each filter gets its label right before it, so the flowing panel keeps label and
            // control together.
            foreach (var (label, control) in new (string, Control)[] { ("Log", cmbLog), ("User", txtUser), ("Source", cmbSource), ("From", dtpFrom), ("To", dtpTo), ("Top", numTop) })
            {
                filters.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(6, 8, 0, 0) });
                filters.Controls.Add(control);
            }
            filters.Controls.AddRange(new Control[] { btnShow, btnDelete, btnClose });
            // The Fill grid is added before the Top panel so that the panel takes its edge and the
            // grid fills the rest.
            Controls.Add(grid);
            Controls.Add(filters);
            CancelButton = btnClose;
            // The first load uses the defaults: the Running log, today, at most 100 rows.
            ShowRows();
        }

        /// <summary>
        /// The chosen log is appended, so "Data" selects the procedure SOLVEREN_uspTraceLogData.
        /// </summary>
        private string Procedure => "SOLVEREN_uspTraceLog" + cmbLog.Text;

        private void ShowRows()
        {
            // When the service returns no data set, the null-conditional makes the DataSource null
            // and the grid shows empty.
            grid.DataSource = TraceLogService.SelectTraceLog(Procedure, userName, cmbSource.Text.Trim(), dtpFrom.Value.Date, dtpTo.Value.Date, (int)numTop.Value,
                txtUser.Text.Trim())?.Tables[0];
        }
    }

    /// <summary>
    /// The client's RDI jobs (RdiJobService): choosing one shows it in the fields; Add makes a new job of the fields,
    /// Save puts them in the chosen job, Delete deletes it. A job's report is one of the published documents.
    /// </summary>
    internal class JobsForm : Form
    {
        private readonly string userName;
        private readonly DataRow[] reports;
        private readonly DataGridView grid = new DataGridView
        {
            Name = "grid", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false
        };
        private readonly TextBox txtName = new TextBox { Name = "txtName" };
        private readonly ComboBox cmbReport = new ComboBox { Name = "cmbReport", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtSchedule = new TextBox { Name = "txtSchedule" };
        private readonly CheckBox chkActive = new CheckBox { Name = "chkActive", Checked = true };

        public JobsForm(string userName)
        {
            this.userName = userName;
            Text = "RDI Jobs";
            Size = new Size(760, 460);
            StartPosition = FormStartPosition.CenterParent;
            // Folder rows are left out; when SelectDocs returns nothing, reports is empty and so
            // is the combo.
            reports = DocService.SelectDocs(userName, 0, null, Globals.PelbeRo.DbUser.LantaLioDbVersionId, 1)?.Tables[0].Select("Status <> 'folder'") ?? new DataRow[0];
            cmbReport.Items.AddRange(reports.Select(r => (object)r["Description"].ToString()).ToArray());
            var fields = new TableLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, ColumnCount = 2 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            ConnectionsEditorForm.AddField(fields, "Name", txtName);
            ConnectionsEditorForm.AddField(fields, "Report", cmbReport);
            ConnectionsEditorForm.AddField(fields, "Runs (when)", txtSchedule);
            ConnectionsEditorForm.AddField(fields, "Active", chkActive);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.Cancel };
            var btnDelete = new Button { Name = "btnDelete", Text = "Delete" };
            var btnSave = new Button { Name = "btnSave", Text = "Save" };
            var btnAdd = new Button { Name = "btnAdd", Text = "Add" };
            // A new job has no ID yet, so it is sent with mode "c" and id 0.
            btnAdd.Click += (s, e) => Store("c", 0);
            btnSave.Click += (s, e) =>
            {
                // Without a current grid row, Save and Delete do nothing.
                if (Selected != null)
                {
                    Store("u", (int)Selected["ID"]);
                }
            };
            btnDelete.Click += (s, e) =>
            {
                if (Selected != null)
                {
                    Store("d", (int)Selected["ID"]);
                }
            };
            grid.SelectionChanged += (s, e) =>
            {
                DataRow job = Selected;
                txtName.Text = job?["Name"].ToString() ?? "";
                // FindIndex returns -1 when there is no job or none of the reports has the job's
                // DocumentID, and -1 clears the combo's selection.
                cmbReport.SelectedIndex = Array.FindIndex(reports, r => job != null && r["ID"].Equals(job["DocumentID"]));
                txtSchedule.Text = job?["Schedule"].ToString() ?? "";
                // With no job chosen, the box is ticked, matching a new job's default.
                chkActive.Checked = job == null || (int)job["Active"] == 1;
            };
            // The right-to-left flow puts Close at the right edge and Add furthest left.
            buttons.Controls.AddRange(new Control[] { btnClose, btnDelete, btnSave, btnAdd });
            Controls.Add(grid);
            Controls.Add(fields);
            Controls.Add(buttons);
            CancelButton = btnClose;
            // Controls are all in place before the first bind, so the SelectionChanged handler can
            // fill the fields from the first row.
            grid.DataSource = RdiJobService.SelectJobs(userName)?.Tables[0];
        }

        /// <summary>
        /// The current row's bound DataRowView gives the job's DataRow; it is null when the grid
        /// has no current row.
        /// </summary>
        private DataRow Selected => (grid.CurrentRow?.DataBoundItem as DataRowView)?.Row;

        private void Store(string mode, int id)
        {
            // An unset report is sent as a null document id; otherwise the combo index picks the
            // ID from reports.
            RdiJobService.SaveJob(userName, mode, id, txtName.Text.Trim(), cmbReport.SelectedIndex < 0 ? (int?)null : (int)reports[cmbReport.SelectedIndex]["ID"],
                txtSchedule.Text.Trim(), chkActive.Checked ? 1 : 0);
            // Reloading replaces the grid's data source, which moves the selection and refills the
            // fields through SelectionChanged.
            grid.DataSource = RdiJobService.SelectJobs(userName)?.Tables[0];
        }
    }
}
