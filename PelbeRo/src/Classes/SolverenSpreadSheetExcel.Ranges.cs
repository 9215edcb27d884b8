using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LanteNor.Classes;
using LanteNor.DataService;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo.DataService;
using Excel = Microsoft.Office.Interop.Excel;

namespace PelbeRo.Classes
{
    /// <summary>
    /// The rest of the Excel sheet: finding functions, reading and writing ranges, and the Excel
    /// states the other two parts switch off while they write.
    /// </summary>
    public partial class SolverenSpreadSheetExcel
    {
        /// <summary>
        /// A bare address is on this sheet; "Sheet!A1:B2" (quotes around the sheet name allowed)
        /// is on that sheet of the active workbook.
        /// </summary>
        private Excel.Range GetRange(string rangeString)
        {
            if (rangeString.IndexOf("!") == -1)
            {
                return _xlWorkSheet.Range[rangeString];
            }
            string[] splitRange = rangeString.Split('!');
            return Globals.PelbeRo.Application.ActiveWorkbook.Worksheets[splitRange[0].Replace("'", "")].Range[splitRange[1]];
        }

        /// <summary>
        /// Values of a range as a 1-based array, also for a single cell.
        /// </summary>
        internal static object[,] ValuesOf(Excel.Range range, bool useValue2)
        {
            object value = useValue2 ? range.Value2 : range.get_Value(Type.Missing);
            if (value is object[,] values)
            {
                return values;
            }
            var single = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            single[1, 1] = value;
            return single;
        }

        private static IEnumerable<string> Texts(object[,] values)
        {
            for (int i = values.GetLowerBound(0); i <= values.GetUpperBound(0); i++)
            {
                for (int j = values.GetLowerBound(1); j <= values.GetUpperBound(1); j++)
                {
                    yield return values[i, j]?.ToString() ?? "";
                }
            }
        }

        public bool GetScreenUpdating() => _xlWorkSheet.Application.ScreenUpdating;

        public void SetScreenUpdating(bool screenUpdating) => _xlWorkSheet.Application.ScreenUpdating = screenUpdating;

        public bool GetEnableEvents() => _xlWorkSheet.Application.EnableEvents;

        public void SetEnableEvents(bool enableEvents) => _xlWorkSheet.Application.EnableEvents = enableEvents;

        public Excel.XlCalculation GetCalculation() => _xlWorkSheet.Application.Calculation;

        public void SetCalculation(Excel.XlCalculation calculation) => _xlWorkSheet.Application.Calculation = calculation;

        /// <summary>
        /// The rows of the vertical range crossed with the columns of the horizontal range.
        /// </summary>
        private Excel.Range GetTheOutputArea(SolverenRange verticalRange, SolverenRange horizontalRange)
        {
            return _xlWorkSheet.Cells[verticalRange.Row(), horizontalRange.Column()]
                .get_Resize(verticalRange.RowsCount(), horizontalRange.ColumnsCount());
        }

        public void SetRangeClearContents(Excel.Range range)
        {
            range.ClearContents();
        }

        /// <summary>
        /// Every cell of the range (null: the used cells of the sheet) whose formula holds a
        /// function, with its address and sheet set; with checkOfArguments its ranges are checked.
        /// </summary>
        public override List<AProviderFunction> FindFunctions(string range, bool checkOfArguments)
        {
            return FindFunctions(range, checkOfArguments, cell => cell.Formula?.ToString());
        }

        /// <summary>
        /// As FindFunctions, reading the functions from the cells' values instead of formulas.
        /// </summary>
        public override List<AProviderFunction> FindFunctionsWithoutFormula(string range, bool checkOfArguments)
        {
            return FindFunctions(range, checkOfArguments, cell => cell.Value2?.ToString());
        }

        private List<AProviderFunction> FindFunctions(string range, bool checkOfArguments, Func<Excel.Range, string> textOf)
        {
            var functions = new List<AProviderFunction>();
            var connectionService = new SolverenConnectionServiceExcel();
            foreach (Excel.Range cell in (range == null ? _xlWorkSheet.UsedRange : GetRange(range)).Cells)
            {
                string text = textOf(cell);
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                AProviderFunction function = SolverenCore.IsProviderFunction(text, this, connectionService);
                if (function != null)
                {
                    function.FunctionAddress = cell.get_Address(false, false);
                    function.WorkSheetName = _xlWorkSheet.Name;
                    function.CheckOfArguments = checkOfArguments;
                    function.CheckArgumentList();
                    functions.Add(function);
                }
            }
            return functions;
        }

