using LanteNor.Classes;
using System;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary> The class to run SOLVEREN_ENVIRONMENT </summary>
    public class SolverenEnvironment : AProviderFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SolverenEnvironment"/> class
        /// </summary>
        public SolverenEnvironment()
        {
            FunctionName = AProviderFunction.SolverenEnvironment;

            // Two slots: index 0 is the version argument, index 1 the output cell referenced
            // through IdxOutputArea1.
            ArgumentList = new string[] { "", "" };
            ArgumentListCs = null;
            FunctionType = "UPDATE";

            IdxVer = 0;
            IdxOutputArea1 = 1;
        }

        /// <summary>
        /// Check if all parameters have been set
        /// </summary>
        public override void CheckArgumentList()
        {
            // When argument checking is off, the output address is used as given, even if empty or
            // invalid.
            if (!CheckOfArguments) return;

            string errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";

            // Only the output cell is validated; index 0 is not checked.
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea1], false)) throw new ArgumentException(errorMessage);
        }

        /// <summary>
        /// Run
        /// - Gets the Product Name
        ///   and writes it to the Output cell.
        /// </summary>
        /// <param name="drillDownRange"></param>
        /// <param name="inspect"></param>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            string productName = TraceInfo.GetProductName();

            SolverenSpreadSheet.SetCellValue2(productName, ArgumentList[IdxOutputArea1]);

            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only "Trace" requests can match; other types return false before the range is read.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;

            // An empty output address never intersects, so no range lookup is made for it.
            if (ArgumentList[IdxOutputArea1] != "")
            {
                string rangeName = ArgumentList[IdxOutputArea1];

                if (GetFunctionIntersects(cell, rangeName, null)) return true;
            }
            return false;
        }
    }
}
