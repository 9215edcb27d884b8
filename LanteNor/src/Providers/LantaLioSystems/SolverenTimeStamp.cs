/*
 * Writes the run's time into one cell. CheckArgumentList requires a valid output range, Run writes
 * the current time there, and FunctionIntersects lets tracing find that cell.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes the date and time of the run into its output cell.
    /// Slots: Ver, NowOutputRange.
    /// </summary>
    public class SolverenTimeStamp : AProviderFunction
    {
        public SolverenTimeStamp()
        {
            FunctionName = nameof(SolverenTimeStamp);
            ArgumentList = new[] { "", "" };
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxNowOutputRange = 1;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            // With checking on, an invalid output range stops the function with an error naming
            // its address.
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxNowOutputRange], false))
                throw new ArgumentException($"({FunctionAddress}) {FunctionName}: Not all ranges are valid!");
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            // DateTime.Now is the local time of the machine running the load, not UTC, and each
            // run overwrites the previous stamp.
            SolverenSpreadSheet.SetCellValue2(DateTime.Now, ArgumentList[IdxNowOutputRange]);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only trace lookups match, and an empty output range matches no cell.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxNowOutputRange] != "" && GetFunctionIntersects(cell, ArgumentList[IdxNowOutputRange]);
        }
    }
}
