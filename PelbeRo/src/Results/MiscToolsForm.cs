/*
 * Lists the functions that the shared spreadsheet helper finds on the active sheet, each with its
 * address, name and, where set, the argument its query-area index points to, and shows below a
 * text of the sheet's query areas and functions. The helper is pointed at the active sheet before
 * FindFunctions runs, and list entries are added in the order of the functions list, so choosing
 * an entry selects that function's cell on the sheet captured when the form opened.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Results
{
    /// <summary>
    /// Misc Tools: the active sheet's functions with their query areas; choosing one selects its cell.
    /// </summary>
    public class MiscToolsForm : Form
    {
        private readonly ListBox lstFunctions = new ListBox { Name = "lstFunctions", Dock = DockStyle.Fill };

        public MiscToolsForm()
        {
            Text = "Misc Tools";
            Size = new Size(640, 420);
            Excel.Worksheet sheet = Globals.PelbeRo.Application.ActiveSheet;
            var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
            spreadSheet.setWorksheet(sheet);
            List<AProviderFunction> functions = spreadSheet.FindFunctions(null, false);
            foreach (var function in functions)
            {
                lstFunctions.Items.Add(function.FunctionAddress + "  " + function.FunctionName
                    + (function.IdxQueryArea != 1000 ? "  query area " + function.ArgumentList[function.IdxQueryArea] : ""));
            }
            lstFunctions.SelectedIndexChanged += (s, e) =>
            {
                if (lstFunctions.SelectedIndex >= 0)
                {
                    // The list index maps straight to the functions list; the cell is selected on
                    // the sheet captured at construction, even if another sheet is active by then.
                    sheet.Range[functions[lstFunctions.SelectedIndex].FunctionAddress].Select();
                }
            };
            var txtQueryAreas = new TextBox
            {
                Name = "txtQueryAreas", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Bottom, Height = 120,
                Text = SolverenCommon.GetQueryAreasAndFunctions(spreadSheet, true)
            };
            // The text box is added last, so it docks to the bottom first and the list fills the
            // rest.
            Controls.Add(lstFunctions);
            Controls.Add(txtQueryAreas);
        }
    }
}
