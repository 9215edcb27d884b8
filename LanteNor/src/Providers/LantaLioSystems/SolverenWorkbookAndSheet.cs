using LanteNor.Classes;
using System;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary> The class to run SOLVEREN_WORKBOOKANDSHEET </summary>
    public class SolverenWorkbookAndSheet : AProviderFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SolverenWorkbookAndSheet"/> class
        /// </summary>
        public SolverenWorkbookAndSheet()
        {
            FunctionName = AProviderFunction.SolverenWorkbookAndSheet;

            // Two slots: index 0 is the version argument, index 1 the output cell, matching the
            // indexes set below.
            ArgumentList = new string[] { "", "" };
            ArgumentListCs = null;
            FunctionType = "UPDATE";

            IdxVer = 0;
            IdxOutputArea = 1;
        }

        /// <summary>
        /// Check if all parameters have been set
        /// </summary>
        public override void CheckArgumentList()
        {
            // When argument checking is off, nothing is validated and an empty or bad output
            // address reaches Run unchecked.
            if (!CheckOfArguments) return;

            string errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";

            // Only the output cell is validated; the version argument at index 0 is never checked
            // here.
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea], false)) throw new ArgumentException(errorMessage);
        }

        /// <summary>
        /// Run
        /// - Gets the Workbook Name and Worksheet Name from Excel
        ///   and writes it to the Output cell.
        /// </summary>
        /// <param name="drillDownRange"></param>
        /// <param name="inspect"></param>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            string workbookName = SolverenSpreadSheet.GetWorkbookName();
            string worksheetName = SolverenSpreadSheet.GetName();

            // The name is built as "[workbook]sheet", e.g. workbook "Sales.xlsx" and sheet "Q1"
            // give "[Sales.xlsx]Q1".
            string workbookAndSheetName = "[" + workbookName + "]" + worksheetName;

            SolverenSpreadSheet.SetCellValue2(workbookAndSheetName, ArgumentList[IdxOutputArea]);

            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only "Trace" requests can match; any other type returns false without looking at the
            // output cell.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;

            // An empty output address never intersects, so GetFunctionIntersects is only called
            // with a set range.
            if (ArgumentList[IdxOutputArea] != "")
            {
                string rangeName = ArgumentList[IdxOutputArea];

                if (GetFunctionIntersects(cell, rangeName, null)) return true;
            }
            return false;
        }
    }
}
