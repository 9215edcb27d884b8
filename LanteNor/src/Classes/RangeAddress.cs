/*
 * Parses an A1 address into sheet, start and end column letters, 1-based column indexes, rows and
 * "$" flags, and prints it back in the same form. The constructor splits off the sheet at the last
 * "!", splits the rest at ":", and matches each half against one pattern, so any part absent from
 * the text stays null. Intersect, GetColumnRangeAddress and GetRowRangeAddress build new instances
 * through the private constructor by setting properties directly. ToString, Equals and GetHashCode
 * all work from the printed text.
 */
using System;
using System.Text.RegularExpressions;

namespace LanteNor.Classes
{
    /// <summary>
    /// An A1 address: a cell ("D30"), a range ("D30:F50"), whole columns ("D:F") or whole rows
    /// ("42:88"), with an optional sheet ("'My sheet'!") and "$" markers. A part that is left out
    /// (the end of a single cell, the rows of a column range) is null.
    /// </summary>
    public class RangeAddress
    {
        private const int MaxColumn = 16384;
        private const int MaxRow = 1048576;
        /// <summary>
        /// Groups are column marker, letters, row marker and digits, and both halves are optional:
        /// "$D30" gives "$", "D", "" and "30", while "42" fills only the row groups.
        /// </summary>
        private static readonly Regex PartPattern = new Regex(@"^(?:(\$?)([A-Za-z]+))?(?:(\$?)(\d+))?$");

        public string SheetName { get; private set; }
        public bool StartColIsAbsolute { get; private set; }
        public string StartCol { get; private set; }
        public int? StartColIndex { get; private set; }
        public bool StartRowIsAbsolute { get; private set; }
        public int? StartRow { get; private set; }
        public bool EndColIsAbsolute { get; private set; }
        public string EndCol { get; private set; }
        public int? EndColIndex { get; private set; }
        public bool EndRowIsAbsolute { get; private set; }
        public int? EndRow { get; private set; }

        private RangeAddress()
        {
        }

        public RangeAddress(string address)
        {
            // The last "!" is used, and the sheet text is kept as written, so "'My sheet'!A1"
            // gives the SheetName "'My sheet'" with its quotes.
            var sheetEnd = address.LastIndexOf('!');
            if (sheetEnd >= 0)
            {
                SheetName = address.Substring(0, sheetEnd);
                address = address.Substring(sheetEnd + 1);
            }
            var parts = address.Split(':');
            if (parts.Length > 2) throw new ArgumentException("Invalid address: " + address);
            var start = PartPattern.Match(parts[0]);
            // Because both halves of the pattern are optional, an empty part such as the end of
            // "D30:" would match, so it is rejected explicitly.
            if (!start.Success || parts[0] == "") throw new ArgumentException("Invalid address: " + address);
            StartColIsAbsolute = start.Groups[1].Value == "$";
            StartCol = ColumnOf(start.Groups[2]);
            StartColIndex = IndexOf(StartCol);
            StartRowIsAbsolute = start.Groups[3].Value == "$";
            StartRow = RowOf(start.Groups[4]);
            if (parts.Length == 2)
            {
                var end = PartPattern.Match(parts[1]);
                if (!end.Success || parts[1] == "") throw new ArgumentException("Invalid address: " + address);
                EndColIsAbsolute = end.Groups[1].Value == "$";
                EndCol = ColumnOf(end.Groups[2]);
                EndColIndex = IndexOf(EndCol);
                EndRowIsAbsolute = end.Groups[3].Value == "$";
                EndRow = RowOf(end.Groups[4]);
            }
        }

        private static string ColumnOf(Group group) => group.Success ? group.Value.ToUpperInvariant() : null;

        /// <summary>
        /// The digits go through int.Parse, so a run too long for an int throws OverflowException
        /// instead of an ArgumentException.
        /// </summary>
        private static int? RowOf(Group group) => group.Success ? int.Parse(group.Value) : (int?)null;

        private static int? IndexOf(string column)
        {
            if (column == null) return null;
            var index = 0;
            // Base 26 with no zero digit, working on the upper-cased letters: "D" is 4, "AB" is
            // 1*26+2 = 28.
            foreach (var c in column) index = index * 26 + (c - 'A' + 1);
            return index;
        }

        /// <summary>
        /// The first cell with its sheet and markers, such as "Sheet1!$D$30".
        /// </summary>
        public string StartAddress()
        {
            return (SheetName != null ? SheetName + "!" : "") + Part(StartColIsAbsolute, StartCol, StartRowIsAbsolute, StartRow);
        }

        private static string Part(bool colIsAbsolute, string col, bool rowIsAbsolute, int? row)
        {
            // A null column or row drops out with its marker, so a column range prints as "D:F"
            // and a row range as "42:88".
            return (col != null ? (colIsAbsolute ? "$" : "") + col : "") + (row != null ? (rowIsAbsolute ? "$" : "") + row : "");
        }

