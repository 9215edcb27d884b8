using System;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Sheet function that clears up to ten areas before the loads write. An argument "CLEARALL" clears their
    /// formats too, "ONLYCONSTANTS" leaves their formulas; else their contents are cleared.
    /// Slots: Ver, OutputArea1 ... OutputArea10 (each an area or an option).
    /// </summary>
    public class SolverenClearArea : AProviderFunction
    {
        public SolverenClearArea()
        {
            FunctionName = AProviderFunction.SolverenClearArea;
            // Eleven slots: version and ten areas, in the order the converter writes them.
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "", "" };
            ArgumentListCs = null;
            FunctionType = SheetFunctionType;
            IdxVer = 0;
            IdxOutputArea1 = 1;
            IdxOutputArea2 = 2;
            IdxOutputArea3 = 3;
            IdxOutputArea4 = 4;
            IdxOutputArea5 = 5;
            IdxOutputArea6 = 6;
            IdxOutputArea7 = 7;
            IdxOutputArea8 = 8;
            IdxOutputArea9 = 9;
            IdxOutputArea10 = 10;
        }

        private bool IsOption(string argument) => argument.EqualsTrimArgCi(ClearAllArg) || argument.EqualsTrimArgCi(OnlyConstantsArg);

        /// <summary>
        /// The areas, the options left out.
        /// </summary>
        private string[] Areas() => ArgumentList.Skip(IdxOutputArea1).Take(10).Where(a => a != "" && !IsOption(a)).ToArray();

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (Areas().Any(a => !SolverenSpreadSheet.IsValidExcelRange(a)))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            bool clearAll = ArgumentList.Any(a => a.EqualsTrimArgCi(ClearAllArg));
            bool onlyConstants = ArgumentList.Any(a => a.EqualsTrimArgCi(OnlyConstantsArg));
            foreach (string area in Areas())
            {
                string message = clearAll ? SolverenSpreadSheet.SetRangeClearAll(area)
                    : onlyConstants ? SolverenSpreadSheet.SetRangeClearOnlyConstants(area)
                    : SolverenSpreadSheet.SetRangeClearContents(area);
                if (message != "")
                {
                    TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, message);
                }
            }
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return Areas().Any(a => GetFunctionIntersects(cell, a));
        }
    }
}
