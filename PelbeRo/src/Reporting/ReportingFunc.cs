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
        /// The order in which Load Data runs a sheet's functions, by name or else by type: selections first, as the
        /// loads read what they print; the sheet functions (ClearArea) before the loads, FormatArea and Hide after
        /// them, then the checks, and the protection last.
        /// </summary>
        private static readonly string[] LoadTypes =
        {
            AProviderFunction.SelectionFunctionType, AProviderFunction.SheetFunctionType, AProviderFunction.LoadFunctionType,
            AProviderFunction.SolverenFormatArea, AProviderFunction.SolverenHide, AProviderFunction.VerifyFunctionType,
            AProviderFunction.LockFunctionType
        };

        private static readonly string[] StoreTypes = { AProviderFunction.StoreFunctionType };

        public static void LoadData() => Run("Load Data", PublishedSheets(false), LoadTypes);

        public static void UpdateReport(Excel.Worksheet sheet) => Run("Load Data", new[] { sheet }, LoadTypes);

        public static void UpdateReport(Excel.Workbook workbook) => Run("Load Data", workbook.Worksheets, LoadTypes);

        public static void StoreData() => Run("Store Data", PublishedSheets(true), StoreTypes);

        public static void Save(Excel.Worksheet sheet) => Run("Store Data", new[] { sheet }, StoreTypes);

        public static void Save(Excel.Workbook workbook) => Run("Store Data", workbook.Worksheets, StoreTypes);

        /// <summary>
        /// The active sheet, or every sheet of the workbook when the sheet's SolverenPublish function names the
        /// workbook for Load Data (or Store Data).
        /// </summary>
        private static IEnumerable<Excel.Worksheet> PublishedSheets(bool store)
        {
            Excel.Application application = Globals.PelbeRo.Application;
            return PublishesWorkbook(application.ActiveSheet, store) ? application.ActiveWorkbook.Worksheets : new[] { application.ActiveSheet };
        }

        private static bool PublishesWorkbook(Excel.Worksheet sheet, bool store) => PublishOf(sheet)?.PublishesWorkbook(store) ?? false;

        /// <summary>
        /// The sheet's SolverenPublish function, or null; the shared sheet is set to the sheet.
        /// </summary>
        internal static SolverenPublish PublishOf(Excel.Worksheet sheet)
        {
            var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
            spreadSheet.setWorksheet(sheet);
            return spreadSheet.FindFunctions(null, false).OfType<SolverenPublish>().FirstOrDefault();
        }

        private static int Position(string[] types, AProviderFunction function)
        {
            int byName = Array.IndexOf(types, function.FunctionName);
            return byName >= 0 ? byName : Array.IndexOf(types, function.FunctionType);
        }

        /// <summary>
        /// A sheet's stores run only when its verify and selection functions find no wrong value; then a sheet whose
        /// SolverenPublish holds "LOADAFTERSTORE" is loaded again, and one that holds "LOADWORKBOOKAFTERSTORE" its
        /// workbook.
        /// </summary>
        private static void Run(string label, IEnumerable<Excel.Worksheet> sheets, string[] types)
        {
            var stored = new List<Excel.Worksheet>();
            RunLogged(label, errors =>
            {
                var spreadSheet = Globals.PelbeRo.SolverenSpreadSheet;
                foreach (Excel.Worksheet sheet in sheets.ToList())
                {
                    spreadSheet.setWorksheet(sheet);
                    List<AProviderFunction> functions = spreadSheet.FindFunctions(null, false);
                    if (types == StoreTypes)
                    {
                        int errorCount = errors.Count;
                        RunFunctions(functions.Where(f => f.FunctionType == AProviderFunction.VerifyFunctionType || f is AProviderSelectionFunction), errors, VerifyBeforeStore);
                        if (errors.Count > errorCount)
                        {
                            continue;
                        }
                        stored.Add(sheet);
                    }
                    RunFunctions(functions.Where(f => Position(types, f) >= 0).OrderBy(f => Position(types, f)), errors, function =>
                    {
                        function.Run(null, new Inspect());
                        VerifySelection(function, AProviderFunction.LoadFunctionType);
                    });
                }
            });
            LoadPublished(stored, Globals.PelbeRo.Application.ActiveWorkbook, p => p.LoadsAfterStore(false) || p.LoadsAfterStore(true), p => p.LoadsAfterStore(true));
        }

        /// <summary>
        /// When a workbook opens, the sheets whose SolverenPublish holds "LOADONOPEN" are loaded, or the workbook when
        /// one of them names it for Load Data.
        /// </summary>
        internal static void LoadOnOpen(Excel.Workbook workbook) =>
            LoadPublished(workbook.Worksheets, workbook, p => p.LoadsOnOpen(), p => p.PublishesWorkbook(false));

        /// <summary>
        /// Loads, in one run, the sheets whose SolverenPublish asks for it (loads), or their whole workbook when one of
        /// them asks for that (wholeWorkbook).
        /// </summary>
        private static void LoadPublished(IEnumerable<Excel.Worksheet> sheets, Excel.Workbook workbook, Func<SolverenPublish, bool> loads, Func<SolverenPublish, bool> wholeWorkbook)
        {
            var published = sheets.Select(sheet => (Sheet: sheet, Publish: PublishOf(sheet))).Where(p => p.Publish != null && loads(p.Publish)).ToList();
            if (published.Count > 0)
            {
                Run("Load Data", published.Any(p => wholeWorkbook(p.Publish)) ? workbook.Worksheets : published.Select(p => p.Sheet), LoadTypes);
            }
        }

        /// <summary>
        /// A selection function's check, where its events argument names the mode (UPDATE, SAVE) or is empty: its
        /// verify area must be filled, else its warning message is an error; before the stores also its print area
        /// must not differ from the output area that the last load copied it to.
        /// </summary>
        private static void VerifySelection(AProviderFunction function, string mode)
        {
            if (!(function is AProviderSelectionFunction selection)) return;
            string events = selection.IdxOnEvents < selection.ArgumentList.Length ? selection.ArgumentList[selection.IdxOnEvents].TrimArg() : "";
            if (events != "" && !events.ContainsCi(mode)) return;
            bool store = mode == AProviderFunction.StoreFunctionType;
            string message = selection.Verify() ?? (store ? selection.VerifyNotChanged() : null);
            if (message != null) throw new ArgumentException(store ? message + " Store Data is stopped." : message);
        }

        /// <summary>
        /// One run of SolverenLogger around run, which adds its errors to the list; they are shown at the end.
        /// </summary>
        internal static void RunLogged(string label, Action<List<string>> run)
        {
            var errors = new List<string>();
            SolverenLogger.Run();
            try
            {
                run(errors);
            }
            finally
            {
                SolverenLogger.EndRun();
            }
            ShowErrors(label, errors);
        }

        private static void VerifyBeforeStore(AProviderFunction function)
        {
            VerifySelection(function, AProviderFunction.StoreFunctionType);
            var inspect = new Inspect();
            if (!function.Verify(inspect, AProviderFunction.StoreFunctionType))
            {
                throw new ArgumentException(string.Join(" ", inspect.DataSets.Select(d => d.Item1.Rows[0][0])) + " Store Data is stopped.");
            }
        }

        internal static void RunFunctions(IEnumerable<AProviderFunction> functions, List<string> errors) =>
            RunFunctions(functions, errors, function => function.Run(null, new Inspect()));

        /// <summary>
        /// Runs each function with its arguments checked and its time logged (SolverenLogger); an error is logged and
        /// added to errors.
        /// </summary>
        internal static void RunFunctions(IEnumerable<AProviderFunction> functions, List<string> errors, Action<AProviderFunction> run)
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
                        var timing = function.Timing = new SolverenLog_Timing(function);
                        run(function);
                        timing.Stop();
                        function.Timing = null;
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

        private static void ShowErrors(string label, List<string> errors)
        {
            if (errors.Count > 0)
            {
                TraceInfo.MessageBoxShow(string.Join(Environment.NewLine, errors), label, "OK");
            }
        }
    }
}