        public override string ToString()
        {
            // The ":" part is printed only when the end has a column or a row, which a single cell
            // never has.
            var hasEnd = EndCol != null || EndRow != null;
            return StartAddress() + (hasEnd ? ":" + Part(EndColIsAbsolute, EndCol, EndRowIsAbsolute, EndRow) : "");
        }

        /// <summary>
        /// The shared cells of both ranges without "$" markers, or null when they share none or lie
        /// on different sheets. A range of one cell comes back as a cell address.
        /// </summary>
        public RangeAddress Intersect(RangeAddress other)
        {
            // A range without a sheet is treated as lying on the other range's sheet, and the
            // result takes whichever sheet is set.
            if (SheetName != null && other.SheetName != null && SheetName != other.SheetName) return null;

            var colsBounded = StartColIndex != null || other.StartColIndex != null;
            var rowsBounded = StartRow != null || other.StartRow != null;
            // A missing start counts as 1; a missing end falls back to the start (one cell or
            // column) and then to the sheet limit. "D30:F50" with "E:E" gives columns 5 to 5 and
            // rows max(30,1)=30 to min(50,1048576)=50, so "E30:E50".
            var firstCol = Math.Max(StartColIndex ?? 1, other.StartColIndex ?? 1);
            var lastCol = Math.Min(EndColIndex ?? StartColIndex ?? MaxColumn, other.EndColIndex ?? other.StartColIndex ?? MaxColumn);
            var firstRow = Math.Max(StartRow ?? 1, other.StartRow ?? 1);
            var lastRow = Math.Min(EndRow ?? StartRow ?? MaxRow, other.EndRow ?? other.StartRow ?? MaxRow);
            if (firstCol > lastCol || firstRow > lastRow) return null;

            // Every marker flag keeps its default false, which is why the result carries no "$".
            var result = new RangeAddress { SheetName = SheetName ?? other.SheetName };
            if (colsBounded)
            {
                result.StartCol = SolverenCommon.GetExcelColumnName(firstCol);
                result.StartColIndex = firstCol;
            }
            if (rowsBounded)
            {
                result.StartRow = firstRow;
            }
            // The end is left null only when both axes are bounded and the overlap is one cell:
            // "D30:F50" with "E40" gives "E40", while two row ranges give "30:50" with the columns
            // still null.
            if (!colsBounded || !rowsBounded || firstCol != lastCol || firstRow != lastRow)
            {
                result.EndCol = colsBounded ? SolverenCommon.GetExcelColumnName(lastCol) : null;
                result.EndColIndex = colsBounded ? lastCol : (int?)null;
                result.EndRow = rowsBounded ? lastRow : (int?)null;
            }
            return result;
        }

        /// <summary>
        /// The full intersection is built just to test it against null.
        /// </summary>
        public bool Intersects(RangeAddress other)
        {
            return Intersect(other) != null;
        }

        /// <summary>
        /// The whole columns of the range, such as "D30:F50" to "D:F"; only column markers stay.
        /// </summary>
        public RangeAddress GetColumnRangeAddress()
        {
            // A single column is given an end equal to its start, so "D30" becomes "D:D"; the row
            // fields keep null, which drops them from the printed text.
            var hasEnd = EndCol != null;
            return new RangeAddress
            {
                SheetName = SheetName,
                StartColIsAbsolute = StartColIsAbsolute,
                StartCol = StartCol,
                StartColIndex = StartColIndex,
                EndColIsAbsolute = hasEnd ? EndColIsAbsolute : StartColIsAbsolute,
                EndCol = hasEnd ? EndCol : StartCol,
                EndColIndex = hasEnd ? EndColIndex : StartColIndex
            };
        }

        /// <summary>
        /// The whole rows of the range, such as "D30:F50" to "30:50"; only row markers stay.
        /// </summary>
        public RangeAddress GetRowRangeAddress()
        {
            // A single row is given an end equal to its start, so "D30" becomes "30:30"; the
            // column fields keep null.
            var hasEnd = EndRow != null;
            return new RangeAddress
            {
                SheetName = SheetName,
                StartRowIsAbsolute = StartRowIsAbsolute,
                StartRow = StartRow,
                EndRowIsAbsolute = hasEnd ? EndRowIsAbsolute : StartRowIsAbsolute,
                EndRow = hasEnd ? EndRow : StartRow
            };
        }

        /// <summary>
        /// Equal means the same printed text, so "$D$30" and "D30" differ, while "d30" and "D30"
        /// agree because columns are upper-cased when parsed.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RangeAddress other && other.SheetName == SheetName && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            // The hash comes from the same text as Equals, so equal addresses share a hash code.
            return ToString().GetHashCode();
        }
    }
}
