/*
 * Locks the sheet as one step of a run. The constructor fills the two slots and sets the lock
 * function type, and CheckArgumentList rejects an invalid input area. Run hands that area to the
 * sheet's protect call between trace markers, and FunctionIntersects lets tracing find the area.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Lock function that protects the sheet after the load; the cells of its input area stay open to the user.
    /// Slots: Ver, InputArea.
    /// </summary>
    public class SolverenProtect : AProviderFunction
    {
        public SolverenProtect()
        {
            FunctionName = AProviderFunction.SolverenProtect;
            ArgumentList = new[] { "", "" };
            ArgumentListCs = null;
            FunctionType = LockFunctionType;
            IdxVer = 0;
            IdxInputArea = 1;
        }

        public override void CheckArgumentList()
        {
            // With argument checking off, the area is not validated, and Run passes it on as
            // written.
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxInputArea]))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            SolverenSpreadSheet.Protect(ArgumentList[IdxInputArea]);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only trace lookups can match; any other type returns false.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            // An empty input area matches no cell.
            return ArgumentList[IdxInputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxInputArea]);
        }
    }
}
