/*
 * Records an error message, with sheet, cell and function name when a function is given, and
 * registers it with SolverenLogger as soon as it is constructed.
 */
using System;
using LanteNor.Providers.LantaLioSystems;

namespace LanteNor.Classes.SolverenLog
{
    public class SolverenLog_Error : SolverenLog
    {
        public string Message;

        public SolverenLog_Error(AProviderFunction solverenFunction, string message)
        {
            _logType = "Error";
            // With a null function Sheet stays null, and Start then compares that null with the
            // active sheet run's name.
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
