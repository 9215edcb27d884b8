/*
 * Records a warning message, plus sheet, cell and function name when a function is passed, and
 * calls SolverenLogger.Start on construction; Start only selects the sheet run, and Stop passes
 * the item on for filing.
 */
using System;
using LanteNor.Providers.LantaLioSystems;

namespace LanteNor.Classes.SolverenLog
{
    public class SolverenLog_Warning : SolverenLog
    {
        public string Message;

        public SolverenLog_Warning(AProviderFunction solverenFunction, string message)
        {
            _logType = "Warning";
            // A null function is accepted; the item then carries only its message and start time.
            if (solverenFunction != null)
            {
                Sheet = solverenFunction.SolverenSpreadSheet.GetName();
                Cell = solverenFunction.FunctionAddress;
                FunctionName = solverenFunction.FunctionName;
            }
            Message = message;
            StartTime = DateTime.Now;

            SolverenLogger.Start(this);
        }

    }
}
