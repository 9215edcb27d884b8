/*
 * Declares the abstract cell range that each spreadsheet implementation supplies and the style
 * values passed to its formatting members. It also defines two small internal holders: one for a
 * row number with sign flags, and one for a text part.
 */
using System;
using System.Drawing;

namespace LanteNor.Classes
{
    /// <summary>
    /// Holds one rule row number with the sign of the criterion it matched in each of up to ten
    /// dimensions (isPositive1 for the first).
    /// </summary>
    internal class SimplePart
    {
        public bool isPositive1 { get; set; }
        public bool isPositive10 { get; set; }
        public bool isPositive2 { get; set; }
        public bool isPositive3 { get; set; }

        public bool isPositive4 { get; set; }

        public bool isPositive5 { get; set; }
        public bool isPositive6 { get; set; }
        public bool isPositive7 { get; set; }
        public bool isPositive8 { get; set; }
        public bool isPositive9 { get; set; }
        public int row { get; set; }
    }

    /// <summary>
    /// Holds one text part at a row and column with its sign, which starts out positive.
    /// </summary>
    internal class SinglePart
    {
        public int col;
        public bool isPositive = true;
        public string part;
        public int row;
    }

    /// <summary>
    /// Apart from the two public starting fields, every member is abstract, so reading, formatting
    /// and navigating a range all depend on the subclass.
    /// </summary>
    public abstract class SolverenRange
    {
        public int startingColumn;

        public int startingRow;



        public abstract void Clear();
        public abstract void SetStartingPoints();
        public abstract int Row();
        public abstract int Column();
        public abstract int RowsCount();
        public abstract int ColumnsCount();
        public abstract byte[] GetPictureFromCell();
        public abstract object[,] Value2As2dim(bool useValue2);
        /// <summary>
        /// Get_range, Get_row and Get_column return further SolverenRange objects of the same
        /// abstract type, so calls can be chained without knowing the subclass.
        /// </summary>
        public abstract SolverenRange Get_range(string rangeString);
        public abstract SolverenRange Get_row(int rowNumber);
        public abstract SolverenRange Get_column(int colNumber);
        public abstract void Resize(int rows, int columns);
        public abstract void SetRowFormats(Tuple<string, string[]> rows, SolverenRangeStyle newStyle, SolverenRangeStyle[] columnStyles);
        public abstract void SetStyle(SolverenRangeStyle style);
        public abstract string GetAddress();
        public abstract string GetCellValue(int row, int column, bool useValue2);
        public abstract string GetCellValueAsString(int row, int column);
        public abstract string GetFormula();
        public abstract void SetHyperlink(int row, int column, string[] value);
        public abstract SolverenRangeStyle GetSolverenRangeStyle(int row, int column);
        public abstract string GetSheetName();
    }

    /// <summary>
    /// A new instance has BackGroundColor as Color.Empty and all three flags false.
    /// </summary>
    public class SolverenRangeStyle
    {
        public Color BackGroundColor { get; set; }
        public bool bgColorIsSet { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
    }
}
