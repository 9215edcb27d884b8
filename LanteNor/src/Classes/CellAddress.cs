namespace LanteNor.Classes
{
    /// <summary>
    /// One cell in A1 form, moved by a number of rows and columns from the given address; the
    /// column index is 1-based ("D" is 4).
    /// </summary>
    public class CellAddress
    {
        public string SheetName { get; private set; }
        public bool ColumnIsAbsolute { get; private set; }
        public string Column { get; private set; }
        public int ColumnIndex { get; private set; }
        public bool RowIsAbsolute { get; private set; }
        public int Row { get; private set; }

        public CellAddress(string address, int rowOffset, int columnOffset)
        {
            var cell = new RangeAddress(address);
            SheetName = cell.SheetName;
            ColumnIsAbsolute = cell.StartColIsAbsolute;
            ColumnIndex = (cell.StartColIndex ?? 0) + columnOffset;
            Column = SolverenCommon.GetExcelColumnName(ColumnIndex);
            RowIsAbsolute = cell.StartRowIsAbsolute;
            Row = (cell.StartRow ?? 0) + rowOffset;
        }

        public CellAddress AddColumns(int columns)
        {
            return new CellAddress(ToString(), 0, columns);
        }

        public override string ToString()
        {
            return (SheetName != null ? SheetName + "!" : "") + (ColumnIsAbsolute ? "$" : "") + Column + (RowIsAbsolute ? "$" : "") + Row;
        }
    }
}
