using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.Classes.SolverenLog;
using NLog;
using PelbeRo;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        public static void execLog()
        {
            using (var form = new LogForm())
            {
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }
    }

    /// <summary>
    /// The Log: the last run's report (SolverenLogger's HTML: the functions with their times, the warnings, the
    /// errors) and the trace: running messages, with the data messages in Local Admin Mode; the debug messages in
    /// Developer Mode. Clear sends the trace to SolverenSystem where the login's level asks for it
    /// (TraceInfo.ClearTraceInfo), then empties the report and the trace. Mono's WebBrowser has no engine here, so
    /// the report's tables are shown as lines of text in columns, a row marked as an error in red and as a warning in orange.
    /// </summary>
    public class LogForm : Form
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly RichTextBox rtbReport = new RichTextBox
        {
            Name = "rtbReport", ReadOnly = true, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9)
        };
        private readonly TextBox txtTrace = new TextBox { Name = "txtTrace", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
        private readonly TextBox txtDebug = new TextBox { Name = "txtDebug", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

        public LogForm()
        {
            Text = "Log";
            Size = new Size(900, 560);
            StartPosition = FormStartPosition.CenterParent;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page("Report", rtbReport));
            tabs.TabPages.Add(Page("Trace", txtTrace));
            if (Globals.PelbeRo.Settings.DeveloperMode)
            {
                tabs.TabPages.Add(Page("Debug", txtDebug));
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnClose = new Button { Name = "btnClose", Text = "Close", DialogResult = DialogResult.OK };
            var btnClear = new Button { Name = "btnClear", Text = "Clear" };
            btnClear.Click += (s, e) => Clear();
            buttons.Controls.AddRange(new Control[] { btnClose, btnClear });
            Controls.Add(tabs);
            Controls.Add(buttons);
            AcceptButton = btnClose;
            // Mono's RichTextBox drops the colours of text written before its window is made.
            Load += (s, e) => ShowLog();
        }

        private static TabPage Page(string text, Control control)
        {
            var page = new TabPage(text);
            page.Controls.Add(control);
            return page;
        }

        private void ShowLog()
        {
            rtbReport.Clear();
            foreach (string html in new[] { SolverenLogger.GetTimingsHTML(), SolverenLogger.GetWarningsHTML(), SolverenLogger.GetErrorsHTML() })
            {
                foreach (Match table in Regex.Matches(html, "<h3>(.*?)</h3><table>(.*?)</table>").Cast<Match>().Where(t => t.Groups[2].Value.Contains("<td")))
                {
                    AppendLine(table.Groups[1].Value, Color.Black, FontStyle.Bold);
                    // Each row's cells, a cell over several columns followed by empty ones, in columns as wide as their widest cell.
                    var rows = Regex.Matches(table.Groups[2].Value, "<tr.*?</tr>").Cast<Match>().Select(row => (Html: row.Value,
                        Cells: Regex.Matches(row.Value, "<t[hd](?: colspan=\"(\\d+)\")?[^>]*>(.*?)</t[hd]>").Cast<Match>()
                            .SelectMany(c => new[] { c.Groups[2].Value }.Concat(Enumerable.Repeat("", c.Groups[1].Success ? int.Parse(c.Groups[1].Value) - 1 : 0)))
                            .Select(WebUtility.HtmlDecode).ToArray())).ToList();
                    int[] widths = Enumerable.Range(0, rows.Max(r => r.Cells.Length)).Select(i => rows.Where(r => i < r.Cells.Length).Max(r => r.Cells[i].Length)).ToArray();
                    foreach (var row in rows)
                    {
                        AppendLine(string.Join("  ", row.Cells.Select((cell, i) => cell.PadRight(widths[i]))).TrimEnd(),
                            row.Html.Contains("class=\"error\"") ? Color.Red : row.Html.Contains("class=\"warning\"") ? Color.DarkOrange : Color.Black,
                            row.Html.Contains("<th") ? FontStyle.Bold : FontStyle.Regular);
                    }
                }
            }
            txtTrace.Text = Globals.PelbeRo.Settings.LocalAdminMode ? TraceInfo.stlSuperUser.Trace : TraceInfo.stlUser.Trace;
            txtDebug.Text = TraceInfo.stlDeveloper.Trace;
        }

        private void AppendLine(string text, Color color, FontStyle style)
        {
            rtbReport.SelectionStart = rtbReport.TextLength;
            rtbReport.SelectionColor = color;
            rtbReport.SelectionFont = new Font(rtbReport.Font, style);
            rtbReport.SelectedText = text + Environment.NewLine;
        }

        private void Clear()
        {
            try
            {
                TraceInfo.ClearTraceInfo(Globals.PelbeRo.Settings.DeveloperMode);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Log: {0}", ex));
                TraceInfo.MessageBoxShow("The trace could not be sent to SolverenSystem: " + ex.Message, "Log", "OK");
            }
            SolverenLogger._workbookRuns.Clear();
            ShowLog();
        }
    }
}
