/*
 * Collects log items into numbered workbook runs made of sheet runs and renders them as HTML
 * tables. Run opens a run; Start, which every log item's constructor calls, opens one itself when
 * none is active and starts a new sheet run whenever the item's sheet differs from the current
 * one. Stop passes a finished item to the active run. EndRun closes that run and makes it the only
 * entry of _workbookRuns, the list the three HTML builders read. All state lives in static fields
 * shared by every caller.
 */
using LanteNor.Properties;
using LanteNor.Providers.LantaLioSystems;
using System.Collections.Generic;
using System.Text;

namespace LanteNor.Classes.SolverenLog
{
    public static class SolverenLogger
    {
        /// <summary>
        /// Run ids count up from 1 across both Run and the implicit opening in Start, and are not
        /// reset when the kept runs are cleared.
        /// </summary>
        private static int runs = 0;
        public static List<SolverenLog_WorkbookRun> _workbookRuns = new List<SolverenLog_WorkbookRun>();
        static SolverenLog_WorkbookRun _activeSolverenLogRunWorkbook;
        static SolverenLog _activelogItem;

        public static void Run()
        {
            runs++;
            _activeSolverenLogRunWorkbook = new SolverenLog_WorkbookRun(runs);
        }

        public static void EndRun()
        {
            // With no active run EndRun does nothing, so a second call in a row has no effect.
            if (_activeSolverenLogRunWorkbook != null)
            {
                _activeSolverenLogRunWorkbook.endRun();
                // Clearing before adding keeps only the latest ended run: after runs 1 and 2 have
                // both ended, the reports show run 2 alone.
                _workbookRuns.Clear();
                _workbookRuns.Add(_activeSolverenLogRunWorkbook);
                _activeSolverenLogRunWorkbook = null;
            }
        }

        public static void Start(SolverenLog logItem)
        {
            if (_activeSolverenLogRunWorkbook == null)
            {
                runs++;
                _activeSolverenLogRunWorkbook = new SolverenLog_WorkbookRun(runs);
            }
            // Only the active sheet run is compared, so items alternating between sheets A, B, A
            // call newSheet three times.
            if (_activeSolverenLogRunWorkbook._activeSheetRun == null || _activeSolverenLogRunWorkbook._activeSheetRun.SheetName != logItem.Sheet)
            {
                _activeSolverenLogRunWorkbook.newSheet(logItem.Sheet);
            }
            if (_activelogItem == null)
            {
                _activelogItem = logItem;
            }
        }

        public static void Stop(SolverenLog logitem)
        {
            // Between EndRun and the next Start there is no active run. In that case the
            // NullReferenceException is swallowed and the item goes unrecorded; any other
            // exception from EndLogItem is swallowed too.
            try
            {
                _activeSolverenLogRunWorkbook.EndLogItem(logitem);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a page of LogHead, one WarningLogTable per sheet run of each kept workbook run,
        /// and LogFoot. A sheet run without warnings still yields a table, with an empty rows part.
        /// </summary>
        public static string GetWarningsHTML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Resources.LogHead);
            foreach (var workbookRun in _workbookRuns)
            {
                foreach (var sheetRun in workbookRun.sheetRuns)
                {
                    StringBuilder rows = new StringBuilder();
                    foreach (var warning in sheetRun._warnings)
                    {
                        // Row template slots 0, 2 and 4 get empty strings; slots 1, 3 and 5
                        // receive the cell, the function name and the message.
                        rows.Append(string.Format(Resources.WarningLogTableRows, "", warning.Cell, "", warning.FunctionName, "", warning.Message));
                    }
                    // The table template takes the run id in slot 0, the sheet name in slot 1 and
                    // the joined rows in slot 2.
                    sb.Append(string.Format(Resources.WarningLogTable, workbookRun.runId.ToString(), sheetRun.SheetName, rows.ToString()));
                }

            }
            sb.Append(Resources.LogFoot);
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as the warnings page, filled from each sheet run's errors with the error
        /// templates.
        /// </summary>
        public static string GetErrorsHTML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Resources.LogHead);
            foreach (var workbookRun in _workbookRuns)
            {
                foreach (var sheetRun in workbookRun.sheetRuns)
                {
                    StringBuilder rows = new StringBuilder();
                    foreach (var error in sheetRun._errors)
                    {
                        rows.Append(string.Format(Resources.ErrorLogTableRows, "", error.Cell, "", error.FunctionName, "", error.Message));
                    }
                    sb.Append(string.Format(Resources.ErrorLogTable, workbookRun.runId.ToString(), sheetRun.SheetName, rows.ToString()));
                }

            }
            sb.Append(Resources.LogFoot);
            return sb.ToString();
        }

