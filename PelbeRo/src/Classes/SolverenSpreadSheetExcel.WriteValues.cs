/*
 * Clears hyperlinks or constant values from worksheet ranges, writes a DataTable or a 2-D array
 * into a range and hides the rows or columns the data leaves empty, writes delimited text down a
 * column, and fills range tokens into formula text. Plain addresses resolve against _xlWorkSheet,
 * so setWorksheet must be called before any of these methods. The clearing methods and the
 * DataTable writer also accept "Sheet!Address", resolved in the active workbook of
 * Globals.PelbeRo.Application. The DataTable writer turns off screen updating, events and
 * automatic calculation while it writes, and puts back the earlier values in a finally block.
 * Orientation and hide options are compared with their surrounding double quotes, e.g.
 * "\"VERTICAL\"".
 */
using System;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using LanteNor.Classes;
using NLog;
using Microsoft.Office.Core;
using NLog.Fluent;
using System.Data;
using System.Linq;
using PelbeRo.Classes;
using System.Data.SqlClient;

namespace PelbeRo.Classes
{
    public partial class SolverenSpreadSheetExcel : SolverenSpreadSheet
    {
        /// <summary>
        /// Clear out hyperlink from the specified range
        /// </summary>
        /// <param name="rangeString">Range that hyperlink should be removed from</param>
        public override string SetRangeClearHyperlinks(string rangeString)
        {
            // Stays empty unless the merged-cell path runs; the caller gets it back as the result
            // text.
            var message = "";
            Excel.Range range;
            // A plain address such as "B2:D9" is taken on the worksheet set by setWorksheet. A
            // qualified one such as "'Data'!B2:D9" is split at "!", the quotes are stripped, and
            // the sheet is looked up by name.
            if (rangeString.IndexOf("!") == -1)
            {
                range = _xlWorkSheet.Range[rangeString];
            }
            else
            {
                string[] splitRange = rangeString.Split('!');
                string worksheetName = splitRange[0].Replace("'", "");
                string rangeAddress = splitRange[1];

                // Globals.PelbeRo is the add-in object, so this is the workbook active in the host
                // Excel, not necessarily the one holding _xlWorkSheet.
                Excel.Workbook currentWorkBook = Globals.PelbeRo.Application.ActiveWorkbook;
                range = currentWorkBook.Worksheets[worksheetName].Range[rangeAddress];
            }

            try
            {
                // A range that cuts through merged areas can make this call throw; the catch block
                // then works cell by cell.
                range.ClearHyperlinks();
            }
            catch (Exception)
            {
                object mergeCells = range.MergeCells;
                // MergeCells is DBNull when the range is partly merged and true when it is wholly
                // merged; both go cell by cell, and only false takes the plain retry.
                if (mergeCells == System.DBNull.Value || (bool)mergeCells)
                {
                    // The address comes in A1 style, e.g. "$B$2:$D$9". The hyperlinks are still
                    // cleared below; the message only reports the merged range.
                    message = "MergeCell Error! Please check the range " +
                              range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1);

                    // A merged cell clears its whole merge area, since clearing part of a merge
                    // area is what failed.
                    foreach (Excel.Range cell in range.Cells)
                    {
                        if (cell.MergeCells == true)
                        {
                            cell.MergeArea.ClearHyperlinks();
                        }
                        else
                        {
                            cell.ClearHyperlinks();
                        }
                    }
                }
                else
                {
                    // Without merged cells the same call is made again, and a second failure goes
                    // up to the caller.
                    range.ClearHyperlinks();
                }
            }


            return message;
        }

