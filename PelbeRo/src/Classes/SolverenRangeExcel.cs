using System;
using System.Drawing;
using System.Linq;
using LanteNor.Classes;
using Excel = Microsoft.Office.Interop.Excel;

namespace PelbeRo.Classes
{
    /// <summary>
    /// A SolverenRange over an Excel range. Cells are addressed relative to the range: startingRow
    /// and startingColumn are 0 and the sheet's start indices 1, so (1, 1) is the first cell.
    /// </summary>
    public class SolverenRangeExcel : SolverenRange
    {
        private Excel.Range _range;

        public SolverenRangeExcel(Excel.Range range)
        {
            _range = range;
            SetStartingPoints();
        }

        private Excel.Range Cell(int row, int column) => _range.Cells[row, column];

        public override void Clear()
        {
            _range.Clear();
        }

        public override void SetStartingPoints()
        {
            startingRow = 0;
            startingColumn = 0;
        }

        public override int Row() => _range.Row;

        public override int Column() => _range.Column;

        public override int RowsCount() => _range.Rows.Count;

        public override int ColumnsCount() => _range.Columns.Count;

        /// <summary>
        /// The picture whose top-left corner is in the first cell, or null.
        /// </summary>
        public override byte[] GetPictureFromCell()
        {
            string address = Cell(1, 1).get_Address();
            return _range.Worksheet.Shapes.FirstOrDefault(s => s.TopLeftCell.get_Address() == address)?.Data;
        }

        public override object[,] Value2As2dim(bool useValue2) => SolverenSpreadSheetExcel.ValuesOf(_range, useValue2);

        public override SolverenRange Get_range(string rangeString) => new SolverenRangeExcel(_range.get_Range(rangeString));

        public override SolverenRange Get_row(int rowNumber) => new SolverenRangeExcel(_range.Rows[rowNumber]);

        public override SolverenRange Get_column(int colNumber) => new SolverenRangeExcel(_range.Columns[colNumber]);

        public override void Resize(int rows, int columns)
        {
            _range = _range.get_Resize(rows, columns);
        }

        /// <summary>
        /// rows holds the rows as one address ("A3:D3,A5:D5") and, per column, that column's cells
        /// ("A3,A5"); the row style goes on the rows, then each column's own style on its cells.
        /// </summary>
        public override void SetRowFormats(Tuple<string, string[]> rows, SolverenRangeStyle newStyle, SolverenRangeStyle[] columnStyles)
        {
            Excel.Worksheet sheet = _range.Worksheet;
            ApplyStyle(sheet.Range[rows.Item1], newStyle);
            for (int c = 0; columnStyles != null && c < columnStyles.Length && c < rows.Item2.Length; c++)
            {
                if (!string.IsNullOrEmpty(rows.Item2[c]))
                {
                    ApplyStyle(sheet.Range[rows.Item2[c]], columnStyles[c]);
                }
            }
        }

        public override void SetStyle(SolverenRangeStyle style)
        {
            ApplyStyle(_range, style);
        }

        internal static void ApplyStyle(Excel.Range range, SolverenRangeStyle style)
        {
            if (style == null)
            {
                return;
            }
            if (style.bgColorIsSet)
            {
                range.Interior.Color = ColorTranslator.ToOle(style.BackGroundColor);
            }
            range.Font.Bold = style.Bold;
            range.Font.Italic = style.Italic;
        }

        /// <summary>
        /// The absolute address without the sheet, such as "$B$12".
        /// </summary>
        public override string GetAddress() => _range.get_Address();

        public override string GetCellValue(int row, int column, bool useValue2)
        {
            Excel.Range cell = Cell(row, column);
            return (useValue2 ? cell.Value2 : cell.Text)?.ToString() ?? "";
        }

        public override string GetCellValueAsString(int row, int column) => Cell(row, column).Value2?.ToString() ?? "";

        public override string GetFormula() => Cell(1, 1).Formula?.ToString() ?? "";

        /// <summary>
        /// value: the link's address, then the text to show.
        /// </summary>
        public override void SetHyperlink(int row, int column, string[] value)
        {
            Excel.Range cell = Cell(row, column);
            cell.Hyperlinks.Add(cell, value[0], Type.Missing, Type.Missing, value.Length > 1 ? value[1] : value[0]);
        }

        public override SolverenRangeStyle GetSolverenRangeStyle(int row, int column)
        {
            Excel.Range cell = Cell(row, column);
            object color = cell.Interior.ColorIndex;
            return new SolverenRangeStyle
            {
                bgColorIsSet = !(color is int index && index == -4142),
                BackGroundColor = ColorTranslator.FromOle(Convert.ToInt32(cell.Interior.Color)),
                Bold = true.Equals(cell.Font.Bold),
                Italic = true.Equals(cell.Font.Italic)
            };
        }

        public override string GetSheetName() => _range.Worksheet.Name;

        public override string ToString() => GetAddress();
    }
}
