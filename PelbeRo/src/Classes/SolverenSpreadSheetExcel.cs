/*
 * Writes report values and formats into an Excel worksheet through Office interop, as the
 * Excel-specific override of the base spreadsheet class. Both methods save the application's
 * screen-updating, event and calculation settings, switch them off or to manual while they work,
 * and restore them in a finally block. CopyRepoReportToSheet writes a whole value array and then
 * turns lists of header, footer and data row numbers into combined address strings, which it
 * passes to SolverenRange.SetRowFormats. CopyValuesToSheet clears and rewrites single cells of an
 * output area from a marker grid. It then hides or shows whole rows and columns according to the
 * markers left in that grid.
 */
using System;
using System.Collections.Generic;
using LanteNor.Providers.LantaLioSystems;
using LanteNor.Classes;
using Excel = Microsoft.Office.Interop.Excel;

namespace PelbeRo.Classes
{
    public partial class SolverenSpreadSheetExcel : SolverenSpreadSheet
    {
        private Excel.Worksheet _xlWorkSheet = null;

        /// <summary>
        /// Writes outputArray to the sheet, then formats header, footer and data rows by building
        /// range addresses from row numbers, in which 0 means no row.
        /// </summary>
        public override void CopyRepoReportToSheet(object[,] outputArray, string rangeStringPrintArea, string hideTrailing, string orientation, int rowCount, int outCols, int[,] headerRows, SolverenRangeStyle[] headerStyles, SolverenRangeStyle[][] headerColumnStyles, int[,] footerRows, SolverenRangeStyle[] footerStyles, SolverenRangeStyle[][] footerColumnStyles, int[] dataRows, SolverenRangeStyle dataRowStyle, SolverenRangeStyle[] dataColumnStyles, SolverenRange range)
        {
            // headerStyles, footerRows, footerColumnStyles and dataRows are checked first, so a
            // null among them fails before any Excel setting is changed.
            if (headerStyles == null)
            {
                throw new ArgumentNullException("headerStyles");
            }
            if (footerRows == null)
            {
                throw new ArgumentNullException("footerRows");
            }
            if (footerColumnStyles == null)
            {
                throw new ArgumentNullException("footerColumnStyles");
            }
            if (dataRows == null)
            {
                throw new ArgumentNullException("dataRows");
            }

            // These original settings are captured before the try, so the finally block can
            // restore them even when a write or format call throws.
            bool origScreenUpdating = GetScreenUpdating();
            bool origEnableEvents = GetEnableEvents();
            Excel.XlCalculation origCalculation = GetCalculation();
            try
            {
                // Screen redraw, event handlers and recalculation are suspended while many cells
                // are written and formatted.
                SetScreenUpdating(false);
                SetEnableEvents(false);
                SetCalculation(Excel.XlCalculation.xlCalculationManual);
                SetRangeValue2(outputArray, rangeStringPrintArea, hideTrailing, orientation, rowCount, true);

                // lastColumn is the right edge of every full-row address, so each formatted row
                // spans columns 1 to outCols.
                string lastColumn = GetColumnName(outCols);
                // Each first-dimension index j is one header or footer level, and its second
                // dimension lists sheet row numbers. footerRows is read with the same j and i, so
                // it must be at least as large as headerRows. Styles are taken at j + 1, so each
                // style array needs at least GetLength(0) + 1 elements.
                for (int j = 0; j < headerRows.GetLength(0); j++)
                {
                    string theHeaderRange = "";
                    string[] theHeaderColumns = new string[outCols];
                    string theFooterRange = "";
                    string[] theFooterColumns = new string[outCols];
                    for (int i = 0; i < headerRows.GetLength(1); i++)
                    {
                        if (headerRows[j, i] != 0)
                        {
                            if (theHeaderRange == "")
                            {
                                // If GetColumnName maps 3 to C, header rows 2 and 5 with outCols 3
                                // give "A2:C2", then the list separator, then "A5:C5".
                                theHeaderRange = "A" + headerRows[j, i].ToString() + ":" + lastColumn + headerRows[j, i].ToString();
                            }
                            else
                            {
                                theHeaderRange = theHeaderRange + SolverenCore.listSeparator_intern + "A" + headerRows[j, i].ToString() + ":" + lastColumn + headerRows[j, i].ToString();
                            }
                            // Beside the full-row string, each column c gathers its own cells from
                            // all rows of this level; for rows 2 and 5, column 1 becomes "A2", the
                            // separator and "A5".
                            for (int c = 0; c < outCols; c++)
                            {
                                if (string.IsNullOrEmpty(theHeaderColumns[c]))
                                {
                                    theHeaderColumns[c] = GetColumnName(c + 1) + headerRows[j, i].ToString();
                                }
                                else
                                {
                                    theHeaderColumns[c] = theHeaderColumns[c] + SolverenCore.listSeparator_intern + GetColumnName(c + 1) + headerRows[j, i].ToString();
                                }
                            }
                        }
                        if (footerRows[j, i] != 0)
                        {
                            if (theFooterRange == "")
                            {
                                theFooterRange = "A" + footerRows[j, i].ToString() + ":" + lastColumn + footerRows[j, i].ToString();
                            }
                            else
                            {
                                theFooterRange = theFooterRange + SolverenCore.listSeparator_intern + "A" + footerRows[j, i].ToString() + ":" + lastColumn + footerRows[j, i].ToString();
                            }
                            for (int c = 0; c < outCols; c++)
                            {
                                if (string.IsNullOrEmpty(theFooterColumns[c]))
                                {
                                    theFooterColumns[c] = GetColumnName(c + 1) + footerRows[j, i].ToString();
                                }
                                else
                                {
                                    theFooterColumns[c] = theFooterColumns[c] + SolverenCore.listSeparator_intern + GetColumnName(c + 1) + footerRows[j, i].ToString();
                                }
                            }
                        }
                    }

                    // SetRowFormats is called only when the level had at least one non-zero row.
                    // Levels whose rows are all 0 are left unformatted.
                    if (theHeaderRange != "")
                    {
                        range.SetRowFormats(new Tuple<string, string[]>(theHeaderRange, theHeaderColumns), headerStyles[j + 1], headerColumnStyles[j + 1]);
                    }
                    if (theFooterRange != "")
                    {
                        range.SetRowFormats(new Tuple<string, string[]>(theFooterRange, theFooterColumns), footerStyles[j + 1], footerColumnStyles[j + 1]);
                    }
                }

                // All data rows share one row style and one set of column styles, so they are
                // combined into a single address list and formatted in one call.
                string theDataRange = "";
                string[] theDataColumns = new string[outCols];
                foreach (int dataRow in dataRows)
                {
                    if (dataRow != 0)
                    {
                        if (theDataRange == "")
                        {
                            theDataRange = "A" + dataRow.ToString() + ":" + lastColumn + dataRow.ToString();
                        }
                        else
                        {
                            theDataRange = theDataRange + SolverenCore.listSeparator_intern + "A" + dataRow.ToString() + ":" + lastColumn + dataRow.ToString();
                        }
                        for (int c = 0; c < outCols; c++)
                        {
                            if (string.IsNullOrEmpty(theDataColumns[c]))
                            {
                                theDataColumns[c] = GetColumnName(c + 1) + dataRow.ToString();
                            }
                            else
                            {
                                theDataColumns[c] = theDataColumns[c] + SolverenCore.listSeparator_intern + GetColumnName(c + 1) + dataRow.ToString();
                            }
                        }
                    }
                }

                if (theDataRange != "")
                {
                    range.SetRowFormats(new Tuple<string, string[]>(theDataRange, theDataColumns), dataRowStyle, dataColumnStyles);
                }
            }
            finally
            {
                // Restores the settings saved before the try, whether or not the work above
                // succeeded.
                SetScreenUpdating(origScreenUpdating);
                SetEnableEvents(origEnableEvents);
                SetCalculation(origCalculation);
            }
        }

