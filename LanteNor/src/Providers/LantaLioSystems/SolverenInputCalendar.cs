/*
 * Acts as a sheet-based date selector with no connection or query: the chosen value lives in the
 * print area, and a load (Run) copies it unchanged into the output area. The constructor binds
 * each named argument to a fixed slot of ArgumentList, and every other method reads its ranges and
 * texts through those indexes. Orientation is always horizontal, and ReadAll and
 * PrintAreaMatchQueryOk depend on that value being set by SetOrientation. Verify reports a warning
 * when a verify-area cell is blank, and VerifyNotChanged reports when the print area no longer
 * matches what the last load copied out.
 */
using LanteNor.Classes;
using System;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenInputCalendar : AProviderSelectionFunction
    { 
        public SolverenInputCalendar()
        {
            FunctionName = AProviderFunction.SolverenInputCalendar;
            // All slots start empty, and the methods below test for "" to mean that an argument,
            // and the feature it drives, is not set.
            ArgumentList = new string[13] { "", "", "", "", "", "", "", "", "", "", "", "", "" };
            ArgumentListCs = new byte[13] { 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0 };
            FunctionType = SelectionFunctionType;

            // Each index fixes the position of a named argument in the parsed list; renumbering
            // one changes which text every method reads for it.
            IdxVer = 0;
            IdxPrintArea = 1;
            IdxDescription = 2;
            IdxOutputArea = 3;
            IdxVerifyArea = 4;
            IdxFunction = 5;
            IdxComparisonArea = 6;
            IdxOnEvents = 7;
            IdxWarningMessage = 8;
            IdxInputTag = 9;
            IdxInputTagIdx = 10;
            IdxEditMask = 11;
            IdxAddTimeEdit = 12;

        }

        public override void SetOrientation()
        {
            // Horizontal is required here: ReadAll reads across the first row and
            // PrintAreaMatchQueryOk expects a single-row print area.
            orientation = Orientation.Horizontal;
        }
        public override bool PrintAreaMatchQueryOk(int numberOfFields)
        {
            switch (orientation)
            {
                case Orientation.Vertical:
                    {
                        // One fewer cell than fields is expected; for example, numberOfFields 3
                        // matches a print area of exactly 2 cells in one line.
                        if (numberOfFields - 1 == SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).RowsCount() && SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).ColumnsCount() == 1)
                            return true;
                    }
                    break;
                case Orientation.Horizontal:
                    {
                        // A horizontal match needs exactly one row whose column count equals
                        // numberOfFields minus one; any other shape falls through to false.
                        if (numberOfFields - 1 == SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).ColumnsCount() && SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).RowsCount() == 1)
                            return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
        public string GetEditFormatString()
        {
            // Quotes and surrounding spaces are removed from the mask, and an empty mask falls
            // back to "yyyyMMdd".
            var ef = ArgumentList[IdxEditMask].Replace("\"", "").Trim();
            ef = ef != "" ? ef : "yyyyMMdd";
            var addT = ArgumentList[IdxAddTimeEdit].Replace("\"", "").Trim();
            // Any non-blank add-time text, whatever it says, appends " HH:mm"; for example, an
            // empty mask with add-time "1" gives "yyyyMMdd HH:mm".
            var addTime = addT.Length > 0;
            ef += addTime ? " HH:mm" : "";
            return ef;
        }

        public override void GetAndSetConnection()
        {
            //There are no connection so nothing here.
        }
        public override void GetAndSetQuery()
        {
            //There are no query so nothing here.
        }
        public override void Print(string s)
        {
            SolverenSpreadSheet.SetCellValue2(s, ArgumentList[IdxPrintArea]);
        }
        public override void Print(object[,] os)
        {
            SolverenSpreadSheet.SetCellValue2(os, ArgumentList[IdxPrintArea]);
        }
        /// <summary>
        /// The calendar is always horizontal, so the values go to one row.
        /// </summary>
        public override void Print(object[] o)
        {
            // The two-dimensional array is built 0-based with one row, so three values become a 1
            // by 3 block for the range writer.
            var os = new object[1, o.Length];
            for (int i = 0; i < o.Length; i++)
            {
                os[0, i] = o[i];
            }
            Print(os);
        }
        /// <summary>
        /// A load copies the chosen date to the output area, which the reports read.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            PrintToOutputArea();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }
        public override string ReadOne()
        {
            return SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxPrintArea], ";");
        }
        public override object[] ReadAll()
        {
             return ReadAll(ArgumentList[IdxPrintArea]);
        }
        private object[] ReadAll(string rangeString)
        {
            // The returned block is read 1-based, as its [1, 1] indexing shows, while the result
            // array is 0-based; only the first row is taken when horizontal.
            object[,] values2 = SolverenSpreadSheet.GetRangeValue2(rangeString);
            object[] values = null;
            switch (orientation)
            {
                case Orientation.Vertical:
                    {
                        values = new object[values2.GetLength(0)];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = values2[i + 1, 1];
                        }
                    }
                    break;
                case Orientation.Horizontal:
                    {
                        values = new object[values2.GetLength(1)];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = values2[1, i + 1];
                        }
                    }
                    break;
                default:
                    // Orientation outside the two cases leaves values null, so callers get null
                    // rather than an empty array.
                    break;
            }
            return values;
        }

        public override void PrintToOutputArea()
        {
            // An empty output argument turns the copy into a no-op, so Run then only writes trace
            // lines.
            if (ArgumentList[IdxOutputArea] != "")
            {
                object[,] values2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxPrintArea]);
                SolverenSpreadSheet.SetCellValue2(values2, ArgumentList[IdxOutputArea], 1);
            }
        }
        private bool VerifyIsNotEmpty()
        {
            // With no verify area set the check passes, so Verify returns null.
            if (ArgumentList[IdxVerifyArea] == "")
                return true;

            object[,] values2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxVerifyArea]);
            int i1 = values2.GetUpperBound(0);
            int j1 = values2.GetUpperBound(1);
            // Bounds come from the array itself, so the scan works whatever base the returned
            // block uses; the first null or empty-text cell fails it.
            for (int i = values2.GetLowerBound(0); i <= i1; i++)
            {
                for (int j = values2.GetLowerBound(1); j <= j1; j++)
                {
                    var o = values2[i, j];
                    if (o == null || o.ToString() == "")
                        return false;
                }
            }
            return true;
        }
        public override string Verify()
        {
            string errorMessage = null;

            if (!VerifyIsNotEmpty())
            {
                // Quotes are stripped from the warning text; if nothing is left, a default message
                // naming FunctionAddress is used instead, and null means no problem.
                errorMessage = ArgumentList[IdxWarningMessage].Replace("\"", "");
                if (errorMessage == "")
                    errorMessage = "Warningmessage is missing for Selection in (" + FunctionAddress + ")";
            }
            return errorMessage;

        }
        public override string VerifyNotChanged()
        {
            string errorMessage = null;
            // Without both a print area and an output area there is nothing to compare, so no
            // message is returned.
            if (ArgumentList[IdxPrintArea] == "" || ArgumentList[IdxOutputArea] == "")
                return errorMessage;

            object[,] values = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxPrintArea]);
            object[,] valuesOut = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxOutputArea]);
            // Only row 1 is compared, across the narrower of the two areas; a null cell and an
            // empty-text cell count as different because null?.ToString() is null.
            for (int i = 1; i <= values.GetLength(1) && i <= valuesOut.GetLength(1); i++)
            {
                if (values[1, i]?.ToString() != valuesOut[1, i]?.ToString())
                {
                    // The description, with quotes removed, is appended after the
                    // changed-selection text, or a default naming FunctionAddress is used when it
                    // is empty.
                    errorMessage = ArgumentList[IdxDescription].Replace("\"", "");
                    if (errorMessage == "")
                        errorMessage = "The selections have changed since update! Description is missing for Selection in (" + FunctionAddress + ")";
                    else
                        errorMessage = "The selections have changed since update! " + errorMessage;
                }
            }
            return errorMessage;

        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only a "Trace" request, in any letter case, can match; every other type returns
            // false at once.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase))
                return false;

            // The output, print, verify and comparison areas are tested in that order, empty ones
            // are skipped, and the first hit returns true.
            if(ArgumentList[IdxOutputArea] != "")
            {
                string r = ArgumentList[IdxOutputArea];
                if (this.GetFunctionIntersects(cell, r))
                    return true;
            }

            if(ArgumentList[IdxPrintArea] != "")
            {
                string r = ArgumentList[IdxPrintArea];
                if (this.GetFunctionIntersects(cell, r))
                    return true;
            }

            if(ArgumentList[IdxVerifyArea] != "")
            {
                string r = ArgumentList[IdxVerifyArea];
                if (this.GetFunctionIntersects(cell, r))
                    return true;
            }

            if(ArgumentList[IdxComparisonArea] != "")
            {
                string r = ArgumentList[IdxComparisonArea];
                if (this.GetFunctionIntersects(cell, r))
                    return true;
            }

            return false;
        }


    }
}
