using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Classes.SolverenLog;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes the query's value at each crossing of the vertical and horizontal key
    /// ranges. The query gives the vertical keys (one column per column of the vertical range), then the horizontal
    /// keys (one column per row of the horizontal range), then the value.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange, AutoFill, Checksum, HideEmpty,
    /// HideTrailing, IgnoreMinus, MatchWarning, OutputOperation, Round, TrimOutput, Zero.
    /// </summary>
    public class SolverenMatrixLoad : AProviderFunction
    {
        public SolverenMatrixLoad() : this(nameof(SolverenMatrixLoad))
        {
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxVerticalRange = 3;
            IdxHorizontalRange = 4;
            IdxAutoFill = 5;
            IdxChecksum = 6;
            IdxHideEmpty = 7;
            IdxHideTrailing = 8;
            IdxIgnoreMinus = 9;
            IdxMatchWarning = 10;
            IdxOutputOperation = 11;
            IdxRound = 12;
            IdxTrimOutput = 13;
            IdxZero = 14;
        }

        /// <summary>
        /// For the load functions that match the query to keys in the same way; each sets its own slots.
        /// </summary>
        protected SolverenMatrixLoad(string functionName)
        {
            FunctionName = functionName;
            ArgumentListCs = null;
            FunctionType = "UPDATE";
        }

        /// <summary>
        /// The argument of a slot, "" where the function has no such slot.
        /// </summary>
        protected string Arg(int idx) => idx < ArgumentList.Length ? ArgumentList[idx] : "";

        protected SolverenRange RangeOf(int idx) => Arg(idx) == "" ? null : SolverenSpreadSheet.get_Range(ArgumentList[idx]);

        /// <summary>
        /// The rows of the output area: those of the vertical range.
        /// </summary>
        protected virtual SolverenRange OutputRows() => RangeOf(IdxVerticalRange);

        /// <summary>
        /// The columns of the output area: those of the horizontal range.
        /// </summary>
        protected virtual SolverenRange OutputColumns() => RangeOf(IdxHorizontalRange);

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            var err = $"({FunctionAddress}) {FunctionName}: Not all ranges are valid!";
            // A key range slot that the function has must be given.
            foreach (var idx in new[] { IdxQueryArea, IdxVerticalRange, IdxHorizontalRange })
                if (idx < ArgumentList.Length && !SolverenSpreadSheet.IsValidExcelRange(ArgumentList[idx], false)) throw new ArgumentException(err);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            var dt = LoadQueryData();
            LoadValues(dt, drillDownRange, inspect);
            Timing?.PrintDataEnd();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        /// <summary>
        /// Each row of the query is matched by SolverenCore.GetMatches to the key rows of the vertical range and the
        /// key columns of the horizontal range; its value goes to every crossing it reaches, numbers summed where
        /// several rows meet (a key part written "-" subtracts). A function without one of the key ranges has one
        /// output row or column there (OutputRows, OutputColumns). With a pivot orientation, the last column of the
        /// vertical range (INCOLREF) or the last row of the horizontal range (INROWREF) names the value column of
        /// each key, among the DataValues ("a:b", by default the columns after the keys). In drill-down mode the sheet
        /// stays as it is: the rows that reach the cell drillDownRange go to inspect, with the default pivot fields.
        /// </summary>
        protected void LoadValues(DataTable dt, SolverenRange drillDownRange, Inspect inspect)
        {
            bool vKeys = IdxVerticalRange < ArgumentList.Length;
            bool hKeys = IdxHorizontalRange < ArgumentList.Length;
            bool vNames = Arg(IdxPivotOrientation) == InColRefArg;
            bool hNames = Arg(IdxPivotOrientation) == InRowRefArg;
            string autoFill = Arg(IdxAutoFill);
            string hideTrailing = Arg(IdxHideTrailing);
            int vKeyColumns = vKeys ? RangeOf(IdxVerticalRange).ColumnsCount() - (vNames ? 1 : 0) : 0;
            int hKeyColumns = hKeys ? RangeOf(IdxHorizontalRange).RowsCount() - (hNames ? 1 : 0) : 0;

            // Auto fill writes the query's keys into the key range before the keys are read.
            if (!IsDrillDown && vKeys && !vNames && autoFill.Contains("VERTICAL"))
                AutoFillVertical(dt, vKeyColumns, RangeOf(IdxVerticalRange).RowsCount(), ArgumentList[IdxVerticalRange], hideTrailing);
            if (!IsDrillDown && hKeys && !hNames && autoFill.Contains("HORIZONTAL"))
                AutoFillHorizontal(dt, hKeyColumns, RangeOf(IdxHorizontalRange).ColumnsCount(), ArgumentList[IdxHorizontalRange], hideTrailing, vKeyColumns);

            string ignoreMinus = Arg(IdxIgnoreMinus);
            var vSheet = vKeys ? SolverenCore.SplitInRangeArea(SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxVerticalRange]), !ignoreMinus.Contains("VERTICAL")) : null;
            var hSheet = hKeys ? SolverenCore.SplitInRangeArea(SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxHorizontalRange]), !ignoreMinus.Contains("HORIZONTAL")) : null;
            string[] valueFields = null;
            if (IdxDataValues < ArgumentList.Length)
            {
                string names = GetValueOrRef(IdxDataValues);
                valueFields = names != "" ? names.Split(':')
                    : dt.Columns.Cast<DataColumn>().Skip(vKeyColumns + hKeyColumns).Select(c => c.ColumnName).ToArray();
            }

            SolverenRange rows = OutputRows();
            SolverenRange columns = OutputColumns();
            var values = new object[rows.RowsCount(), columns.ColumnsCount()];
            // 2 marks a crossing of filled keys that no row reaches: the sheet clears it, or shows a zero there.
            var markers = new int[rows.RowsCount(), columns.ColumnsCount()];
            for (int i = 0; i < markers.GetLength(0); i++)
                for (int j = 0; j < markers.GetLength(1); j++)
                    markers[i, j] = (!vKeys || Filled(vSheet, i, true)) && (!hKeys || Filled(hSheet, j, false)) ? 2 : 0;

            string warning = Arg(IdxMatchWarning).Trim('"');
            string direction = warning.StartsWith("HORIZONTALAND") ? "H & V" : warning.StartsWith("VERTICAL") ? "V" : "H";
            if (warning != "") GetWarningsDataTable(dt, vKeyColumns + hKeyColumns);
            bool trimAll = Arg(IdxTrimOutput) == TrimAll[1];
            var single = new List<Tuple<int, bool, string>> { Tuple.Create(0, true, (string)null) };
            DataTable drilled = IsDrillDown ? dt.Clone() : null;
            int matchedRows = 0;
            foreach (DataRow row in dt.Rows)
            {
                bool matched = false;
                var vMatches = vKeys ? SolverenCore.GetMatches(true, vSheet, row, 0, valueFields, vNames) : single;
                var hMatches = hKeys ? SolverenCore.GetMatches(false, hSheet, row, vKeyColumns, valueFields, hNames) : single;
                if (warning != "")
                {
                    // The warning's direction counts the matches of that key range; a function with one key range
                    // counts those of its own. A value column named twice by one key counts as a duplicate.
                    int matches = (direction == "H" && hKeys ? 1 : Count(vMatches)) * (direction == "V" && vKeys ? 1 : Count(hMatches));
                    if (matches == 0 && (!warning.EndsWith("MULTIPLEMATCH") || warning.Contains("NOOR")))
                        AddToWarningsDataTable(row, direction + " no match");
                    if (matches > 1 && warning.Contains("MULTIPLE"))
                        AddToWarningsDataTable(row, direction + " duplicate");
                }
                foreach (var v in vMatches)
                    foreach (var h in hMatches)
                    {
                        string field = v.Item3 ?? h.Item3;
                        if (field != null && !valueFields.Contains(field, StringComparer.OrdinalIgnoreCase)) continue;
                        matched = true;
                        object value = field != null ? row[field] : row[vKeyColumns + hKeyColumns];
                        if (value is DBNull) continue;
                        if (IsDrillDown)
                        {
                            if (v.Item1 == drillDownRange.Row() - rows.Row() && h.Item1 == drillDownRange.Column() - columns.Column()) drilled.ImportRow(row);
                            continue;
                        }
                        if (trimAll && value is string text) value = text.Trim();
                        if (value.GetType().IsNumeric())
                            value = Convert.ToDouble(value) * (v.Item2 == h.Item2 ? 1 : -1) +
                                    (markers[v.Item1, h.Item1] == 1 && values[v.Item1, h.Item1] is double sum ? sum : 0);
                        values[v.Item1, h.Item1] = value;
                        markers[v.Item1, h.Item1] = 1;
                    }
                if (matched) matchedRows++;
            }
            Timing?.MatchDataEnd(matchedRows);

            if (IsDrillDown)
            {
                string name = FunctionName + " " + FunctionAddress;
                inspect.DataSets.Add(Tuple.Create(drilled, name, Enumerable.Range(0, vKeyColumns + hKeyColumns).ToArray()));
                if (vKeys && hKeys) inspect.AddDefaultFieldsForWebPivot(name, drilled, vKeyColumns, hKeyColumns);
                else if (vKeys) inspect.AddDefaultFieldsForWebPivotRowLoad(name, drilled, vKeyColumns);
                else inspect.AddDefaultFieldsForWebPivotColumnLoad(name, drilled, hKeyColumns);
                return;
            }

            // Without its slot (the column replace load) the values replace what is there and the rest stays.
            string operation = IdxOutputOperation < ArgumentList.Length ? ArgumentList[IdxOutputOperation] : ReplaceOldValuesArg;
            int? round = IdxRound < ArgumentList.Length && int.TryParse(GetValueOrRef(IdxRound), out var digits) ? digits : (int?)null;
            SolverenSpreadSheet.CopyValuesToSheet(rows, columns, markers.GetLength(0), markers.GetLength(1), values, markers, operation,
                Arg(IdxHideEmpty), Arg(IdxZero), round, false, null, UseValue2, "h");

            // Trailing: the key rows (columns) after the last filled one.
            if (hideTrailing != "" && hideTrailing != FalseArg)
            {
                if (vKeys && hideTrailing != ColumnsArg)
                    SolverenSpreadSheet.Hide(Trailing(vSheet, true), null, ArgumentList[IdxVerticalRange]);
                if (hKeys && hideTrailing != RowsArg)
                    SolverenSpreadSheet.Hide(null, Trailing(hSheet, false), ArgumentList[IdxHorizontalRange]);
            }

            if (warning != "")
            {
                foreach (DataRow row in DtWarning.Rows)
                {
                    string message = row[DtWarning.Columns.Count - 1] + ": " + string.Join(", ", row.ItemArray.Take(DtWarning.Columns.Count - 1));
                    TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, message);
                    new SolverenLog_Warning(this, message).Stop();
                }
            }
        }

        private static int Count(List<Tuple<int, bool, string>> matches) =>
            matches.Count == 0 ? 0 : matches.GroupBy(m => m.Item3).Max(g => g.Count());

        private static bool Filled(string[,][] keys, int index, bool row) =>
            Enumerable.Range(0, keys.GetLength(row ? 1 : 0)).Any(k => (row ? keys[index, k] : keys[k, index]) != null);

        private static bool[] Trailing(string[,][] keys, bool rows)
        {
            int count = keys.GetLength(rows ? 0 : 1);
            int last = Enumerable.Range(0, count).LastOrDefault(i => Filled(keys, i, rows));
            return Enumerable.Range(0, count).Select(i => i > last || (i == 0 && !Filled(keys, 0, rows))).ToArray();
        }

        /// <summary>
        /// A drill down reaches the cells of the output area, with both key ranges only where the cell's keys are
        /// filled; a trace also the query and the keys.
        /// </summary>
        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (type.Equals("DrillDown", StringComparison.OrdinalIgnoreCase))
                return IdxVerticalRange < ArgumentList.Length && IdxHorizontalRange < ArgumentList.Length
                    ? GetFunctionIntersects(cell, ArgumentList[IdxVerticalRange], ArgumentList[IdxHorizontalRange], null, null, false)
                    : GetFunctionIntersects(cell, OutputRows(), OutputColumns());
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            foreach (var idx in new[] { IdxQueryArea, IdxVerticalRange, IdxHorizontalRange })
                if (Arg(idx) != "" && GetFunctionIntersects(cell, ArgumentList[idx]))
                    return true;
            return GetFunctionIntersects(cell, OutputRows(), OutputColumns());
        }
    }
}