        /// <summary>
        /// The functions of the sheet of that type, as selections; a match string keeps those whose
        /// name holds it.
        /// </summary>
        public override List<AProviderSelectionFunction> FindFunctions(string matchString, string solverenType)
        {
            return FindFunctions(null, false)
                .Where(f => f.FunctionType == solverenType && (string.IsNullOrEmpty(matchString) || f.FunctionName.ContainsCi(matchString)))
                .OfType<AProviderSelectionFunction>()
                .ToList();
        }

        public override void SetRangeFormat(List<Tuple<SolverenRangeStyle, List<string>>> rangeFormatList)
        {
            foreach (var format in rangeFormatList)
            {
                foreach (var rangeString in format.Item2)
                {
                    SolverenRangeExcel.ApplyStyle(GetRange(rangeString), format.Item1);
                }
            }
        }

        public override SolverenRange get_Range(SolverenRange verticalRange, SolverenRange horizontalRange)
        {
            return new SolverenRangeExcel(GetTheOutputArea(verticalRange, horizontalRange));
        }

        public override SolverenRange get_Range(string rangeString)
        {
            return new SolverenRangeExcel(GetRange(rangeString));
        }

        public override SolverenRange get_Range(int row, int col)
        {
            return new SolverenRangeExcel(_xlWorkSheet.Cells[row, col]);
        }

        public override string GetColumnName(int columnNumber)
        {
            return SolverenCommon.GetExcelColumnName(columnNumber);
        }

        public override string GetColumnRowName(int columnNumber, int rowNumber)
        {
            return GetColumnName(columnNumber) + rowNumber.ToString();
        }

        /// <summary>
        /// The query lines of a range: the value of each filled cell, row by row.
        /// </summary>
        public override string[] GetDataQuery(string rangeString)
        {
            return Texts(ValuesOf(GetRange(rangeString), true)).Where(s => s != "").ToArray();
        }

        /// <summary>
        /// The query lines as Excel shows them: the text of each filled cell, row by row, with the query functions
        /// in it expanded into SQL.
        /// </summary>
        public override string[] GetEvaluatedQuery(string rangeString)
        {
            Excel.Range range = GetRange(rangeString);
            object text = range.Text;
            object formula = range.Formula;
            string[] texts = (text is object[,] textArray ? Texts(textArray) : new[] { text?.ToString() ?? "" }).ToArray();
            string[] formulas = (formula is object[,] formulaArray ? Texts(formulaArray) : new[] { formula?.ToString() ?? "" }).ToArray();
            return ExpandQueryFunctions(texts, formulas, new SolverenConnectionServiceExcel()).Where(s => s != "").ToArray();
        }

