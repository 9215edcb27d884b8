/*
 * Writes the value returned by TraceInfo.GetEosUserVariableReal into one spreadsheet range when
 * run. CheckArgumentList validates that range beforehand, and FunctionIntersects reports it for
 * the "Trace" type.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenActiveUser : AProviderFunction
    {
        /// <summary>
        /// There are two argument slots: slot 0 holds the version and slot 1 the range that
        /// receives the value.
        /// </summary>
        public SolverenActiveUser()
        {
            FunctionName = AProviderFunction.SolverenActiveUser;
            ArgumentList = new[] {"", ""};
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxUserNameOutputRange = 1;
        }

        #region Function specifications

        public override void CheckArgumentList()
        {
            // When CheckOfArguments is false nothing is validated. Otherwise an invalid output
            // range aborts with an ArgumentException that names the function's address.
            if (!CheckOfArguments) return;
            var err = $"({FunctionAddress}) {FunctionName}: Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxUserNameOutputRange], false))
                throw new ArgumentException(err);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            SolverenSpreadSheet.SetCellValue2(TraceInfo.GetEosUserVariableReal(), ArgumentList[IdxUserNameOutputRange]);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only the "Trace" type matches, in any letter case. An empty output range is skipped,
            // so it never counts as an intersection.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxUserNameOutputRange] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxUserNameOutputRange]))
                    return true;
            return false;
        }

        #endregion
    }
}
