using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// The store and import functions: each reads records from its areas, key values first and then the other
    /// values, in the order of its query's columns, and writes them to the table of the query through
    /// SolverenStoreUtil.ImportRecords (update where a row with the key exists, insert where none does).
    /// UpdateMode may hold DELETEIFEMPTY, UPDATEONLY and ZERONOTEMPTY; MarkUpdatedCells "TRUE" colours the cells of
    /// the records written yellow; TransactionsOff "TRUE" writes them without one transaction.
    /// </summary>
    public abstract class AProviderStoreFunction : AProviderFunction
    {
        /// <summary>
        /// Slots 0 to 2 are the version, the connection and the query area.
        /// </summary>
        protected AProviderStoreFunction(string functionName, int slots)
        {
            FunctionName = functionName;
            ArgumentList = Enumerable.Repeat("", slots).ToArray();
            FunctionType = StoreFunctionType;
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
        }

        /// <summary>
        /// The slots of the matrix, column and row imports, as the converter of LantaLioColumnImport fills them.
        /// ImportFromColor, IgnoreMinus, AutoFieldId, SpecialOptions and TrimMatch are kept for it; keys are always
        /// matched trimmed.
        /// </summary>
        protected void SetImportSlots()
        {
            IdxVerticalRange = 3;
            IdxHorizontalRange = 4;
            IdxUpdateMode = 5;
            IdxMarkUpdatedCells = 6;
            IdxTransactionsOff = 7;
            IdxImportFromColor = 8;
            IdxIgnoreMinus = 9;
            IdxAutoFieldId = 10;
            IdxSpecialOptions = 11;
            IdxTrimMatch = 12;
        }

        /// <summary>
        /// The records of the sheet for the rows of the query in table; the cells of each record's values go to
        /// cells at the same index.
        /// </summary>
        protected abstract List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells);

        /// <summary>
        /// The slots that hold ranges.
        /// </summary>
        private IEnumerable<int> Areas() =>
            new[] { IdxQueryArea, IdxVerticalRange, IdxHorizontalRange, IdxImportArea, IdxInputArea, IdxCellsRef }.Where(idx => idx != 1000);

        /// <summary>
        /// The cells the values are read from: the crossing of the vertical and horizontal ranges, else the one
        /// area among ImportArea, InputArea and CellsRef that the function has (the others are 1000).
        /// </summary>
        protected SolverenRange InputArea() => IdxVerticalRange != 1000
            ? SolverenSpreadSheet.get_Range(SolverenSpreadSheet.get_Range(ArgumentList[IdxVerticalRange]), SolverenSpreadSheet.get_Range(ArgumentList[IdxHorizontalRange]))
            : SolverenSpreadSheet.get_Range(ArgumentList[Math.Min(IdxImportArea, Math.Min(IdxInputArea, IdxCellsRef))]);

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;

            var errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";
            if (Areas().Any(idx => !SolverenSpreadSheet.IsValidExcelRange(ArgumentList[idx], false))) throw new ArgumentException(errorMessage);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            GetAndSetConnection();
            if (ActiveConnection.ConnectionType != "MSSQL" && ActiveConnection.ConnectionType != "ODBC")
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Store functions only work with MSSQL and ODBC connections!");
            GetAndSetQuery();

            var cells = new List<SolverenRange>();
            var written = SolverenStoreUtil.ImportRecords(ActiveConnection, FunctionName, table => ReadRecords(table, cells),
                Option(IdxUpdateMode), Option(IdxTransactionsOff) == "TRUE");
            if (Option(IdxMarkUpdatedCells) == "TRUE")
            {
                foreach (var i in written)
                {
                    var style = cells[i].GetSolverenRangeStyle(1, 1);
                    style.BackGroundColor = Color.Yellow;
                    style.bgColorIsSet = true;
                    cells[i].SetStyle(style);
                }
            }
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished - " + written.Count + " records written.");
        }

        /// <summary>
        /// An option's text or the value of the cell it names, in upper case; "" where the function has no such slot.
        /// </summary>
        protected string Option(int idx) => idx < ArgumentList.Length ? GetValueOrRef(idx).ToUpper() : "";

        /// <summary>
        /// The values of the range row by row; a blank cell is null.
        /// </summary>
        protected static object[] Values(SolverenRange range) => range.Value2As2dim(UseValue2).Cast<object>()
            .Select(value => value == null || value.ToString().Trim() == "" ? null : value).ToArray();

        /// <summary>
        /// The records of the crossing of the vertical range (keys in its columns, a row a key) and the horizontal
        /// range (keys in its rows, a column a key): with both keys one record a cell (matrix), with the vertical
        /// keys one a row of values (column), with the horizontal keys one a column of values (row).
        /// </summary>
        protected List<Tuple<object[], object[], bool>> CrossingRecords(List<SolverenRange> cells, bool verticalKeys, bool horizontalKeys)
        {
            var vertical = SolverenSpreadSheet.get_Range(ArgumentList[IdxVerticalRange]);
            var horizontal = SolverenSpreadSheet.get_Range(ArgumentList[IdxHorizontalRange]);
            var data = InputArea();
            // Each key row and key column is read once, not once for every crossing.
            var rowKeys = Enumerable.Range(1, verticalKeys ? data.RowsCount() : 1)
                .Select(row => verticalKeys ? Values(vertical.Get_row(row)) : new object[0]).ToArray();
            var columnKeys = Enumerable.Range(1, horizontalKeys ? data.ColumnsCount() : 1)
                .Select(column => horizontalKeys ? Values(horizontal.Get_column(column)) : new object[0]).ToArray();
            var records = new List<Tuple<object[], object[], bool>>();
            for (var row = 1; row <= rowKeys.Length; row++)
            {
                for (var column = 1; column <= columnKeys.Length; column++)
                {
                    var keys = rowKeys[row - 1].Concat(columnKeys[column - 1]);
                    var valueCells = !horizontalKeys ? data.Get_row(row)
                        : !verticalKeys ? data.Get_column(column)
                        : SolverenSpreadSheet.get_Range(data.Row() + row - 1, data.Column() + column - 1);
                    records.Add(new Tuple<object[], object[], bool>(keys.ToArray(), Values(valueCells), false));
                    cells.Add(valueCells);
                }
            }
            return records;
        }

        /// <summary>
        /// One record a row of the area, its cells in the order of the query's columns. With "MAP" in FieldNames the
        /// first row names the query's columns, in any order and ignoring case.
        /// </summary>
        protected List<Tuple<object[], object[], bool>> AreaRecords(DataTable table, List<SolverenRange> cells)
        {
            var area = InputArea();
            var map = Enumerable.Range(0, area.ColumnsCount()).ToArray();
            var first = 1;
            if (Option(IdxFieldNames) == "MAP")
            {
                var headers = Values(area.Get_row(first++)).Select(header => header?.ToString().Trim()).ToList();
                map = table.Columns.Cast<DataColumn>()
                    .Select(column => headers.FindIndex(header => column.ColumnName.Equals(header, StringComparison.OrdinalIgnoreCase))).ToArray();
                var missing = Array.IndexOf(map, -1);
                if (missing >= 0) throw new ArgumentException("Column " + table.Columns[missing].ColumnName + " is missing!");
            }
            var records = new List<Tuple<object[], object[], bool>>();
            for (var row = first; row <= area.RowsCount(); row++)
            {
                var values = Values(area.Get_row(row));
                records.Add(Record(map.Select(i => values[i]).ToArray(), table));
                cells.Add(area.Get_row(row));
            }
            return records;
        }

        /// <summary>
        /// Splits values in the order of the query's columns into the key, the columns up to the one IdField names
        /// (the first column where IdField is empty), and the values after it.
        /// </summary>
        protected Tuple<object[], object[], bool> Record(object[] values, DataTable table)
        {
            var idField = Option(IdxIdField);
            var keyCount = idField == "" ? 1 : table.Columns.IndexOf(idField) + 1;
            if (keyCount == 0) throw new ArgumentException("Column " + idField + " is missing!");
            return new Tuple<object[], object[], bool>(values.Take(keyCount).ToArray(), values.Skip(keyCount).ToArray(), false);
        }

        public override string InputCellsAsString()
        {
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Checksum Start");
            // Blank cells add one space so that moving a value between cells still changes the text.
            var text = string.Concat(Values(InputArea()).Select(value => value ?? " "));
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Checksum Finished");
            return text;
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            // The crossing of the vertical and horizontal ranges holds the values of the matrix, column and row
            // functions.
            if (IdxVerticalRange != 1000 && GetFunctionIntersects(cell, ArgumentList[IdxVerticalRange], ArgumentList[IdxHorizontalRange])) return true;
            return Areas().Any(idx => GetFunctionIntersects(cell, ArgumentList[idx]));
        }
    }
}
