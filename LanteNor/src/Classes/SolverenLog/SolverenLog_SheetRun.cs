/*
 * Gathers the finished log items of one sheet within a workbook run into three lists, chosen by
 * each item's runtime type; the logger's HTML reports read these lists sheet by sheet.
 */
using System.Collections.Generic;
using LanteNor.Providers.LantaLioSystems;

namespace LanteNor.Classes.SolverenLog
{
    public class SolverenLog_SheetRun
    {
        public string SheetName;
        public List<SolverenLog_Warning> _warnings = new List<SolverenLog_Warning>();
        public List<SolverenLog_Timing> _timings = new List<SolverenLog_Timing>();
        public List<SolverenLog_Error> _errors = new List<SolverenLog_Error>();

        public SolverenLog_SheetRun(string sheetname)
        {
            SheetName = sheetname;
        }

        /// <summary>
        /// The three checks are independent, and the three item types derive from SolverenLog side
        /// by side, so an item lands in at most one list; an item of none of these types is
        /// dropped.
        /// </summary>
        public void EndLogItem(SolverenLog logitem)
        {
            if (logitem is SolverenLog_Timing)
            {
                _timings.Add((SolverenLog_Timing)logitem);
            }
            if (logitem is SolverenLog_Warning)
            {
                _warnings.Add((SolverenLog_Warning)logitem);
            }
            if (logitem is SolverenLog_Error)
            {
                _errors.Add((SolverenLog_Error)logitem);
            }
        }

    }
}
