/*
 * Loads the query's rows with LoadQueryData and sets each as a hyperlink on one cell of the output
 * area. Cells fill left to right along each row of the area before moving down. Run checks that
 * the area can hold every row before it clears the old links and contents, so a result that is too
 * large leaves the sheet as it was.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that sets a hyperlink on the cells of the output area, one per row of the query in
    /// reading order: the first column is the address, the second (if any) the text shown. Links and text from a
    /// previous run are cleared first.
    /// Slots: Ver, Connection, QueryArea, OutputArea.
    /// </summary>
    public class SolverenHyperlink : AProviderFunction
    {
        public SolverenHyperlink()
        {
            FunctionName = nameof(SolverenHyperlink);
            ArgumentList = new[] { "", "", "", "" };
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxOutputArea = 3;
        }

        public override void CheckArgumentList()
        {
            // With argument checking off, the ranges are not validated here, and a bad range fails
            // only when Run reads it.
            if (!CheckOfArguments) return;
            var err = $"({FunctionAddress}) {FunctionName}: Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false)) throw new ArgumentException(err);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea], false)) throw new ArgumentException(err);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            var dt = LoadQueryData();
            SolverenRange area = SolverenSpreadSheet.get_Range(ArgumentList[IdxOutputArea]);
            int columns = area.ColumnsCount();
            // The capacity is rows times columns of the area: a 3 by 2 area takes 6 links, so 7
            // query rows throw.
            if (dt.Rows.Count > area.RowsCount() * columns)
                throw new ArgumentException("The data is too large for the output area.");
            // Links and contents are both cleared, so cells left over from a longer earlier run
            // are not kept.
            SolverenSpreadSheet.SetRangeClearHyperlinks(ArgumentList[IdxOutputArea]);
            SolverenSpreadSheet.SetRangeClearContents(ArgumentList[IdxOutputArea]);
            for (int k = 0; k < dt.Rows.Count; k++)
            {
                string address = dt.Rows[k][0].ToString();
                // With a single query column, the address is shown as its own text.
                string text = dt.Columns.Count > 1 ? dt.Rows[k][1].ToString() : address;
                // The offsets k / columns and k % columns are added to the start indices: with 2
                // columns, k = 5 goes to row offset 2, column offset 1.
                area.SetHyperlink(k / columns + SolverenSpreadSheet.GetRangeRowStartIndex(),
                    k % columns + SolverenSpreadSheet.GetRangeColumnStartIndex(), new[] { address, text });
            }
            Timing?.PrintDataEnd();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only traces reach this function, through its query area or output area.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxQueryArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxQueryArea])) return true;
            return ArgumentList[IdxOutputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxOutputArea]);
        }
    }
}
