using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        /// <summary>
        /// Pastes the rows that make up the selected cell's value to a new sheet.
        /// </summary>
        public static void execDrillDown2()
        {
            DrillDown((sheet, rows, name, inspect) => { });
        }

        /// <summary>
        /// Runs the load functions whose output holds the selected cell in drill-down mode, pastes the rows of each
        /// under their column names to a new sheet and hands that sheet on to pasted. A SolverenDrillDown whose area
        /// holds the cell names the workbook (an open one, else the file is opened) and the sheet (a sheet of that
        /// name before is replaced), and its extra fields are written there. A cell under no load function is told in
        /// a message.
        /// </summary>
        internal static void DrillDown(Action<Excel.Worksheet, DataTable, string, Inspect> pasted)
        {
            Excel.Range cell = SelectedRange().Cells[1, 1];
            var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
            SolverenRange target = spreadSheet.get_Range(cell.get_Address(false, false));
            var functions = spreadSheet.FindFunctions(null, false).Where(f => f.FunctionIntersects(target, "DrillDown")).ToList();
            var loads = functions.Where(f => f.FunctionType == AProviderFunction.LoadFunctionType).ToList();
            if (loads.Count == 0)
            {
                TraceInfo.MessageBoxShow("No load function has " + cell.get_Address(false, false) + " in its output.", "Drill Down", "OK");
                return;
            }
            var inspect = new Inspect();
            foreach (AProviderFunction function in loads)
            {
                function.IsDrillDown = true;
                function.Run(target, inspect);
            }
            TraceInfo.StatusBar("Ready");

            var definition = functions.OfType<SolverenDrillDown>().FirstOrDefault();
            var extraFields = definition?.GetExtraFields(target) ?? new List<Tuple<string, object>>();
            string sheetName = definition?.Worksheet ?? "";
            Excel.Application application = Globals.PelbeRo.Application;
            Excel.Workbook workbook = cell.Worksheet.Parent;
            if (definition != null && definition.Workbook != "")
            {
                workbook = application.Workbooks.Cast<Excel.Workbook>().FirstOrDefault(w => w.Name.Equals(definition.Workbook, StringComparison.OrdinalIgnoreCase))
                    ?? application.Workbooks.Open(definition.Workbook);
            }
            foreach (var dataSet in inspect.DataSets)
            {
                spreadSheet.setWorksheet(workbook.ActiveSheet);
                spreadSheet.PasteDataToNewSheet(SolverenCore.ConvertDataTableToObjectArray(dataSet.Item1, AProviderFunction.VerticalArg, true));
                Excel.Worksheet sheet = workbook.ActiveSheet;
                if (sheetName != "")
                {
                    workbook.Worksheets.Cast<Excel.Worksheet>().FirstOrDefault(s => s.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase))?.Delete();
                    sheet.Name = sheetName;
                }
                foreach (var field in extraFields)
                {
                    sheet.Range[field.Item1].Value2 = field.Item2;
                }
                pasted(sheet, dataSet.Item1, dataSet.Item2, inspect);
            }
        }
    }

    public static partial class ReportingFunc
    {
        /// <summary>
        /// The rows of a drill down (ParseFunc.DrillDown) on a new sheet as a pivot table over them: with no fields
        /// placed (empty), or with the default row, column and data fields that the drill down gives.
        /// </summary>
        public static void DrillToPivotTable(bool empty)
        {
            ParseFunc.DrillDown((rows, data, name, inspect) =>
            {
                Excel.Workbook workbook = rows.Parent;
                Excel.PivotCache cache = workbook.PivotCaches().Create(Excel.XlPivotTableSourceType.xlDatabase,
                    rows.Cells[1, 1].get_Resize(data.Rows.Count + 1, data.Columns.Count));
                Excel.Worksheet sheet = workbook.Worksheets.Add();
                sheet.Activate();
                Excel.PivotTable pivot = cache.CreatePivotTable(sheet.Cells[3, 1], name);
                if (empty || !inspect.WebPivotDefaultFieldsDictionary.TryGetValue(name, out string fields))
                {
                    return;
                }
                foreach (DataRow field in Inspect.Json2DataTable(fields).Rows)
                {
                    string fieldName = field["FieldName"].ToString();
                    var pivotField = (Excel.PivotField)pivot.PivotFields(fieldName);
                    switch (field["Area"].ToString())
                    {
                        case "RowArea":
                            pivotField.Orientation = Excel.XlPivotFieldOrientation.xlRowField;
                            break;
                        case "ColumnArea":
                            pivotField.Orientation = Excel.XlPivotFieldOrientation.xlColumnField;
                            break;
                        case "DataArea":
                            pivot.AddDataField(pivotField, "Sum of " + fieldName, Excel.XlConsolidationFunction.xlSum);
                            break;
                    }
                }
            });
        }
    }
}
