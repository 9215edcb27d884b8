using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Classes.SolverenLog;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lantalio.Report.Reporting
{
    /// <summary>
    /// Load Data and Store Data: the functions of a sheet or of every sheet of a workbook are found
    /// and run; an error of one function is logged and shown at the end, and the others still run.
    /// </summary>
    public static partial class ReportingFunc
    {
        /// <summary>
        /// Selections first, as the loads read what they print.
        /// </summary>
        private static readonly string[] LoadTypes =
            { AProviderFunction.SelectionFunctionType, AProviderFunction.SheetFunctionType, AProviderFunction.LoadFunctionType };

        private static readonly string[] StoreTypes = { AProviderFunction.StoreFunctionType };

        public static void LoadData() => Run("Load Data", PublishedSheets(), LoadTypes);

        public static void UpdateReport(Excel.Worksheet sheet) => Run("Load Data", new[] { sheet }, LoadTypes);

        public static void UpdateReport(Excel.Workbook workbook) => Run("Load Data", workbook.Worksheets, LoadTypes);

        public static void StoreData() => Run("Store Data", PublishedSheets(), StoreTypes);

        public static void Save(Excel.Worksheet sheet) => Run("Store Data", new[] { sheet }, StoreTypes);

        public static void Save(Excel.Workbook workbook) => Run("Store Data", workbook.Worksheets, StoreTypes);

        /// <summary>
        /// The active sheet, or every sheet of the workbook when the sheet's SolverenPublish
        /// function names the workbook.
        /// </summary>
        private static IEnumerable<Excel.Worksheet> PublishedSheets()
        {
            Excel.Application application = Globals.PelbeRo.Application;
            return PublishesWorkbook(application.ActiveSheet) ? application.ActiveWorkbook.Worksheets : new[] { application.ActiveSheet };
        }

        private static bool PublishesWorkbook(Excel.Worksheet sheet)
        {
            foreach (Excel.Range cell in sheet.UsedRange.Cells)
            {
                string formula = cell.Formula?.ToString() ?? "";
                if (formula.ContainsCi("\"" + AProviderFunction.SolverenPublish + "\""))
                {
                    return formula.ContainsCi(AProviderFunction.WorkbookArg);
                }
            }
            return false;
        }

        private static void Run(string label, IEnumerable<Excel.Worksheet> sheets, string[] types)
        {
            var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
            var errors = new List<string>();
            SolverenLogger.Run();
            try
            {
                foreach (Excel.Worksheet sheet in sheets.ToList())
                {
                    spreadSheet.setWorksheet(sheet);
                    RunFunctions(spreadSheet.FindFunctions(null, false)
                        .Where(f => types.Contains(f.FunctionType))
                        .OrderBy(f => Array.IndexOf(types, f.FunctionType)), errors);
                }
            }
            finally
            {
                SolverenLogger.EndRun();
            }
            ShowErrors(label, errors);
        }

        /// <summary>
        /// Runs each function with its arguments checked; an error is logged and added to errors.
        /// </summary>
        internal static void RunFunctions(IEnumerable<AProviderFunction> functions, List<string> errors)
        {
            var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
            spreadSheet.SheetUpdateOff();
            try
            {
                foreach (AProviderFunction function in functions)
                {
                    try
                    {
                        function.CheckOfArguments = true;
                        function.CheckArgumentList();
                        function.Run(null, new Inspect());
                    }
                    catch (Exception ex)
                    {
                        new SolverenLog_Error(function, ex.Message).Stop();
                        TraceInfo.RunningTraceInfo(function.FunctionName, function.FunctionAddress, ex.Message);
                        errors.Add("(" + function.WorkSheetName + "!" + function.FunctionAddress + ") " + function.FunctionName + ": " + ex.Message);
                    }
                }
            }
            finally
            {
                spreadSheet.SheetUpdateOn();
                TraceInfo.StatusBar("Ready");
            }
        }

        internal static void ShowErrors(string label, List<string> errors)
        {
            if (errors.Count > 0)
            {
                TraceInfo.MessageBoxShow(string.Join(Environment.NewLine, errors), label, "OK");
            }
        }
    }
}