        /// <summary>
        /// Clear out only constants (not formulas) from the specified range
        /// </summary>
        /// <param name="rangeString">Range that contents (not formulas) should be cleared from</param>
        public override string SetRangeClearOnlyConstants(string rangeString)
        {
            var message = "";
            Excel.Range range;
            if (rangeString.IndexOf("!") == -1)
            {
                range = _xlWorkSheet.Range[rangeString];
            }
            else
            {
                string[] splitRange = rangeString.Split('!');
                string worksheetName = splitRange[0].Replace("'", "");
                string rangeAddress = splitRange[1];

                Excel.Workbook currentWorkBook = Globals.PelbeRo.Application.ActiveWorkbook;
                range = currentWorkBook.Worksheets[worksheetName].Range[rangeAddress];
            }

            try
            {
                // A single cell is cleared only when it holds no formula, so a formula cell keeps
                // both its formula and its shown value.
                if (range.Count == 1)
                {
                    if (!range.HasFormula)
                    {
                        range.ClearContents();
                    }
                }
                else
                {
                    //Special cells to avoid clear formula cells, could be included in above if
                    try
                    {
                        // SpecialCells picks only the constant cells and skips formulas. It throws
                        // when the range holds no constants, which is taken as nothing to clear,
                        // and the empty message is returned.
                        range.SpecialCells(XlCellType.xlCellTypeConstants).ClearContents();
                    }
                    catch (Exception)
                    {
                        return message;
                    }
                }
            }
            catch (Exception)
            {
                // Reached when the clearing above fails, typically over merged cells; the
                // DBNull-or-true test has the same meaning as in SetRangeClearHyperlinks.
                object mergeCells = range.MergeCells;
                if (mergeCells == System.DBNull.Value || (bool)mergeCells)
                {
                    message = "MergeCell Error! Please check the range " +
                              range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1);

                    foreach (Excel.Range cell in range.Cells)
                    {
                        if (cell.MergeCells == true)
                        {
                            // HasFormula of a merge area is DBNull when its cells mix formulas and
                            // constants. Such an area is left alone, like one with a formula; only
                            // a plain false leads to clearing.
                            object mergeAreaHasFormula = cell.MergeArea.HasFormula;
                            if (mergeAreaHasFormula != System.DBNull.Value &&
                                (bool)mergeAreaHasFormula == false)
                            {
                                cell.MergeArea.ClearContents();
                            }
                        }
                        else
                        {
                            object cellHasFormula = cell.HasFormula;
                            if (cellHasFormula != System.DBNull.Value && (bool)cellHasFormula == false)
                            {
                                cell.ClearContents();
                            }
                        }
                    }
                }
                else if (range.Count == 1)
                {
                    if (!range.HasFormula)
                    {
                        range.ClearContents();
                    }
                }
                else
                {
                    // This repeats the multi-cell path of the try block. A failure here returns
                    // the message, which is still empty because the merged-cell branch did not
                    // run.
                    try
                    {
                        range.SpecialCells(XlCellType.xlCellTypeConstants).ClearContents();
                    }
                    catch (Exception)
                    {
                        return message;
                    }
                }
            }


