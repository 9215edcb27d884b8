/*
 * Loads the query's rows and passes them whole to SolverenSpreadSheet.SetRangeValue2, which writes
 * them into the print area. The function itself only supplies the print area, the hide-trailing
 * argument, the orientation and whether headers are printed.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes the query's rows into the print area, a record per row (VERTICAL) or per
    /// column (HORIZONTAL), under the column names with print headers TRUE.
    /// Slots: Ver, Connection, QueryArea, PrintArea, Checksum, PrintOrientation, HideTrailing, PrintHeaders.
    /// </summary>
    public class SolverenListLoad : AProviderFunction
    {
        public SolverenListLoad()
        {
            FunctionName = nameof(SolverenListLoad);
            // The defaults make a vertical layout, with no trailing cells hidden and no header
            // row.
            ArgumentList = new[] { "", "", "", "", "", VerticalArg, FalseArg, FalseArg };
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxPrintArea = 3;
            IdxChecksum = 4;
            IdxPrintOrientation = 5;
            IdxHideTrailing = 6;
            IdxPrintHeaders = 7;
        }

        public override void CheckArgumentList()
        {
            // With argument checking off, the query area and print area are not validated here.
            if (!CheckOfArguments) return;
            var err = $"({FunctionAddress}) {FunctionName}: Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false)) throw new ArgumentException(err);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxPrintArea], false)) throw new ArgumentException(err);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            var dt = LoadQueryData();
            // An empty orientation is the default, vertical.
            SolverenSpreadSheet.SetRangeValue2(dt, ArgumentList[IdxPrintArea], ArgumentList[IdxHideTrailing],
                ArgumentList[IdxPrintOrientation] == "" ? VerticalArg : ArgumentList[IdxPrintOrientation],
                ArgumentList[IdxPrintHeaders].EqualsTrimArgCi(TrueArg), null);
            // Timing can be null, in which case no data-end timing is recorded.
            Timing?.PrintDataEnd();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // A trace reaches the function through the query area or the print area. Any other
            // type, such as a drill down, never does.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxQueryArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxQueryArea])) return true;
            return ArgumentList[IdxPrintArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxPrintArea]);
        }
    }
}
