using System;
using System.Collections.Generic;
using System.Linq;

namespace LanteNor.Classes.SolverenLog
{
    /// <summary>
    /// Log items of one run over a workbook, one entry per sheet in the order the sheets were met.
    /// </summary>
    public class SolverenLog_WorkbookRun
    {
        public int runId;
        public DateTime StartTime = DateTime.Now;
        public DateTime EndTime;
        public List<SolverenLog_SheetRun> sheetRuns = new List<SolverenLog_SheetRun>();
        public SolverenLog_SheetRun _activeSheetRun;

        public SolverenLog_WorkbookRun(int runid)
        {
            runId = runid;
        }

        public void newSheet(string sheetName)
        {
            _activeSheetRun = new SolverenLog_SheetRun(sheetName);
            sheetRuns.Add(_activeSheetRun);
        }

        /// <summary>
        /// An item goes to the latest entry of its own sheet, or to the active one.
        /// </summary>
        public void EndLogItem(SolverenLog logitem)
        {
            (sheetRuns.LastOrDefault(s => s.SheetName == logitem.Sheet) ?? _activeSheetRun).EndLogItem(logitem);
        }

        public void endRun()
        {
            EndTime = DateTime.Now;
        }
    }
}