        /// <summary>
        /// Clears and writes cells of the output area from dataSummation, guided by valueMarker,
        /// and then hides or shows rows and columns. valueMarker is changed in place: 1 means a
        /// value was written or kept, 3 means a zero was shown, 4 means a zero result or kept zero,
        /// and 2 means a cell that may show a zero.
        /// </summary>
        public override void CopyValuesToSheet(SolverenRange verticalRange, SolverenRange horizontalRange, int vobLength, int hobLength, object[,] dataSummation, int[,] valueMarker, string outputOperation, string hideEmpty, string showZero, int? round, bool zeroIsEmpty, SourceDataType[] sourceDataTypes, bool useValue2 = false, string orientation = "h")
        {
            // oldData keeps the area's values as they were before any clearing, and later steps
            // compare against it.
            Microsoft.Office.Interop.Excel.Range outputArea = GetTheOutputArea(verticalRange, horizontalRange);
            object[,] oldData;

            // For a single cell, Excel returns a scalar rather than an array. A 1×1 array with
            // lower bounds of 1 is built so that oldData[i + 1, j + 1] works as it does for
            // Excel's 1-based multi-cell arrays.
            if (outputArea.Cells.Count == 1)
            {
                oldData = (object[,])Array.CreateInstance(typeof(object), new int[2] { 1, 1 }, new int[2] { 1, 1 });

                oldData[1, 1] = (useValue2) ? outputArea.Value2 : outputArea.get_Value(Type.Missing);
            }
            else
            {
                oldData = (useValue2) ? outputArea.Value2 : (object[,])outputArea.get_Value(Type.Missing);
            }
            bool origScreenUpdating = GetScreenUpdating();
            bool origEnableEvents = GetEnableEvents();
            Excel.XlCalculation origCalculation = GetCalculation();

            string rangeString = "";

            try
            {
                SetScreenUpdating(false);
                SetEnableEvents(false);
                SetCalculation(Excel.XlCalculation.xlCalculationManual);

                Excel.Range theRange;
                // With an empty operation or ERASEOLDVALUES (quotes included, case ignored), every
                // cell whose marker is non-zero is cleared before new values are written.
                if (outputOperation == "" || outputOperation.Equals("\"ERASEOLDVALUES\"",StringComparison.OrdinalIgnoreCase))
                {
                    for (int j = 0; j < hobLength; j++)
                    {
                        for (int i = 0; i < vobLength; i++)
                        {
                            if (valueMarker[i, j] != 0)
                            {
                                // Addresses are collected in batches. When adding the next address
                                // would make the string longer than 250 characters, the collected
                                // batch is cleared. The new batch then starts with the current
                                // cell, so that cell is not lost.
                                if ((rangeString + GetColumnName(j + 1) + (i + 1).ToString()).Length > 250)
                                {
                                    try
                                    {
                                        // Range.Range reads the address relative to the top-left
                                        // cell of outputArea. Column j + 1 and row i + 1 are
                                        // therefore offsets within the area, not absolute sheet
                                        // positions.
                                        theRange = outputArea.get_Range(rangeString, Type.Missing);
                                    }
                                    catch
                                    {
                                        // A failed parse is reported as a list-separator problem
                                        // because the batch joins addresses with
                                        // SolverenCore.listSeparator_intern.
                                        throw new ArgumentException("The List Separator Sheet is wrong, please change it under Settings.");
                                    }

                                    SetRangeClearContents(theRange);
                                    rangeString = GetColumnName(j + 1) + (i + 1).ToString();
                                }
                                else
                                {
                                    if (rangeString == "")
                                    {
                                        rangeString = GetColumnName(j + 1) + (i + 1).ToString();
                                    }
                                    else
                                    {
                                        rangeString = rangeString + SolverenCore.listSeparator_intern + GetColumnName(j + 1) + (i + 1).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                // Clears the last batch, the one that did not reach the length limit. Outside the
                // erase operations, rangeString stays empty and nothing is cleared here.
                if (rangeString != "")
                {
                    try
                    {
                        theRange = outputArea.get_Range(rangeString, Type.Missing);
                    }
                    catch
                    {
                        throw new ArgumentException("The List Separator Sheet is wrong, please change it under Settings.");
                    }

                    SetRangeClearContents(theRange);
                }
                // Second pass, done cell by cell: marker 1 cells get computed values, and marker 2
                // cells may get a zero, depending on showZero and the operation.
                for (int i = 0; i < vobLength; i++)
                {
                    for (int j = 0; j < hobLength; j++)
                    {
                        if (valueMarker[i, j] == 1)
                        {
                            object oldDataValue = oldData[i + 1, j + 1];
                            // oldDataCompare stays 0 when the old value is null or its text does
                            // not parse as an Int32.
                            int oldDataCompare = 0;
                            if (oldDataValue != null)
                            {
                                Int32.TryParse(oldDataValue.ToString(), out oldDataCompare);
                            }
                            // With LEAVEOLDVALUES, any old value whose text is not empty is kept
                            // and the cell is skipped. An empty string always parses to 0, so the
                            // inner test rejects only empty text. A kept "0" becomes marker 4,
                            // while other kept values stay marker 1.
                            if (outputOperation.Equals("\"LEAVEOLDVALUES\"",StringComparison.OrdinalIgnoreCase) && oldData[i + 1, j + 1] != null)
                            {
                                if (!(oldDataValue.ToString() == "" && oldDataCompare == 0))
                                {
                                    if (oldDataValue.ToString() == "0")
                                    {
                                        valueMarker[i, j] = 4;
                                        continue;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }

                            // SolverenCore.ReturnResult combines the old value and the summed
                            // value according to outputOperation, and round is passed through as
                            // well.
                            object rV = SolverenCore.ReturnResult(oldData[i + 1, j + 1], dataSummation[i, j], outputOperation, round);

                            // A null round means no rounding. Otherwise only numeric results are
                            // rounded, and they become doubles even if they were integers.
                            if (round != null && rV != null)
                            {
                                Type atype = rV.GetType();
                                if (SolverenCore.IsNumeric(atype))
                                {
                                    // Any numeric type is converted to double first. For example,
                                    // 12.345 rounded to 2 places gives 12.35, and to 0 places
                                    // gives 12.
                                    rV = Math.Round(Convert.ToDouble(rV), Convert.ToInt32(round));
                                }
                            }
                            // When showZero matches ShowZeroNever[1], a numeric zero is replaced
                            // by null, so the cell is left empty and the marker stays 1.
                            if (showZero.Equals(AProviderFunction.ShowZeroNever[1],StringComparison.OrdinalIgnoreCase))
                            {
                                if (rV != null)
                                {
                                    Type atype = rV.GetType();
                                    bool isNum = SolverenCore.IsNumeric(atype);
                                    if (isNum)
                                    {
                                        if (Convert.ToDouble(rV) == 0)
                                        {
                                            rV = null;
                                        }
                                    }
                                }
                            }
                            // A result whose text is exactly "0" is marked 4, so zeroIsEmpty
                            // decides later whether it keeps its row or column visible.
                            if ((rV != null ? rV.ToString() : null) == "0")
                            {
                                valueMarker[i, j] = 4;
                            }
                            // Writing a null Value2 leaves the cell empty.
                            outputArea.Cells[i + 1, j + 1].Value2 = rV;
                        }
                        if (valueMarker[i, j] == 2)
                        {
                            // When data types are given, zeros are offered only where the data is
                            // numeric. With orientation "h", the type of column j is checked;
                            // otherwise the type of row i is used.
                            if (sourceDataTypes != null)
                            {
                                if ((orientation ?? "") == "h")
                                {
                                    if (!sourceDataTypes[j].IsNumeric) //only show zeroes in numeric rows
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!sourceDataTypes[i].IsNumeric) //only show zeroes in numeric rows
                                    {
                                        continue;
                                    }
                                }
                            }
                            // cV comes from oldData, which was read before clearing, so in erase
                            // mode it describes content that has already been removed.
                            object cV = oldData[i + 1, j + 1];
                            if (cV == null || cV.ToString() == "" || cV.ToString() == "0")
                            {

                                // With ShowZeroAlways, an empty or zero old value is replaced by
                                // the text "0" and marked 3.
                                if (showZero.Equals(AProviderFunction.ShowZeroAlways[1],StringComparison.OrdinalIgnoreCase))
                                {
                                    outputArea.Cells[i + 1, j + 1].Value2 = "0";
                                    valueMarker[i, j] = 3;
                                    continue;
                                }
                            }
                            if (cV != null && cV.ToString() != "" && cV.ToString() != "0")
                            {
                                // A non-zero old value is also overwritten with "0" under
                                // ShowZeroAlways, but only with the erase operations, because that
                                // value has already been cleared.
                                if (showZero.Equals(AProviderFunction.ShowZeroAlways[1],StringComparison.OrdinalIgnoreCase) && (outputOperation.Equals("\"ERASEOLDVALUES\"",StringComparison.OrdinalIgnoreCase) || outputOperation == ""))
                                {
                                    outputArea.Cells[i + 1, j + 1].Value2 = "0";
                                    valueMarker[i, j] = 3;
                                    continue;
                                }
                            }
                            if (cV != null)
                            {
                                // Under any other operation the old value stays in the cell, so
                                // its marker is raised: 3 for an old "0", or 1 for anything else,
                                // and it then counts as content when rows and columns are hidden.
                                if (!outputOperation.Equals("\"ERASEOLDVALUES\"",StringComparison.OrdinalIgnoreCase) && outputOperation != "")
                                {
                                    if (cV.ToString() == "0")
                                    {
                                        valueMarker[i, j] = 3;
                                    }
                                    else
                                    {
                                        valueMarker[i, j] = 1;
                                    }
                                }
                            }
                        }
                    }
                }
                // A row stays visible if it holds any marker 1, or a marker 3 or 4 while
                // zeroIsEmpty is false. For example, markers [2, 4, 0] with zeroIsEmpty true give
                // shouldHide true and contentOutput true, so the row is hidden. With zeroIsEmpty
                // false the same row is shown.
                for (int i = 0; i < valueMarker.GetLength(0); i++)
                {
                    //this loop evaluates what to do with an row. Hide or not.

                    bool shouldHide = true;
                    bool contentOutput = false;
                    for (int j = 0; j < valueMarker.GetLength(1); j++)
                    {
                        if (valueMarker[i, j] == 1)
                        {
                            shouldHide = false;
                        }
                        else if (valueMarker[i, j] == 3 && !zeroIsEmpty)
                        {
                            shouldHide = false;
                        }
                        else if (valueMarker[i, j] == 4 && !zeroIsEmpty)
                        {
                            shouldHide = false;
                        }

                        if (valueMarker[i, j] == 2)
                        {
                            contentOutput = true;
                        }
                        else if (valueMarker[i, j] == 3)
                        {
                            contentOutput = true;
                        }
                        else if (valueMarker[i, j] == 4)
                        {
                            contentOutput = true;
                        }
                    }
                    if (!shouldHide)
                    {
                        if (hideEmpty == "\"ROWS\"" || hideEmpty == "\"ROWSANDCOLUMNS\"")
                        {
                            outputArea.Cells[i + 1, 1].EntireRow.Hidden = false;
                        }
                    }
                    // Hiding also needs at least one marker 2, 3 or 4. A row whose markers are all
                    // 0 lies outside the output and is neither hidden nor shown.
                    if (shouldHide && contentOutput)
                    {
                        if (hideEmpty == "\"ROWS\"" || hideEmpty == "\"ROWSANDCOLUMNS\"")
                        {
                            outputArea.Cells[i + 1, 1].EntireRow.Hidden = true;
                        }
                    }
                }
                // The same rules are applied to columns. Only the "COLUMNS" and "ROWSANDCOLUMNS"
                // values of hideEmpty let this loop change column visibility.
                for (int j = 0; j < valueMarker.GetLength(1); j++)
                {
                    //this loop evaluates what to do with an column. Hide or not.
                    bool shouldHide = true;
                    bool contentOutput = false;
                    for (int i = 0; i < valueMarker.GetLength(0); i++)
                    {
                        if (valueMarker[i, j] == 1)
                        {
                            shouldHide = false;
                        }
                        else if (valueMarker[i, j] == 3 && !zeroIsEmpty)
                        {
                            shouldHide = false;
                        }
                        else if (valueMarker[i, j] == 4 && !zeroIsEmpty)
                        {
                            shouldHide = false;
                        }

                        if (valueMarker[i, j] == 2)
                        {
                            contentOutput = true;
                        }
                        else if (valueMarker[i, j] == 3)
                        {
                            contentOutput = true;
                        }
                        else if (valueMarker[i, j] == 4)
                        {
                            contentOutput = true;
                        }
                    }
                    if (!shouldHide)
                    {
                        if (hideEmpty == "\"COLUMNS\"" || hideEmpty == "\"ROWSANDCOLUMNS\"")
                        {
                            outputArea.Cells[1, j + 1].EntireColumn.Hidden = false;
                        }
                    }
                    if (shouldHide && contentOutput)
                    {
                        if (hideEmpty == "\"COLUMNS\"" || hideEmpty == "\"ROWSANDCOLUMNS\"")
                        {
                            outputArea.Cells[1, j + 1].EntireColumn.Hidden = true;
                        }
                    }
                }
            }
            finally
            {
                // Restores the Excel settings saved before clearing and writing began.
                SetScreenUpdating(origScreenUpdating);
                SetEnableEvents(origEnableEvents);
                SetCalculation(origCalculation);
            }
        }
    }
}
