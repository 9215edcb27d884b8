using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LanteNor.Classes;
using NLog;
using PelbeRo;
using PelbeRo.Converters.LantaLioSystems;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Reporting
{
    /// <summary>
    /// Converts the old LantaLio formulas of the active sheet, or of every sheet of its workbook, to the current ones:
    /// Preview runs each converter as a dry run and lists its cell's old and new formula with the warnings it traces,
    /// Convert writes the new formulas, Cancel changes nothing.
    /// </summary>
    public class ConvertForm : Form
    {
        public new const string Tag = nameof(ConvertForm);

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly Excel.Workbook _workbook = Globals.PelbeRo.Application.ActiveWorkbook;

        private readonly Excel.Worksheet _sheet = Globals.PelbeRo.Application.ActiveSheet;

        private readonly CheckBox chkWorkbook = new CheckBox { Name = "chkWorkbook", Dock = DockStyle.Top };

        private readonly TextBox txtPreview = new TextBox
        {
            Name = "txtPreview", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill
        };

        /// <summary>
        /// What Convert did, once the form closes with OK.
        /// </summary>
        public string Result { get; private set; }

        public ConvertForm()
        {
            Text = "Convert EOX4 to EOX6";
            Size = new Size(900, 500);
            chkWorkbook.Text = "All sheets of " + _workbook.Name;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnConvert = new Button { Name = "btnConvert", Text = "Convert" };
            var btnPreview = new Button { Name = "btnPreview", Text = "Preview" };
            btnPreview.Click += (s, e) => Run(true);
            btnConvert.Click += (s, e) =>
            {
                Result = Run(false);
                if (Result != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnConvert, btnPreview });
            AcceptButton = btnConvert;
            CancelButton = btnCancel;
            Controls.Add(txtPreview);
            Controls.Add(chkWorkbook);
            Controls.Add(new Label { Name = "lblSheet", Text = "Sheet " + _sheet.Name, Dock = DockStyle.Top });
            Controls.Add(buttons);
        }

        /// <summary>
        /// Runs every converter of the sheets to convert and lists them in the preview; returns what was done, or
        /// null after an error, which is shown.
        /// </summary>
        private string Run(bool preConvert)
        {
            try
            {
                var list = new StringBuilder();
                int count = 0;
                var sheets = chkWorkbook.Checked ? _workbook.Worksheets.Cast<Excel.Worksheet>() : new[] { _sheet };
                foreach (Excel.Worksheet sheet in sheets)
                {
                    foreach (LantaLioFunction converter in LantaLioFunction.FindConverters(sheet))
                    {
                        int start = TraceInfo.stlDeveloper.Trace.Length;
                        converter.Convert(preConvert);
                        List<string> lines = TraceInfo.stlDeveloper.Trace.Substring(start).Split(new[] { '\r', '\n' }).ToList();
                        list.AppendLine(sheet.Name + "!" + converter.FunctionAddress + "  " + converter.LantaLioFormula);
                        list.AppendLine("    -> " + lines.Find(l => l.StartsWith("To "))?.Substring(3));
                        lines.Where(l => l.StartsWith("!!!Warning")).ToList().ForEach(l => list.AppendLine("    " + l));
                        count++;
                    }
                }
                string scope = chkWorkbook.Checked ? "workbook " + _workbook.Name : "sheet " + _sheet.Name;
                string result = count == 0 ? "Nothing to convert on " + scope + "."
                    : (preConvert ? "To convert on " : "Converted on ") + scope + ": " + count + " formulas.";
                txtPreview.Text = result + Environment.NewLine + list;
                return result;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Convert: {0}", ex));
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
    }

    /// <summary>
    /// Convert Repo to EOX6: nothing in the converters tells it apart, so it runs the same ones as ConvertForm.
    /// </summary>
    public class ConvertAoSForm : ConvertForm
    {
        public new const string Tag = nameof(ConvertAoSForm);

        public ConvertAoSForm()
        {
            Text = "Convert Repo to EOX6";
        }
    }
}
