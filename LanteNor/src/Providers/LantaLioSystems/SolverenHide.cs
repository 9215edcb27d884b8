/*
 * Reads the values of the Hide area once, flags each row and each column whose cells are all blank
 * or zero, and passes those flags with the area's address to SolverenSpreadSheet.Hide. The
 * HideEmpty slot picks which flag arrays are passed; the other goes as null. When checking is on,
 * CheckArgumentList rejects an invalid area before Run reads it.
 */
using System;
using System.Globalization;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Sheet function that, after the loads, hides the rows ("ROWS", the default), the columns ("COLUMNS") or
    /// both ("ROWSANDCOLUMNS") of its area whose cells are all empty or zero, and shows the others.
    /// Slots: Ver, Hide (the area), HideEmpty (the direction).
    /// </summary>
    public class SolverenHide : AProviderFunction
    {
        public SolverenHide()
        {
            FunctionName = AProviderFunction.SolverenHide;
            ArgumentList = new[] { "", "", "" };
            ArgumentListCs = null;
            FunctionType = SheetFunctionType;
            IdxVer = 0;
            IdxHide = 1;
            IdxHideEmpty = 2;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxHide], false))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        private static bool IsEmptyOrZero(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? "";
            // Parsing uses the invariant culture, so " 0.00 " and "-0" count as zero, while "0,5"
            // or any non-numeric text counts as a value.
            return text == "" || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && number == 0;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            object[,] values = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxHide]);
            int rows = values.GetLength(0), columns = values.GetLength(1);
            // The loops count from 0 and add these bases, so they index correctly whether the
            // array starts at 0 or 1.
            int rowBase = values.GetLowerBound(0), columnBase = values.GetLowerBound(1);
            // For the rows {0, ""} and {5, 0}, row 1 is empty and row 2 is not; column 1 is not
            // (5) and column 2 is.
            bool[] emptyRow = Enumerable.Range(0, rows)
                .Select(r => Enumerable.Range(0, columns).All(c => IsEmptyOrZero(values[r + rowBase, c + columnBase]))).ToArray();
            bool[] emptyColumn = Enumerable.Range(0, columns)
                .Select(c => Enumerable.Range(0, rows).All(r => IsEmptyOrZero(values[r + rowBase, c + columnBase]))).ToArray();
            string direction = ArgumentList[IdxHideEmpty];
            // A blank direction means rows; one matching none of the three options leaves both
            // flags false, so both arrays go as null.
            bool hideRows = direction.TrimArg() == "" || direction.EqualsTrimArgCi(RowsArg) || direction.EqualsTrimArgCi(RowsAndColumnsArg);
            bool hideColumns = direction.EqualsTrimArgCi(ColumnsArg) || direction.EqualsTrimArgCi(RowsAndColumnsArg);
            SolverenSpreadSheet.Hide(hideRows ? emptyRow : null, hideColumns ? emptyColumn : null, ArgumentList[IdxHide]);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxHide] != "" && GetFunctionIntersects(cell, ArgumentList[IdxHide]);
        }
    }
}
