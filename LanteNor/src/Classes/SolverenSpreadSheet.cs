/*
 * Defines the sheet operations a spreadsheet back end must provide, from reading and writing
 * ranges and formulas to protection, pictures and hyperlinks. It adds a few concrete members built
 * only on them. The short wrappers fill in defaults: an empty range string counts as valid, and
 * the value-reading overloads take the static AProviderFunction.UseValue2 setting.
 * ExpandQueryFunctions pairs a query's displayed lines with their formulas and splices the SQL of
 * each query function into the displayed text.
 */
using LanteNor.DataService;
using LanteNor.Providers.LantaLioSystems;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace LanteNor.Classes
{
    public abstract class SolverenSpreadSheet
    {
        public abstract void CopyRepoReportToSheet(object[,] outputArray, string rangeStringPrintArea,
            string hideTrailing, string orientation, int rowCount, int outCols, int[,] headerRows, SolverenRangeStyle[] headerStyles,
            SolverenRangeStyle[][] headerColumnStyles, int[,] footerRows, SolverenRangeStyle[] footerStyles, SolverenRangeStyle[][] footerColumnStyles, int[] dataRows,
            SolverenRangeStyle dataRowStyle, SolverenRangeStyle[] dataColumnStyles, SolverenRange range);
        public abstract void CopyValuesToSheet(SolverenRange verticalRange, SolverenRange horizontalRange, int vobLength,
            int hobLength,
            object[,] summationObject, int[,] valueMarker, string outputOperation, string hideEmpty, string showZero, int? round, bool zeroIsEmpty,
            SourceDataType[] sourceDataTypes, bool useValue2, string orientation);
        public abstract List<AProviderFunction> FindFunctions(string range, bool checkOfArguments);
        public abstract List<AProviderFunction> FindFunctionsWithoutFormula(string range, bool checkOfArguments);
        public abstract void SetRangeFormat(List<Tuple<SolverenRangeStyle, List<string>>> rangeFormatList);
        public abstract List<AProviderSelectionFunction> FindFunctions(string matchString, string solverenType);
        public abstract SolverenRange get_Range(SolverenRange verticalRange, SolverenRange horizontalRange);
        public abstract SolverenRange get_Range(string rangeString);
        public abstract SolverenRange get_Range(int row, int col);
        public abstract string GetColumnName(int columnNumber);
        public abstract string GetColumnRowName(int columnNumber, int rowNumber);
        public abstract string[] GetDataQuery(string rangeString);
        public abstract string GetDateString(string rangeString, string odbcFormat);
        public abstract string[] GetEvaluatedQuery(string rangeString);
        public abstract object[,] GetHorizontalMatchingRange(SolverenRange inspectCell, SolverenRange horizontalRange, bool useValue2);
        public abstract string GetName();
        public abstract string GetRangeFormula(string rangeString, string delimiter);
        public abstract string GetRangeValue2(string rangeString, string delimiter, bool useValue2);
        public abstract object[,] GetRangeValue2(string rangeString, bool useValue2);
        public abstract object[,] GetVerticalMatchingRange(SolverenRange inspectCell, SolverenRange verticalRange, bool useValue2);
        public abstract void Hide(bool[] emptyRow, bool[] emptyCol, string rangeString);
        public abstract bool IsValidExcelRange(string s, bool acceptEmpty);
        public abstract void PasteDataToNewSheet(object[,] data);
        public abstract void PasteDataToNewSheet(object[,] data, object[,] headerRow);
        public abstract void PasteDataToNewSheet(object[,] data, object[,] headerRow, bool fixColumns);
        public abstract void SetActiveSheet();
        public abstract void SetCellFormula(object value, string cellReference);
        public abstract void DeletePicture(string cellReference);
        public abstract void SetPicture(MemoryStream stream, string cellReference);
        public abstract void SetCellValue2(object value, string cellReference);
        public abstract void SetCellValue2(object[,] value, string cellReference, int arrayBase);
        public abstract void SetHyperlink(string rangeString);
        public abstract void SetHyperlink(string rangeString, string reDirectUrl);
        public abstract void SetRange(string rangeString, string value);
        public abstract string SetRangeClearAll(string rangeString);
        public abstract string SetRangeClearContents(string rangeString);
        public abstract string SetRangeClearHyperlinks(string rangeString);
        public abstract string SetRangeClearOnlyConstants(string rangeString);
        public abstract void SetRangeValue2(DataTable data, string rangeString, string hideTrailing, string orientation, 
            bool printHeaders, List<string> headers);
        public abstract void SetRangeValue2(object[,] data, string rangeString, string hideTrailing, string orientation,
            int rowCount);
        public abstract void SetRangeValue2(object[,] data, string rangeString, string hideTrailing, string orientation,
            int rowCount, bool clearBgColor);
        public abstract void SetTextToRange(string rangeToPopulateString, string stringToSet, string[] delimiter);
        public abstract void SheetUpdateOff();
        public abstract void SheetUpdateOn();
 
        public abstract string SpreadsheetFormulaParser(string formula, int startRow, int endRow,
            int verticalOffset, int horizontalOffset, int column);

        public abstract string SpreadsheetFormulaParser(string formula, int startRow, int endRow,
            int verticalOffset, int horizontalOffset, int column, int summationLevel,
            List<Tuple<int, int>> rangeSum,
            List<Tuple<int, int>> listSum, List<Tuple<int, int>> rangeSumUsed);
        public abstract int GetAdditionalHorizontalOffset();
        public abstract int GetAdditionalVerticalOffset();
        public abstract int GetRangeRowStartIndex();
        public abstract int GetRangeColumnStartIndex();
        public abstract List<Tuple<string, SolverenRangeStyle>> GetDesignAndValue(SolverenRange designRange, bool useValue2);
        public abstract string GetConnectionNameFromInfoSet(string rangeString);
        public abstract string GetWorkbookName();

        /// <summary>
        /// Protects the sheet against the user's edits (the code still writes to it); the cells of the range, when
        /// one is given, stay open to the user.
        /// </summary>
        public abstract void Protect(string unlockedRangeString);

        public SolverenRange Range(string rangeString) => get_Range(rangeString);

        /// <summary>
        /// An empty range string is accepted here.
        /// </summary>
        public bool IsValidExcelRange(string s) => IsValidExcelRange(s, true);

        /// <summary>
        /// UseValue2 is read at each call, so changing the static setting changes what later reads
        /// return.
        /// </summary>
        public object[,] GetRangeValue2(string rangeString) => GetRangeValue2(rangeString, AProviderFunction.UseValue2);

        public string GetRangeValue2(string rangeString, string delimiter) => GetRangeValue2(rangeString, delimiter, AProviderFunction.UseValue2);

        /// <summary>
        /// The address is turned into text with its ToString and goes through the string overload.
        /// </summary>
        public void SetCellValue2(object value, CellAddress cellAddress) => SetCellValue2(value, cellAddress.ToString());

        /// <summary>
        /// The query's lines with each query function in them (SolverenInRange, SolverenInQuery,
        /// SolverenInPermission, SolverenFormatValue) replaced by its SQL: texts are the lines as the sheet shows
        /// them, where a function shows as its name, and formulas the lines' formulas, which hold the functions
        /// with their arguments.
        /// </summary>
        public List<string> ExpandQueryFunctions(string[] texts, string[] formulas, SolverenConnectionService connectionService)
        {
            // Every query function call in a formula begins with this text: CHOOSE(1, the list
            // separator from SolverenCore and an opening quote. With a comma separator it reads
            // CHOOSE(1,".
            string call = "CHOOSE(1" + SolverenCore.listSeparator + "\"";
            var query = new List<string>();
            // texts and formulas are paired by index, and query gets one entry per text line, in
            // the same order.
            for (int i = 0; i < texts.Length; i++)
            {
                // rest is the not yet copied tail of the shown line; each matched function moves
                // the text before its name into the result and drops the name.
                string rest = texts[i];
                query.Add("");
                // The search is case-insensitive and resumes one character after the last hit, so
                // every occurrence in the formula is tried in turn.
                for (int start = formulas[i].IndexOf(call, StringComparison.OrdinalIgnoreCase); start >= 0;
                     start = formulas[i].IndexOf(call, start + 1, StringComparison.OrdinalIgnoreCase))
                {
                    // The candidate call runs from the CHOOSE text to the first ')' after it,
                    // inclusive; with no ')' there is no candidate and the hit is skipped.
                    int end = formulas[i].IndexOf(")", start, StringComparison.Ordinal);
                    AProviderFunction function = end < 0 ? null
                        : SolverenCore.IsProviderFunction(formulas[i].Substring(start, end + 1 - start), this, connectionService);
                    // Only a function of the query type counts. Its name is looked up in rest, so
                    // the calls found in the formula are matched left to right with the names
                    // still ahead in the shown text.
                    int at = function?.FunctionType == AProviderFunction.QueryFunctionType
                        ? rest.IndexOf(function.FunctionName, StringComparison.Ordinal) : -1;
                    // A hit that is not a query function, or whose name is not found in the rest
                    // of the line, leaves rest untouched.
                    if (at < 0)
                    {
                        continue;
                    }
                    // Example: for the shown line SELECT * WHERE F AND x, with F as the function's
                    // name, at is 15. SELECT * WHERE goes into the result, rest becomes ' AND x',
                    // the SQL is appended next, and the loop's end adds ' AND x'.
                    query[i] += rest.Substring(0, at);
                    rest = rest.Substring(at + function.FunctionName.Length);
                    // GetSql receives the whole list built so far, in which the current line holds
                    // only the text up to this function.
                    string sql = function.GetSql(query);
                    query[i] += sql;
                }
                // Whatever follows the last replaced name, or the whole line when nothing matched,
                // closes the line.
                query[i] += rest;
            }
            return query;
        }
    }
}