        /// <summary>
        /// For each sheet run, sums the load, match, print and total milliseconds of its timings
        /// for the table footer. It marks each row's figures with a CSS class and title once they
        /// pass the thresholds below.
        /// </summary>
        public static string GetTimingsHTML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Resources.LogHead);
            foreach (var workbookRun in _workbookRuns)
            {
                foreach (var sheetRun in workbookRun.sheetRuns)
                {
                    StringBuilder rows = new StringBuilder();
                    int totalTimeLoadData = 0;
                    int totalTimeMatchData = 0;
                    int totalTimePrintData = 0;
                    int totalTimeFunction = 0;
                    foreach (var timing in sheetRun._timings)
                    {
                        totalTimeLoadData += timing.timeLoadData;
                        totalTimeMatchData += timing.timeMatchData;
                        totalTimePrintData += timing.timePrintData;
                        totalTimeFunction += timing.TimeTotal;


                        string rowWarning = "";
                        // Example: 250000 rows get the warning class, 600000 the error class and
                        // 99999 none.
                        if (timing.Rows >= 100000 && timing.Rows < 500000)
                        {
                            rowWarning = "class=\"warning\" title=\"Number of rows exceeds 100000\"";
                        }
                        if (timing.Rows >= 500000)
                        {
                            rowWarning = "class=\"error\" title=\"Number of rows exceeds 500000\"";
                        }
                        string rowUsedWarning = "";
                        // usedRowsPercentage is the unmatched share, so 80 is marked as a warning
                        // and 90 as an error; NaN fails every comparison and gets no mark.
                        if (timing.usedRowsPercentage > 75 && timing.usedRowsPercentage < 85)
                        {
                            rowUsedWarning = "class=\"warning\" title=\"Unused rows exceeds 75%\"";
                        }
                        if (timing.usedRowsPercentage > 85)
                        {
                            rowUsedWarning = "class=\"error\" title=\"Unused rows exceeds 85%\"";
                        }
                        string timeloadDataWarning = "";
                        // All time thresholds are in milliseconds: a load of 90000 ms is a warning
                        // and 200000 ms an error.
                        if (timing.timeLoadData > 60000 && timing.timeLoadData < 150000)
                        {
                            timeloadDataWarning = "class=\"warning\" title=\"Data retreival exceeds 1 minute!\"";
                        }
                        if (timing.timeLoadData > 150000)
                        {
                            timeloadDataWarning = "class=\"error\" title=\"Data retreival exceeds 1,5 minutes!\"";
                        }
                        string timeMatchDataWarning = "";
                        if (timing.timeMatchData > 30000 && timing.timeMatchData < 60000)
                        {
                            timeMatchDataWarning = "class=\"warning\" title=\"Maching exceeds 0,5 minutes!\"";
                        }
                        if (timing.timeMatchData > 60000)
                        {
                            timeMatchDataWarning = "class=\"error\" title=\"Maching exceeds 1 minute!\"";
                        }

                        string timePrintDataWarning = "";
                        if (timing.timePrintData > 30000 && timing.timePrintData < 60000)
                        {
                            timePrintDataWarning = "class=\"warning\" title=\"Printing exceeds 0,5 minutes!\"";
                        }
                        if (timing.timePrintData > 60000)
                        {
                            timePrintDataWarning = "class=\"error\" title=\"Printing exceeds 1 minute!\"";
                        }

                        // Totals over 280000 ms are errors.
                        string timeTotalDataWarning = "";
                        if (timing.TimeTotal > 120000 && timing.TimeTotal < 280000)
                        {
                            timeTotalDataWarning = "class=\"warning\" title=\"Function exceeds 2 minutes!\"";
                        }
                        if (timing.TimeTotal > 280000)
                        {
                            timeTotalDataWarning = "class=\"error\" title=\"Function exceeds 4 minutes!\"";
                        }
                        // Slots: 1 cell, 3 function name, 5 matches, then attribute and value
                        // pairs at 6-7 rows, 8-9 unused percentage, 10-11 load, 12-13 match, 14-15
                        // print and 16-17 total; slots 0, 2 and 4 are empty. Matches, percentage
                        // and match time print blank unless MatchDataEnd ran.
                        rows.Append(string.Format(Resources.TimingLogTableRows, "", timing.Cell, "", timing.FunctionName, "", timing.useMatchData? timing.Matches.ToString():"",
                            rowWarning, timing.Rows.ToString(),
                            rowUsedWarning, timing.useMatchData ? timing.usedRowsPercentage.ToString() :"", 
                            timeloadDataWarning, timing.timeLoadData.ToString(),
                            timeMatchDataWarning, timing.useMatchData ? timing.timeMatchData.ToString():"",
                            timePrintDataWarning, timing.timePrintData.ToString(),
                            timeTotalDataWarning, timing.TimeTotal.ToString()));
                    }
                    // Slots 3 to 6 get the summed load, match, print and total times; timings
                    // without a match phase add their default match time of 0 ms.
                    sb.Append(string.Format(Resources.TimingLogTable, workbookRun.runId.ToString(), sheetRun.SheetName, rows.ToString(),
                        totalTimeLoadData.ToString(), totalTimeMatchData.ToString(), totalTimePrintData.ToString(), totalTimeFunction.ToString()));
                }

            }
            sb.Append(Resources.LogFoot);
            return sb.ToString();
        }

    }
}
