using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes the query's rows into the print area grouped by its leading columns (the
    /// grouping levels, 1 by default): where a group begins, a header row holds its value in its own column, and
    /// the rows of the group follow with the grouped columns left empty. The query is expected sorted by them.
    /// Slots: Ver, Connection, QueryArea, PrintArea, GroupingLevels, Checksum, HideTrailing.
    /// </summary>
    public class SolverenGroupedListLoad : AProviderFunction
    {
        public SolverenGroupedListLoad()
        {
            FunctionName = nameof(SolverenGroupedListLoad);
            ArgumentList = new[] { "", "", "", "", "", "", FalseArg };
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxPrintArea = 3;
            IdxGroupingLevels = 4;
            IdxChecksum = 5;
            IdxHideTrailing = 6;
        }

        public override void CheckArgumentList()
        {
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

            int levels = Math.Min(int.TryParse(GetValueOrRef(IdxGroupingLevels), out var given) ? given : 1, dt.Columns.Count);
            var lines = new List<object[]>();
            object[] previous = null;
            foreach (DataRow row in dt.Rows)
            {
                // A new group begins at the first grouped column that differs from the row before, and so does
                // each deeper one.
                int level = 0;
                while (previous != null && level < levels && Equals(row[level], previous[level])) level++;
                for (; level < levels; level++)
                {
                    var header = new object[dt.Columns.Count];
                    header[level] = row[level];
                    lines.Add(header);
                }
                previous = row.ItemArray;
                lines.Add(row.ItemArray.Select((value, column) => column < levels ? null : value).ToArray());
            }

            SolverenRange printArea = SolverenSpreadSheet.get_Range(ArgumentList[IdxPrintArea]);
            if (lines.Count > printArea.RowsCount() || dt.Columns.Count > printArea.ColumnsCount())
                throw new ArgumentException("The data is too large for the print area.");
            SolverenSpreadSheet.SetRangeClearContents(ArgumentList[IdxPrintArea]);
            if (lines.Count > 0)
            {
                var output = new object[lines.Count, dt.Columns.Count];
                for (int i = 0; i < lines.Count; i++)
                    for (int j = 0; j < dt.Columns.Count; j++)
                        output[i, j] = lines[i][j];
                SolverenSpreadSheet.SetCellValue2(output, ArgumentList[IdxPrintArea], 0);
            }
            string hideTrailing = ArgumentList[IdxHideTrailing];
            if (hideTrailing == TrueArg || hideTrailing == RowsArg || hideTrailing == RowsAndColumnsArg)
                SolverenSpreadSheet.Hide(Enumerable.Range(0, printArea.RowsCount()).Select(i => i >= lines.Count).ToArray(), null, ArgumentList[IdxPrintArea]);
            Timing?.PrintDataEnd();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxQueryArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxQueryArea])) return true;
            return ArgumentList[IdxPrintArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxPrintArea]);
        }
    }
}
