using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo.Classes;
using PelbeRo.DataService;
using Excel = Microsoft.Office.Interop.Excel;

namespace PelbeRo
{
    /// <summary>
    /// The Selections pane: one input control per selection function of a sheet, under the function's label. A
    /// change is printed to the sheet through the function, to its print area, and the next Load Data copies it to
    /// the output area; a function with an input tag keeps its value per user in the system DB while the user is logged in.
    /// </summary>
    public class SelectionsPane : UserControl
    {
        private readonly FlowLayoutPanel _inputs = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true
        };

        private DataTable _inputTags;

        public SelectionsPane()
        {
            Width = 260;
            Controls.Add(_inputs);
        }

        /// <summary>
        /// The logged-in user, or null: the input tags wait for the login.
        /// </summary>
        private static string UserName =>
            Globals.PelbeRo.AdminConnection != null && !string.IsNullOrEmpty(InputTagService.connstring)
                ? Globals.PelbeRo.AdminConnection.Username
                : null;

        /// <summary>
        /// One labelled control per selection function of the sheet, named by the function's address; a function
        /// whose control cannot be made shows its error instead.
        /// </summary>
        public void Fill(Excel.Worksheet worksheet)
        {
            _inputs.Controls.Clear();
            var spreadSheet = new SolverenSpreadSheetExcel();
            spreadSheet.setWorksheet(worksheet);
            _inputTags = UserName != null ? InputTagService.SelectInputTag(UserName) : null;
            foreach (var function in spreadSheet.FindFunctions("", AProviderFunction.SelectionFunctionType))
            {
                _inputs.Controls.Add(new Label { Text = function.GetLabelText(), AutoSize = true });
                Control input;
                try
                {
                    function.CheckOfArguments = true;
                    function.CheckArgumentList();
                    function.SetOrientation();
                    input = InputOf(function);
                }
                catch (Exception ex)
                {
                    TraceInfo.DebugTraceInfo(function.FunctionName, function.FunctionAddress, ex.Message);
                    input = new Label { Text = ex.Message, ForeColor = Color.Red, AutoSize = true, MaximumSize = new Size(230, 0) };
                }
                input.Name = function.FunctionAddress;
                _inputs.Controls.Add(input);
            }
        }

        /// <summary>
        /// The control shows the sheet's value, then the value kept for the user; each change is printed.
        /// </summary>
        private Control InputOf(AProviderSelectionFunction function)
        {
            if (function is SolverenInputText)
            {
                var box = new TextBox { Width = 230, Text = function.ReadOne() };
                box.TextChanged += (s, e) => Changed(function, box.Text, () => function.Print(box.Text));
                ShowKept(function, text => box.Text = text);
                return box;
            }
            if (function is SolverenInputCalendar calendar)
            {
                var format = calendar.GetEditFormatString();
                var picker = new DateTimePicker { Width = 230, Format = DateTimePickerFormat.Custom, CustomFormat = format };
                Action<string> show = text =>
                {
                    if (DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        picker.Value = date;
                };
                show(calendar.ReadOne());
                picker.ValueChanged += (s, e) =>
                {
                    var text = picker.Value.ToString(format, CultureInfo.InvariantCulture);
                    Changed(function, text, () => function.Print(text));
                };
                ShowKept(function, show);
                return picker;
            }
            return FilterInput((SolverenInputFilterMulti)function);
        }

        /// <summary>
        /// A list of the rows of the filter's query and input area, showing their first field; the other fields of
        /// the chosen rows are printed (of several rows, joined with ","), and the last one marks a row as chosen.
        /// </summary>
        private Control FilterInput(SolverenInputFilterMulti filter)
        {
            filter.GetAndSetConnection();
            filter.GetAndSetQuery();
            DataTable rows = filter.AddInputArea(filter.ActiveConnection?.getDbData(true));
            if (rows == null || !filter.PrintAreaMatchQueryOk(rows.Columns.Count))
            {
                throw new ArgumentException("(" + filter.FunctionAddress + ") " + filter.FunctionName + ": The print area does not match the "
                    + (rows?.Columns.Count ?? 0) + " fields of the query!");
            }
            var multiple = !(filter is SolverenInputFilter);
            var list = new ListBox { Width = 230, SelectionMode = multiple ? SelectionMode.MultiSimple : SelectionMode.One };
            foreach (DataRow row in rows.Rows)
            {
                list.Items.Add(row[0].ToString());
            }
            list.Height = list.ItemHeight * Math.Min(Math.Max(rows.Rows.Count, 1), 10) + 6;
            var last = rows.Columns.Count - 1;
            Action<string> show = text =>
            {
                var keys = multiple ? text.Split(',') : new[] { text };
                for (var i = 0; i < rows.Rows.Count; i++)
                    list.SetSelected(i, keys.Contains(rows.Rows[i][last].ToString()));
            };
            show(filter.ReadAll().Last()?.ToString() ?? "");
            list.SelectedIndexChanged += (s, e) =>
            {
                var chosen = list.SelectedIndices.Cast<int>().Select(i => rows.Rows[i]).ToList();
                var values = new object[last];
                for (var c = 1; c <= last; c++)
                    values[c - 1] = chosen.Count == 1 ? chosen[0][c] : string.Join(",", chosen.Select(r => r[c]));
                var allMessage = filter.RefAllMessage ?? filter.ArgumentList[filter.IdxAllMessage].Replace("\"", "");
                if (multiple && chosen.Count == rows.Rows.Count && allMessage != "")
                    values[0] = allMessage;
                Changed(filter, string.Join(",", chosen.Select(r => r[last])), () => filter.Print(values));
            };
            ShowKept(filter, show);
            return list;
        }

        private static int TagIndex(AProviderSelectionFunction function) =>
            SolverenCommon.ConvertToIntNullAsZero(function.ArgumentList[function.IdxInputTagIdx].TrimArg());

        /// <summary>
        /// A value kept for the user under the function's input tag is shown, and so printed, over the sheet's.
        /// </summary>
        private void ShowKept(AProviderSelectionFunction function, Action<string> show)
        {
            function.Tag = function.ArgumentList[function.IdxInputTag].TrimArg();
            var kept = _inputTags?.AsEnumerable().FirstOrDefault(r =>
                r["InputTag"].ToString() == function.Tag && Convert.ToInt32(r["InputTagIdx"]) == TagIndex(function));
            if (function.Tag != "" && kept != null)
            {
                function.InputTagValue = kept["Value"].ToString();
                show(function.InputTagValue);
            }
        }

        /// <summary>
        /// Prints the change through the function to its print area, which Load Data copies to the output area, and
        /// keeps it under its input tag.
        /// </summary>
        private static void Changed(AProviderSelectionFunction function, string value, Action print)
        {
            try
            {
                print();
                function.InputTagValue = value;
                if (function.Tag != "" && UserName != null)
                {
                    var inputTag = new DataTable("InputTag");
                    inputTag.Columns.Add("InputTag", typeof(string));
                    inputTag.Columns.Add("InputTagIdx", typeof(int));
                    inputTag.Columns.Add("Value", typeof(string));
                    inputTag.Rows.Add(function.Tag, TagIndex(function), value);
                    InputTagService.InsertUpdateInputTag(UserName, inputTag);
                }
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo(function.FunctionName, function.FunctionAddress, ex.Message);
            }
        }
    }
}
