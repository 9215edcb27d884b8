/*
 * Times one function run in phases. The constructor stamps StartTime and LastTime, each phase-end
 * method measures the milliseconds since LastTime and then moves LastTime forward, and Stop gives
 * TimeTotal from the start. The use flags tell the timing report which phases ran. MatchDataEnd
 * reads the Rows set by LoadDataEnd, so the load phase must end first.
 */
using System;
using LanteNor.Providers.LantaLioSystems;

namespace LanteNor.Classes.SolverenLog
{
    public class SolverenLog_Timing : SolverenLog
    {
        public int timeLoadData;
        public int timeMatchData;
        public int timePrintData;
        public double usedRowsPercentage = 0;

        private DateTime loadDataEnd;
        private DateTime matchDataEnd;
        private DateTime printDataEnd;
        public bool useLoadData = false;
        public bool useMatchData = false;
        public bool usePrintData = false;

        public SolverenLog_Timing(AProviderFunction solverenFunction)
        {
            _logType = "Timing";
            StartTime = DateTime.Now;
            LastTime = StartTime;
            Sheet = solverenFunction.SolverenSpreadSheet.GetName();
            Cell = solverenFunction.FunctionAddress;
            FunctionName = solverenFunction.FunctionName;

            SolverenLogger.Start(this);
        }

        public void LoadDataEnd(int rows)
        {
            loadDataEnd = DateTime.Now;
            useLoadData = true;
            Rows = rows;

            // Casting TotalMilliseconds to int drops the fraction, so 1234.9 ms is stored as 1234.
            TimeSpan span = loadDataEnd - LastTime;
            timeLoadData = (int)span.TotalMilliseconds;
            LastTime = loadDataEnd;
        }

        public void MatchDataEnd(int usedRows)
        {
            matchDataEnd = DateTime.Now;
            useMatchData = true;
            TimeSpan span = matchDataEnd - LastTime;
            timeMatchData = (int)span.TotalMilliseconds;

            Matches = usedRows;
            // This is the share of loaded rows that did not match: Rows 200 and Matches 50 give
            // 150 / 200 * 100 = 75. With Rows 0 the double division yields NaN or an infinity.
            usedRowsPercentage = Math.Round((((double)(Rows - Matches)) / Rows * 100.0), 2);


            LastTime = matchDataEnd;
        }

        public void PrintDataEnd()
        {
            printDataEnd = DateTime.Now;
            usePrintData = true;
            TimeSpan span = printDataEnd - LastTime;
            timePrintData = (int)span.TotalMilliseconds;


            LastTime = printDataEnd;

        }


    }
}
