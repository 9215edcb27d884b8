/*
 * Writes subtotals into a spreadsheet range, driven by marker values in a trigger range that must
 * share its rows. Going row by row, a trigger cell equal to the accumulation value adds that row's
 * summation cells to per-column totals. A trigger cell equal to the printout value writes the
 * current totals into that row and resets them to zero. SetArgumentList stores both marker values
 * that Run compares against.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenListSummation : AProviderFunction
    {
        private string AccumulationValue { get; set; }

        private string SummationPrintoutValue { get; set; }

        public SolverenListSummation()
        {
            FunctionName = nameof(SolverenListSummation);
            ArgumentList = new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            ArgumentListCs = new byte[] { 0, 0, 1, 1, 0 };
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxTrigger = 1;
            IdxAccumulationValue = 2;
            IdxSummationPrintoutValue = 3;
            IdxSummationRange = 4;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;

            var errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxTrigger], false)) throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxSummationRange], false)) throw new ArgumentException(errorMessage);
        }

        /// <summary>
        /// Both markers are set only after the base parse; Run compares each trigger cell's text
        /// with them by exact, case-sensitive string equality.
        /// </summary>
        public override void SetArgumentList(string theText)
        {
            base.SetArgumentList(theText);

            AccumulationValue = GetValueOrRef(IdxAccumulationValue);
            SummationPrintoutValue = GetValueOrRef(IdxSummationPrintoutValue);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            var rowOffset = SolverenSpreadSheet.GetRangeRowStartIndex();
            var columnOffset = SolverenSpreadSheet.GetRangeColumnStartIndex();

            var trigger = SolverenSpreadSheet.get_Range(ArgumentList[IdxTrigger]);
            var summationRange = SolverenSpreadSheet.get_Range(ArgumentList[IdxSummationRange]);
            // The trigger and summation ranges must start on the same row and have as many rows.
            if (trigger.startingRow != summationRange.startingRow || trigger.RowsCount() != summationRange.RowsCount()) throw new InvalidOperationException($"TriggerRange {trigger} rows does not match with {summationRange} rows.");

            // One running total for each column of the summation range, all starting at zero.
            var accumulationValues = new decimal[summationRange.ColumnsCount()];
            var rangeAddress = new RangeAddress(summationRange.GetAddress());

            // The loop runs from startingRow + rowOffset up to startingRow + RowsCount, inclusive:
            // with an offset of 1, a start of 5 and 3 rows, it reads rows 6, 7 and 8. Only the
            // trigger's first column is read.
            for (var row = trigger.startingRow + rowOffset; row <= trigger.startingRow + trigger.RowsCount(); ++row)
            {
                var value = trigger.GetCellValueAsString(row, trigger.startingColumn + columnOffset);
                // The accumulation marker is tested first, so if both markers are equal a row only
                // accumulates; rows matching neither marker are ignored.
                if (value == AccumulationValue)
                {
                    for (var column = summationRange.startingColumn + columnOffset; column < summationRange.startingColumn + columnOffset + summationRange.ColumnsCount(); ++column)
                    {
                        // An empty or non-numeric cell counts as 0, and parsing follows the
                        // current culture. For example, values 2 and 3 on two accumulation rows
                        // give a total of 5 for that column.
                        if (!decimal.TryParse(summationRange.GetCellValueAsString(row, column), out var accumulationValue)) accumulationValue = 0;
                        accumulationValues[column - summationRange.startingColumn - columnOffset] += accumulationValue;
                    }
                }
                else if (value == SummationPrintoutValue)
                {
                    // Totals are written from the cell built from the range's start address with
                    // row - rowOffset and column 0, moving one column to the right for each total.
                    var rangeCellAddress = new CellAddress(rangeAddress.StartAddress(), row - rowOffset, 0);
                    for (var i = 0; i < summationRange.ColumnsCount(); ++i)
                    {
                        SolverenSpreadSheet.SetCellValue2(accumulationValues[i], rangeCellAddress);
                        rangeCellAddress = rangeCellAddress.AddColumns(1);
                    }
                    // The totals are reset after each printout, so every printout row shows only
                    // the rows since the previous printout; anything accumulated after the last
                    // printout row is never written.
                    Array.Clear(accumulationValues, 0, accumulationValues.Length);
                }
            }

            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }
        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxTrigger] != "")
            {
                var rangeString = ArgumentList[IdxTrigger];
                if (GetFunctionIntersects(cell, rangeString)) return true;
            }
            if (ArgumentList[IdxSummationRange] != "")
            {
                var rangeString = ArgumentList[IdxSummationRange];
                if (GetFunctionIntersects(cell, rangeString)) return true;
            }
            return false;
        }
    }
}
