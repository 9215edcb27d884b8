using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Lantalio.Report.Security;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo;
using PelbeRo.DataService;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Reporting
{
    /// <summary>
    /// The function tools of the ribbon, working on the selected cells.
    /// </summary>
    public static partial class ParseFunc
    {
        /// <summary>
        /// The selected cells; the shared sheet is set to their sheet.
        /// </summary>
        private static Excel.Range SelectedRange()
        {
            Excel.Range selection = Globals.PelbeRo.Application.Selection;
            Globals.PelbeRo.SolverenSpreadSheet.setWorksheet(selection.Worksheet);
            return selection;
        }

        /// <summary>
        /// Runs the functions in the selected cells, whatever their type.
        /// </summary>
        public static void execFunc()
        {
            string address = SelectedRange().get_Address(false, false);
            ReportingFunc.RunLogged("Run Function", errors => ReportingFunc.RunFunctions(Globals.PelbeRo.SolverenSpreadSheet.FindFunctions(address, false), errors));
        }

        /// <summary>
        /// Shows the query of the selected area as Excel evaluates it.
        /// </summary>
        public static void execEvaluateSQL()
        {
            string address = SelectedRange().get_Address(false, false);
            ShowText("Evaluated Query", string.Join(Environment.NewLine, Globals.PelbeRo.SolverenSpreadSheet.GetEvaluatedQuery(address)));
        }

        /// <summary>
        /// Runs the query of the selected area on a connection the user picks and pastes the rows,
        /// under a header of the column names, to a new sheet.
        /// </summary>
        public static void execShowDataSQL()
        {
            string address = SelectedRange().get_Address(false, false);
            string query = string.Join(" ", Globals.PelbeRo.SolverenSpreadSheet.GetDataQuery(address));
            string connectionName = ChooseConnection();
            if (connectionName == null)
            {
                return;
            }
            SolverenConnection connection = new SolverenConnectionServiceExcel().GetNewConnectionByName(connectionName);
            connection.Query = query;
            DataTable data = connection.getDbData(true);
            var header = new object[1, data.Columns.Count];
            for (int c = 0; c < data.Columns.Count; c++)
            {
                header[0, c] = data.Columns[c].ColumnName;
            }
            Globals.PelbeRo.SolverenSpreadSheet.PasteDataToNewSheet(SolverenCore.ConvertDataTableToObjectArray(data, AProviderFunction.VerticalArg, false), header);
        }

        /// <summary>
        /// Lists the functions of the sheet that operate on the selected cell.
        /// </summary>
        public static void execTraceFunction()
        {
            Excel.Range cell = SelectedRange().Cells[1, 1];
            var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
            SolverenRange target = spreadSheet.get_Range(cell.get_Address(false, false));
            var functions = spreadSheet.FindFunctions(null, false)
                .Where(f => f.FunctionIntersects(target, "Trace"))
                .Select(f => f.FunctionName + " (" + f.FunctionAddress + ")")
                .ToList();
            ShowText("Trace Function " + cell.get_Address(false, false),
                functions.Count > 0 ? string.Join(Environment.NewLine, functions) : "No function operates on this cell.");
        }

        /// <summary>
        /// Writes the local settings and the connections (no connection strings, so no credentials, and neither the
        /// keys that encrypt the connection files nor the Local Admin password's hash) as an INI file where the user
        /// chooses: a section each.
        /// </summary>
        public static void execGenInit()
        {
            using (var dialog = new SaveFileDialog { Title = "Generate INI File", Filter = "INI files (*.ini)|*.ini", FileName = "Lantalio.ini", InitialDirectory = Globals.PelbeRo.DataDirectory })
            {
                if (dialog.ShowDialog(new PelbeRo.LantaLioRibbon.ParentWnd()) != DialogResult.OK)
                {
                    return;
                }
                var ini = new System.Text.StringBuilder("[Settings]" + Environment.NewLine);
                foreach (var setting in Globals.PelbeRo.Settings.GetSettings().Where(s => !s.Key.EndsWith("Key") && s.Key != nameof(PelbeRo.Classes.Settings.LocalAdminPasswordHash)))
                {
                    ini.AppendLine(setting.Key + "=" + setting.Value);
                }
                foreach (SolverenConnection c in Globals.PelbeRo.Connections)
                {
                    ini.AppendLine().AppendLine("[" + c.ConnectionName + "]").AppendLine("Name=" + c.ConnectionName).AppendLine("Type=" + c.ConnectionType)
                        .AppendLine("Server=" + c.Server).AppendLine("Port=" + c.Port).AppendLine("Schema=" + c.DefaultSchema).AppendLine("Timeout=" + c.TimeOut);
                }
                System.IO.File.WriteAllText(dialog.FileName, ini.ToString());
            }
        }

        /// <summary>
        /// Opens the function wizard on the selected cell: with the cell's function, or with none.
        /// </summary>
        public static void execWizard()
        {
            using (var form = new PelbeRo.Guide.FrmGuide(SelectedRange().Cells[1, 1]))
            {
                form.ShowDialog(new PelbeRo.LantaLioRibbon.ParentWnd());
            }
        }

        private static void ShowText(string title, string text)
        {
            using (var form = new Form { Text = title, Width = 640, Height = 400, StartPosition = FormStartPosition.CenterParent })
            {
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = text });
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog(new PelbeRo.LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// The name of the connection picked, or null when the user cancels.
        /// </summary>
        private static string ChooseConnection()
        {
            var list = new ComboBox { Name = "cmbConnection", DropDownStyle = ComboBoxStyle.DropDownList };
            list.Items.AddRange(Globals.PelbeRo.Connections.Select(c => (object)c.ConnectionName).ToArray());
            if (list.Items.Count > 0)
            {
                list.SelectedIndex = 0;
            }
            using (var dialog = new FieldsDialog("Run the query on", ("Connection", list)))
            {
                return dialog.Ask() ? list.SelectedItem as string : null;
            }
        }
    }
}
