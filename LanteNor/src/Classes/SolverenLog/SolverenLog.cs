using System;

namespace LanteNor.Classes.SolverenLog
{
    /// <summary>
    /// One log item of a function run: where it happened, when it started and, once stopped, how
    /// long it took. Stop hands it to the logger's report.
    /// </summary>
    public abstract class SolverenLog
    {
        protected string _logType;
        public string Sheet;
        public string Cell;
        public string FunctionName;
        public DateTime StartTime;
        public DateTime LastTime;
        public int Rows;
        public int Matches;
        public int TimeTotal;

        public void Stop()
        {
            TimeTotal = (int)(DateTime.Now - StartTime).TotalMilliseconds;
            SolverenLogger.Stop(this);
        }
    }
}