        /// <summary>
        /// The date in the first cell as an SQL literal: {d 'yyyy-MM-dd'} with "ODBCFORMAT",
        /// else 'yyyy-MM-dd'. A cell that holds no date gives "".
        /// </summary>
        public override string GetDateString(string rangeString, string odbcFormat)
        {
            object value = ValuesOf(GetRange(rangeString), true)[1, 1];
            DateTime date;
            if (value is double serial)
            {
                date = DateTime.FromOADate(serial);
            }
            else if (value is DateTime dateTime)
            {
                date = dateTime;
            }
            else if (!DateTime.TryParse(value?.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return "";
            }
            string literal = "'" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            return (odbcFormat ?? "").EqualsTrimArgCi(AProviderFunction.OdbcFormatArg) ? "{d " + literal + "}" : literal;
        }

        /// <summary>
        /// The header cells of the horizontal range in the column of the cell.
        /// </summary>
        public override object[,] GetHorizontalMatchingRange(SolverenRange inspectCell, SolverenRange horizontalRange, bool useValue2)
        {
            return ValuesOf(_xlWorkSheet.Cells[horizontalRange.Row(), inspectCell.Column()].get_Resize(horizontalRange.RowsCount(), 1), useValue2);
        }

        /// <summary>
        /// The key cells of the vertical range in the row of the cell.
        /// </summary>
        public override object[,] GetVerticalMatchingRange(SolverenRange inspectCell, SolverenRange verticalRange, bool useValue2)
        {
            return ValuesOf(_xlWorkSheet.Cells[inspectCell.Row(), verticalRange.Column()].get_Resize(1, verticalRange.ColumnsCount()), useValue2);
        }

        public override string GetName()
        {
            return _xlWorkSheet.Name;
        }

        public override string GetWorkbookName()
        {
            return _xlWorkSheet.Parent.Name;
        }

        public override string GetRangeFormula(string rangeString, string delimiter)
        {
            object formula = GetRange(rangeString).Formula;
            return formula is object[,] formulas ? string.Join(delimiter, Texts(formulas)) : formula?.ToString() ?? "";
        }

        public override string GetRangeValue2(string rangeString, string delimiter, bool useValue2)
        {
            return string.Join(delimiter, Texts(ValuesOf(GetRange(rangeString), useValue2)));
        }

        public override object[,] GetRangeValue2(string rangeString, bool useValue2)
        {
            return ValuesOf(GetRange(rangeString), useValue2);
        }

        /// <summary>
        /// Hides the rows and columns of the range marked empty and shows the others; a null array
        /// leaves that direction as it is.
        /// </summary>
        public override void Hide(bool[] emptyRow, bool[] emptyCol, string rangeString)
        {
            Excel.Range range = GetRange(rangeString);
            for (int i = 0; emptyRow != null && i < emptyRow.Length; i++)
            {
                range.Rows[i + 1].EntireRow.Hidden = emptyRow[i];
            }
            for (int j = 0; emptyCol != null && j < emptyCol.Length; j++)
            {
                range.Columns[j + 1].EntireColumn.Hidden = emptyCol[j];
            }
        }

        /// <summary>
        /// Protected for the user's interface only, as the loads still write to the sheet.
        /// </summary>
        public override void Protect(string unlockedRangeString)
        {
            if (!string.IsNullOrWhiteSpace(unlockedRangeString))
            {
                GetRange(unlockedRangeString).Locked = false;
            }
            _xlWorkSheet.Protect(Type.Missing, Type.Missing, true, Type.Missing, true);
        }

        public override bool IsValidExcelRange(string s, bool acceptEmpty)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return acceptEmpty;
            }
            try
            {
                return GetRange(s.Trim()) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void PasteDataToNewSheet(object[,] data)
        {
            PasteDataToNewSheet(data, null, false);
        }

        public override void PasteDataToNewSheet(object[,] data, object[,] headerRow)
        {
            PasteDataToNewSheet(data, headerRow, false);
        }

        /// <summary>
        /// Writes the header row, then the data below it, on a new sheet that becomes the active
        /// one; with fixColumns the values are written as text, as they are.
        /// </summary>
        public override void PasteDataToNewSheet(object[,] data, object[,] headerRow, bool fixColumns)
        {
            Excel.Worksheet sheet = _xlWorkSheet.Parent.Worksheets.Add();
            sheet.Activate();
            int row = 1;
            if (headerRow != null && headerRow.Length > 0)
            {
                sheet.Cells[1, 1].get_Resize(headerRow.GetLength(0), headerRow.GetLength(1)).Value2 = headerRow;
                row += headerRow.GetLength(0);
            }
            if (data != null && data.Length > 0)
            {
                Excel.Range target = sheet.Cells[row, 1].get_Resize(data.GetLength(0), data.GetLength(1));
                if (fixColumns)
                {
                    target.Formula = data;
                }
                else
                {
                    target.Value2 = data;
                }
            }
        }

        public override void SetActiveSheet()
        {
            _xlWorkSheet.Activate();
        }

        public override void SetCellFormula(object value, string cellReference)
        {
            GetRange(cellReference).Formula = value;
        }

        /// <summary>
        /// Places the picture at the top-left corner of the cell, in place of one already there.
        /// </summary>
        public override void SetPicture(MemoryStream stream, string cellReference)
        {
            DeletePicture(cellReference);
            Excel.Range cell = GetRange(cellReference);
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, stream.ToArray());
                cell.Worksheet.Shapes.AddPicture(file, false, true, (float)cell.Left, (float)cell.Top, -1, -1);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public override void DeletePicture(string cellReference)
        {
            Excel.Range cell = GetRange(cellReference);
            foreach (Excel.Shape shape in cell.Worksheet.Shapes)
            {
                if (shape.TopLeftCell.get_Address() == cell.get_Address())
                {
                    shape.Delete();
                }
            }
        }

        public override void SetCellValue2(object value, string cellReference)
        {
            GetRange(cellReference).Value2 = value;
        }

        /// <summary>
        /// Writes the whole array from the cell on; arrayBase is the array's lower bound.
        /// </summary>
        public override void SetCellValue2(object[,] value, string cellReference, int arrayBase)
        {
            GetRange(cellReference).get_Resize(value.GetLength(0), value.GetLength(1)).Value2 = value;
        }

        /// <summary>
        /// Each filled cell of the range links to the address it holds.
        /// </summary>
        public override void SetHyperlink(string rangeString)
        {
            foreach (Excel.Range cell in GetRange(rangeString).Cells)
            {
                string address = cell.Value2?.ToString();
                if (!string.IsNullOrEmpty(address))
                {
                    cell.Hyperlinks.Add(cell, address);
                }
            }
        }

        public override void SetHyperlink(string rangeString, string reDirectUrl)
        {
            Excel.Range range = GetRange(rangeString);
            range.Hyperlinks.Add(range, reDirectUrl);
        }

        public override void SetRange(string rangeString, string value)
        {
            GetRange(rangeString).Value2 = value;
        }

        /// <summary>
        /// Clears values, formulas, formats and links; returns an error message, "" when none.
        /// </summary>
        public override string SetRangeClearAll(string rangeString)
        {
            GetRange(rangeString).Clear();
            return "";
        }

        public override string SetRangeClearContents(string rangeString)
        {
            SetRangeClearContents(GetRange(rangeString));
            return "";
        }

        /// <summary>
        /// Level 0 is the block's own range, as in the short form. A higher level sums the total
        /// rows of the level below (listSum: row and level) that lie in the block, and marks the
        /// blocks of rangeSum inside it as used.
        /// </summary>
        public override string SpreadsheetFormulaParser(string formula, int startRow, int endRow, int verticalOffset, int horizontalOffset,
            int column, int summationLevel, List<Tuple<int, int>> rangeSum, List<Tuple<int, int>> listSum, List<Tuple<int, int>> rangeSumUsed)
        {
            if (summationLevel == 0)
            {
                return SpreadsheetFormulaParser(formula, startRow, endRow, verticalOffset, horizontalOffset, column);
            }
            string columnName = GetColumnName(column + horizontalOffset);
            var totals = listSum
                .Where(total => total.Item2 == summationLevel - 1 && total.Item1 >= startRow && total.Item1 <= endRow)
                .Select(total => columnName + (total.Item1 + verticalOffset).ToString());
            rangeSumUsed.AddRange(rangeSum.Where(block => block.Item1 >= startRow && block.Item2 <= endRow && !rangeSumUsed.Contains(block)));
            formula = formula.Replace("@RANGE@", string.Join(SolverenCore.listSeparator_intern, totals));
            return formula.Replace("$", (endRow + 1 + verticalOffset).ToString());
        }

        /// <summary>
        /// Excel adds no rows or columns of its own before a range.
        /// </summary>
        public override int GetAdditionalHorizontalOffset() => 0;

        public override int GetAdditionalVerticalOffset() => 0;

        /// <summary>
        /// Cells of a range are counted from 1 (SolverenRangeExcel starts at 0).
        /// </summary>
        public override int GetRangeRowStartIndex() => 1;

        public override int GetRangeColumnStartIndex() => 1;

        /// <summary>
        /// Each cell of the design range, row by row, with its value and style.
        /// </summary>
        public override List<Tuple<string, SolverenRangeStyle>> GetDesignAndValue(SolverenRange designRange, bool useValue2)
        {
            var design = new List<Tuple<string, SolverenRangeStyle>>();
            for (int row = 1; row <= designRange.RowsCount(); row++)
            {
                for (int column = 1; column <= designRange.ColumnsCount(); column++)
                {
                    design.Add(Tuple.Create(designRange.GetCellValue(row, column, useValue2), designRange.GetSolverenRangeStyle(row, column)));
                }
            }
            return design;
        }

        /// <summary>
        /// The query area names an info set; its connection comes from the system database.
        /// </summary>
        public override string GetConnectionNameFromInfoSet(string rangeString)
        {
            string infoSetName = ValuesOf(GetRange(rangeString), true)[1, 1]?.ToString() ?? "";
            var infoSet = InfoSetService.SelectInfoSetByName(TraceInfo.GetEosUserVariable(), infoSetName);
            if (infoSet == null || infoSet.Tables.Count == 0 || infoSet.Tables[0].Rows.Count == 0)
            {
                throw new ArgumentException("InfoSet " + infoSetName + " not found!");
            }
            return infoSet.Tables[0].Rows[0]["ConnectionName"].ToString();
        }
    }
}