            return message;
        }

        /// <summary>
        /// Set the values of the range in the spreadsheet
        /// </summary>
        /// <param name="dataBaseTable">Table of data being inserted</param>
        /// <param name="rangeString">position to place data</param>
        /// <param name="hideTrailing">'TRUE' | 'COLUMNS' | 'ROWS' | 'ROWANDCOLUMNS' </param>
        /// <param name="orientation">'VERTICAL' | 'HORIZONTAL' </param>
        public override void SetRangeValue2(System.Data.DataTable dataBaseTable, string rangeString, string hideTrailing,
            string orientation, bool printHeaders, List<string> headers)
        {
            Range range;
            if (rangeString.IndexOf("!") == -1)
            {
                range = _xlWorkSheet.Range[rangeString];
            }
            else
            {
                string[] splitRange = rangeString.Split('!');
                string worksheetName = splitRange[0].Replace("'", "");
                string rangeAddress = splitRange[1];

                Excel.Workbook currentWorkBook = Globals.PelbeRo.Application.ActiveWorkbook;
                range = currentWorkBook.Worksheets[worksheetName].Range[rangeAddress];
            }

            //Get current status for these three Excel object states.
            var oldScreenUpdates = GetScreenUpdating();
            var oldEnableEvents = GetEnableEvents();
            var oldXlCalculation = GetCalculation();

            // Whatever happens below, including the ArgumentException thrown by the size checks,
            // the finally block restores the three settings read above.
            try
            {
                //Set all Excel stuff to the false or manual, for formulas.
                SetScreenUpdating(false);
                SetEnableEvents(false);
                // Manual calculation stops Excel from recalculating dependent formulas while the
                // old values are cleared and the new ones written.
                SetCalculation(Excel.XlCalculation.xlCalculationManual);

                //Clear out current records.
                if(headers == null)
                    SetRangeClearContents(range);
                else
                {
                    // Writes below or right of the header: vertical clears from row 2, horizontal
                    // from column B, to the last column and row of the range, so a 5-row by
                    // 3-column range clears B1:C5.
                    var clearRange = (orientation == "\"VERTICAL\"" ? "A2:" : "B1:") +
                                     GetColumnName(range.Columns.Count) + (orientation == "\"VERTICAL\""
                        ? range.Rows.Count.ToString()
                        : range.Rows.Count.ToString());

                   // get_Range on a range is relative to its top-left cell, so "A2:C5" on a range
                   // starting at D10 clears D11:F14.
                   var oldData =  range.get_Range(clearRange);
                   SetRangeClearContents(oldData);
                }

                // Data is written when the table has rows, or when it is empty but headers are to
                // be printed. A null table skips straight to the hiding step.
                if ((dataBaseTable != null && dataBaseTable.Rows.Count != 0) ||
                    (printHeaders && dataBaseTable != null))
                {
                    //Validate the size of data table vs. range being inserted.
                    if (orientation == "\"VERTICAL\"")
                    {
                        var currentRowCount = range.Rows.Count;
                        var printRows = dataBaseTable.Rows.Count;
                        // A printed or mapped header takes one extra row, so 10 data rows with a
                        // header need a range of at least 11 rows.
                        var printExtraRow = (!printHeaders && headers == null) ? 0 : 1;
                        if ((currentRowCount) < printRows + printExtraRow)
                        {
                           throw new ArgumentException("The data is too large for the print area, to many rows.");
                        }

                        // With a header map the column count is not checked, because the map
                        // decides which table columns go where.
                        if (range.Columns.Count < dataBaseTable.Columns.Count && headers == null)
                        {
                            throw new ArgumentException(
                                "The data is too large for the print area, to many columns.");
                        }
                    }

                    if (orientation == "\"HORIZONTAL\"")
                    {
                        var currentColumnCount = range.Columns.Count;
                        // Horizontal layout turns table rows into columns and table columns into
                        // rows, so the checks swap: 10 rows with a header need at least 11 range
                        // columns.
                        var printColumns = dataBaseTable.Rows.Count;
                        var printExtraColumn = (!printHeaders && headers == null) ? 0 : 1;
                        if ((currentColumnCount) < printColumns + printExtraColumn)
                        {
                            throw new ArgumentException("The data is too large for the print area, to many rows.");
                        }

                        if (range.Rows.Count < dataBaseTable.Columns.Count && headers == null)
                        {
                            throw new ArgumentException(
                                "The data is too large for the print area, to many columns.");
                        }
                    }

                    object[,] data;
                    string rangeToPrint;
                    if (headers == null)
                    {
                        // The array is laid out for the orientation, with a header row or column
                        // when printHeaders is set.
                        data = SolverenCore.ConvertDataTableToObjectArray(dataBaseTable, orientation, printHeaders);

                        // The target starts at the range's A1 and matches the array. With 3
                        // columns, 10 rows and headers, vertical spans 3 columns by 11 rows and
                        // horizontal spans 11 columns by 3 rows.
                        rangeToPrint = "A1:" + GetColumnName(orientation == "\"VERTICAL\""
                            ? dataBaseTable.Columns.Count
                            : dataBaseTable.Rows.Count + (printHeaders ? 1 : 0)) +
                                       (orientation == "\"VERTICAL\""
                                           ? (dataBaseTable.Rows.Count + (printHeaders ? 1 : 0)).ToString()
                                           : dataBaseTable.Columns.Count.ToString());
                    }
                    else
                    {
                        // The mapped header cells in the first row (column) stay as they are and
                        // the data starts one cell in. A vertical write spans every range column,
                        // e.g. 4 table rows in a 6-column range fill rows 2 to 5 across 6 columns.
                        data = SolverenCore.ConvertDataTableToObjectArrayWithMap(dataBaseTable, orientation, headers);

                        rangeToPrint = (orientation == "\"VERTICAL\"" ? "A2:" : "B1:") +
                                       GetColumnName(orientation == "\"VERTICAL\""
                                           ? range.Columns.Count
                                           : dataBaseTable.Rows.Count + 1) + (orientation == "\"VERTICAL\""
                            ? (dataBaseTable.Rows.Count + 1).ToString()
                            : range.Rows.Count.ToString());
                    }

                    // One Value2 assignment writes the whole array in a single COM call rather
                    // than cell by cell.
                    range.Range[rangeToPrint].Value2 = data;
                }

                //Shows or hides rows/columns, these are printed to give dimensions of total area of report. Should not show when in 'normal' run mode.
                // No table hides as an empty one; a printed or mapped header takes the first row
                // (column when horizontal), as the write puts the data one cell in then.
                var printedCount = (dataBaseTable?.Rows.Count ?? 0) + (printHeaders || headers != null ? 1 : 0);
                // Vertical mode hides rows only for TRUE, ROWS or ROWSANDCOLUMNS and then returns,
                // so it never reaches the column step. COLUMNS does nothing in vertical mode.
                if (orientation == "\"VERTICAL\"")
                {
                    if (hideTrailing == "\"TRUE\"" || hideTrailing == "\"ROWS\"" || hideTrailing == "\"ROWSANDCOLUMNS\"")
                    {
                        // Unhiding first lets rows hidden by an earlier call with more data show
                        // again before the new trailing rows are hidden.
                        range.EntireRow.Hidden = false;
                        if (printedCount != range.Rows.Count)
                        {
                            // The row span is relative to the range. A 20-row range printing 10
                            // rows plus a header has printedCount 11, so range rows 12:20 are
                            // hidden; an exact fit hides nothing.
                            Excel.Range trailing =
                                range.Rows[
                                    (1 + printedCount) + ":" +
                                    range.Rows.Count,
                                    Type.Missing];
                            trailing.EntireRow.Hidden = true;
                        }

                        return;
                    }
                }

                if (orientation == "\"HORIZONTAL\"")
                {
                    if (hideTrailing == "\"TRUE\"" || hideTrailing == "\"COLUMNS\"" ||
                        hideTrailing == "\"ROWSANDCOLUMNS\"")
                    {
                        range.EntireColumn.Hidden = false;
                        if (printedCount != range.Columns.Count)
                        {
                            // Columns go by letter. A 15-column range with 10 printed columns plus
                            // a header hides range columns 12 through 15.
                            Excel.Range trailing =
                                range.Columns[
                                    GetColumnName(1 + printedCount) + ":" +
                                    GetColumnName(range.Columns.Count), Type.Missing];
                            trailing.EntireColumn.Hidden = true;
                        }
                    }
                }
            }
            finally
            {
                //Reset Excel object statuses to original.
                SetScreenUpdating(oldScreenUpdates);
                SetEnableEvents(oldEnableEvents);
                SetCalculation(oldXlCalculation);
            }
        }


        /// <summary>
        /// Set the values of the range in the spreadsheet
        /// </summary>
        /// <param name="data">data in Array format</param>
        /// <param name="rangeString">position to place data</param>
        /// <param name="hideTrailing">'TRUE' | 'COLUMNS' | 'ROWS' | 'ROWANDCOLUMNS' </param>
        /// <param name="orientation">'VERTICAL' | 'HORIZONTAL' </param>
        /// <param name="rowCount">Number of Rows in Table</param>
        public override void SetRangeValue2(object[,] data, string rangeString, string hideTrailing, string orientation,
            int rowCount)
        {
            // Here the address always resolves on _xlWorkSheet, with no "Sheet!" form. A null
            // array or one with no rows writes nothing and hides nothing. rowCount is the number
            // of rows (vertical) or columns (horizontal) that count as filled.
            Range range = _xlWorkSheet.Range[rangeString];

            if ((data != null) && (data.GetLength(0) > 0))
            {
                range.Value2 = data;

                //Shows or hides rows/columns, these are printed to give dimensions of total area of report. Should not show when in 'normal' run mode.
                if (hideTrailing == "\"TRUE\"" || hideTrailing == "\"COLUMNS\"" || hideTrailing == "\"ROWS\"" ||
                    hideTrailing == "\"ROWSANDCOLUMNS\"")
                {
                    // Any of the four hide values acts in whichever orientation is given. The
                    // DataTable overload is different: there ROWS acts only vertically and COLUMNS
                    // only horizontally.
                    if (orientation == "\"VERTICAL\"")
                    {
                        range.EntireRow.Hidden = false;
                        if (rowCount != range.Rows.Count)
                        {
                            // With rowCount 8 in a 12-row range, range rows 9:12 are hidden. When
                            // rowCount equals the row count, nothing is hidden.
                            Excel.Range trailing = range.Rows[(1 + rowCount) + ":" + range.Rows.Count, Type.Missing];
                            trailing.EntireRow.Hidden = true;
                        }
                    }
                    else if (orientation == "\"HORIZONTAL\"")
                    {
                        range.EntireColumn.Hidden = false;
                        if (rowCount != range.Columns.Count)
                        {
                            Excel.Range trailing =
                                range.Columns[GetColumnName(1 + rowCount) + ":" +
                                              GetColumnName(range.Columns.Count), Type.Missing];
                            trailing.EntireColumn.Hidden = true;
                        }
                    }
                }
            }
        }

        public override void SetRangeValue2(object[,] data, string rangeString, string hideTrailing, string orientation,
            int rowCount, bool clearBgColor)
        {
            Range range = _xlWorkSheet.Range[rangeString];

            // The fill is reset before the data check, so it happens even when nothing is written.
            // The writing and hiding below work as in the overload above.
            if (clearBgColor)
            {
                range.Interior.ColorIndex = 0;
            }

            if ((data != null) && (data.GetLength(0) > 0))
            {
                range.Value2 = data;

                //Shows or hides rows/columns, these are printed to give dimensions of total area of report. Should not show when in 'normal' run mode.
                if (hideTrailing == "\"TRUE\"" || hideTrailing == "\"COLUMNS\"" || hideTrailing == "\"ROWS\"" ||
                    hideTrailing == "\"ROWSANDCOLUMNS\"")
                {
                    if (orientation == "\"VERTICAL\"")
                    {
                        range.EntireRow.Hidden = false;
                        if (rowCount != range.Rows.Count)
                        {
                            Excel.Range trailing = range.Rows[(1 + rowCount) + ":" + range.Rows.Count, Type.Missing];
                            trailing.EntireRow.Hidden = true;
                        }
                    }
                    else if (orientation == "\"HORIZONTAL\"")
                    {
                        range.EntireColumn.Hidden = false;
                        if (rowCount != range.Columns.Count)
                        {
                            Excel.Range trailing =
                                range.Columns[GetColumnName(1 + rowCount) + ":" +
                                              GetColumnName(range.Columns.Count), Type.Missing];
                            trailing.EntireColumn.Hidden = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rudemtary function for SolverenF_SetText
        /// </summary>
        public override void SetTextToRange(string RangeToPopulateString, string stringToSet, string[] delimiter)
        {
            // Only the range's first column is used; j never changes. Pieces are split at any of
            // the delimiters, empty pieces are dropped, and the range is cleared before writing.
            Range RangeToPopulate = _xlWorkSheet.Range[RangeToPopulateString];
            int maxRows = RangeToPopulate.Rows.Count;
            int maxCols = RangeToPopulate.Columns.Count;

            string[] stringSplit = stringToSet.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            int i = 1;
            int j = 1;
            // Clearing first means an empty or all-delimiter string leaves the range blank.
            SetRangeClearContents(RangeToPopulate);
            foreach (string s in stringSplit)
            {
                if (i <= maxRows)
                {
                    // The text is written as a string formula so Excel keeps it as text rather
                    // than converting it to a number or date. A double quote inside s is doubled,
                    // as a string literal writes it.
                    RangeToPopulate.Cells[i, j].Formula = "=\"" + s.Replace("\"", "\"\"") + "\"";
                    i++;
                    continue;
                }

                // When there are more pieces than rows, the last row's piece is overwritten with
                // an error text and the rest are dropped. For example, 5 pieces into 3 rows leave
                // rows 1 and 2 with pieces and row 3 with the error.
                RangeToPopulate.Cells[i - 1, j].Formula = "=\"Error, to few rows...\"";
                break;
            }
        }


        /// <summary>
        /// Set the Worksheet that is to be used in this class.
        /// </summary>
        /// <param name="xlWorkSheet">Excel worksheet</param>
        public void setWorksheet(Worksheet xlWorkSheet)
        {
            // Every method here that takes a plain address resolves it on this sheet, so it must
            // be set before they are called.
            _xlWorkSheet = xlWorkSheet;
        }

        public override void SheetUpdateOff()
        {
            // ScreenUpdating belongs to the Excel application, so this affects every sheet shown
            // there, not only this worksheet.
            _xlWorkSheet.Application.ScreenUpdating = false;
        }

        public override void SheetUpdateOn()
        {
            _xlWorkSheet.Application.ScreenUpdating = true;
        }

        public override string SpreadsheetFormulaParser(string formula, int startRow, int endRow, int verticalOffset,
            int horizontalOffset, int Column)
        {
            string range = "";
            // The range is a single column with offsets added. Column 2, rows 3 to 7, vertical
            // offset 1 and horizontal offset 1 give column 3, rows 4 to 8, e.g. "C4:C8".
            range = GetColumnName((Column + horizontalOffset)) + (startRow + verticalOffset).ToString() + ":" +
                    GetColumnName((Column + horizontalOffset)) + (endRow + verticalOffset).ToString();
            // The token is found and replaced in any case.
            if (formula.ToUpper().Contains("@RANGE@"))
            {
                // The regex replace matches the token in any case, e.g. "@range@".
                formula = System.Text.RegularExpressions.Regex.Replace(formula, "@RANGE@", range, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            if (formula.ToUpper().Contains("$"))
            {
                // Every "$" in the formula becomes the row after the range end; with endRow 7 and
                // vertical offset 1 that is 9. The range inserted above holds no "$", so it is not
                // affected.
                formula = formula.Replace("$", (endRow + 1 + verticalOffset).ToString());
            }

            return formula;
        }
    }
}
