/*
 * Acts as a multi-value filter whose choices can come from a query on a connection plus fixed rows
 * from an input area, with the current selection held in the print area. SetArgumentList resolves
 * an all-selected message given as a cell reference into RefAllMessage, which CheckArgumentList
 * then uses to require a print area of at least two cells. SetOrientation derives orientation from
 * the print area's row count, and Print(object[]), ReadAll and VerifyNotChanged all follow it, so
 * it must be set before they run. Run copies the print area to the output area, and
 * VerifyNotChanged later reports when the two no longer agree. ToSolverenString clears the
 * connection and query when the no-connection marker is found, before base serialisation.
 */
using LanteNor.Classes;
using System;
using System.Data;
using System.Linq;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenInputFilterMulti : AProviderSelectionFunction
    {
        /// <summary>
        /// Holds the text of the cell named by the all-message argument; it stays null when that
        /// argument is empty or is a quoted literal, and CheckArgumentList then falls back to the
        /// literal text.
        /// </summary>
        public string RefAllMessage { get; set; }
        public SolverenInputFilterMulti()
        {
            FunctionName = AProviderFunction.SolverenInputFilterMulti;
            // Fifteen empty slots: unlike the calendar, this filter also has connection, query,
            // input and all-message arguments.
            ArgumentList = new string[15] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
            ArgumentListCs = new byte[15] { 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 1 };
            FunctionType = SelectionFunctionType;

            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxPrintArea = 3;
            IdxDescription = 4;
            IdxOutputArea = 5;
            IdxVerifyArea = 6;
            IdxFunction = 7;
            IdxComparisonArea = 8;
            IdxOnEvents = 9;
            IdxWarningMessage = 10;

            IdxInputTag = 11;
            IdxInputTagIdx = 12;
            IdxInputArea = 13;
            IdxAllMessage = 14;

        }

        public override void CheckArgumentList()
        {
            // When CheckOfArguments is false no range or message check runs at all.
            if (!CheckOfArguments)
                return;

            // Every invalid-range case throws this same message, so it does not say which argument
            // failed.
            string errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea]))
                throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxPrintArea], false))
                throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea]))
                throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxVerifyArea]))
                throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxInputArea]))
                throw new ArgumentException(errorMessage);
            // The ?? only falls back when RefAllMessage is null; a referenced cell that read as
            // empty gives "" and skips the size check.
            if (!string.IsNullOrEmpty(RefAllMessage ?? ArgumentList[IdxAllMessage].Replace("\"", "")))
            {
                // The print area must span at least two rows or two columns; a single cell throws
                // when an all-selected message is present.
                if (SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).ColumnsCount() < 2 && SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).RowsCount() < 2)
                    throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": There must be 2 or more columns for the PrintArea when you have an All Selected Message!");
            }
        }
        public override void SetOrientation()
        {
            // More than one row makes the filter vertical; a single row, including a single cell,
            // makes it horizontal.
            if (SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).RowsCount() > 1)
            {
                orientation = Orientation.Vertical;
            }
            else
            {
                orientation = Orientation.Horizontal;
            }
        }
        public override bool PrintAreaMatchQueryOk(int numberOfFields)
        {
            switch (orientation)
            {
                case Orientation.Vertical:
                    {
                        if (numberOfFields - 1 == SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).RowsCount() && SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).ColumnsCount() == 1)
                            return true;
                    }
                    break;
                case Orientation.Horizontal:
                    {
                        if (numberOfFields - 1 == SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).ColumnsCount() && SolverenSpreadSheet.Range(ArgumentList[IdxPrintArea]).RowsCount() == 1)
                            return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        public override void SetArgumentList(string theText)
        {
            base.SetArgumentList(theText);

            // A non-empty argument that does not start with a quote is treated as a cell
            // reference, not as literal message text.
            if(ArgumentList[IdxAllMessage] != "" && ArgumentList[IdxAllMessage][0] != '\"')
            {
                if (SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxAllMessage], false))
                {
                    var value2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxAllMessage]);
                    // Only the top-left cell of the referenced range is read, and an empty cell
                    // becomes "".
                    RefAllMessage = (value2[1, 1] != null) ? value2[1, 1].ToString() : "";
                }
            }

        }
        public override void GetAndSetConnection()
        {
            // A connection argument that is blank after TrimArg means the filter runs without a
            // connection, so base setup is skipped.
            if (SolverenCore.TrimArg(ArgumentList[IdxConnection]) != "")
            {
                base.GetAndSetConnection();
            }
        }
        public override void GetAndSetQuery()
        {
            // The query is set only when both a query area and a connection are given; its
            // evaluated lines are joined with CRLF into one text.
            if (ArgumentList[IdxQueryArea] != "" && SolverenCore.TrimArg(ArgumentList[IdxConnection]) != "")
            {
                var s = SolverenSpreadSheet.GetEvaluatedQuery(ArgumentList[IdxQueryArea]);
                ActiveConnection.Query = string.Join("\r\n", s);
            }
        }
        public override void Print(string s)
        {
            SolverenSpreadSheet.SetCellValue2(s, ArgumentList[IdxPrintArea]);
        }
        public override void Print(object[] o)
        {
            // The block's shape follows orientation: n rows by 1 column when vertical, 1 row by n
            // columns when horizontal; any other orientation writes nothing.
            var n = o.Length;
            object[,] os;
            switch (orientation)
            {
                case Orientation.Vertical:
                    {
                        os = new object[n, 1];
                        for (int i = 0; i < n; i++)
                        {
                            os[i, 0] = o[i];
                        }
                        this.Print(os);
                    }
                    break;
                case Orientation.Horizontal:
                    {
                        os = new object[1, n];
                        for (int i = 0; i < n; i++)
                        {
                            os[0, i] = o[i];

                        }
                        this.Print(os);
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Print(object[,] os)
        {
            SolverenSpreadSheet.SetCellValue2(os, ArgumentList[IdxPrintArea]);
        }

        /// <summary>
        /// A load copies the current selection to the output area, which the reports read.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            PrintToOutputArea();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        private DataTable GetDataTable(object[,] o)
        {
            // One string column is made for each column of o, named ShowValue0, ShowValue1 and so
            // on, and the table starts with no rows.
            var dt = new DataTable("FromSheet");
            dt.Columns.Add("ShowValue0", typeof(string));
            for (int i = 1; i < o.GetLength(1); i++)
                dt.Columns.Add("ShowValue" + i.ToString(), typeof(string));
            return dt;
        }
        private void AddToDataTable(DataTable dt, object[,] o, bool atTop)
        {
            var inserted = 0;
            // o is read 1-based; rows whose first cell is null are skipped, and only as many
            // columns as the table has are copied, with null cells stored as DBNull.
            for (int i = 0; i < o.GetLength(0); i++)
            {
                if (o[i + 1, 1] != null)
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < dt.Columns.Count; j++)
                        dr[j] = o[i + 1, j + 1] ?? DBNull.Value;
                    // Inserting at a rising position keeps input rows in their own order ahead of
                    // existing ones; for example, existing A, B plus input X, Y gives X, Y, A, B.
                    if (atTop)
                        dt.Rows.InsertAt(dr, inserted++);
                    else
                        dt.Rows.Add(dr);
                }
            }
        }
        public DataTable AddInputArea(DataTable dt)
        {
            object[,] values2 = null;
            // With no input area the table comes back unchanged, and this can be null if none was
            // passed in.
            if (ArgumentList[IdxInputArea] != "")
            {
                values2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxInputArea]);
            }
            else
                return dt;

            // At least two columns are required before any rows are merged.
            if (values2.GetLength(1) < 2)
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": There must be 2 or more columns for the InputArea.");

            if (dt != null)
            {
                // When a query table exists, the input area must have the same column count and
                // its rows go on top; otherwise a new table is built from the input area alone.
                if (values2.GetLength(1) != dt.Columns.Count)
                    throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": There must be the same number of columns for the InputArea and for the Query.");

                AddToDataTable(dt, values2, true);
            }
            else
            {
                dt = GetDataTable(values2);
                AddToDataTable(dt, values2, false);
            }
            return dt;
        }
        public override string ReadOne()
        {
            // Only the top-left cell is read, and an empty cell gives "".
            var values2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxPrintArea]);
            if (values2[1, 1] == null)
                return "";
            return values2[1, 1].ToString();
        }

        public override object[] ReadAll()
        {
            return ReadAll(ArgumentList[IdxPrintArea]);
        }
        private object[] ReadAll(string rangeString)
        {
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
                    break;
            }
            return values;
        }

        public override void PrintToOutputArea()
        {
            if (ArgumentList[IdxOutputArea] != "")
            {
                object[,] values2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxPrintArea]);
                SolverenSpreadSheet.SetCellValue2(values2, ArgumentList[IdxOutputArea], 1);
            }
        }
        private bool VerifyIsNotEmpty()
        {
            if (ArgumentList[IdxVerifyArea] == "")
                return true;

            object[,] values2 = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxVerifyArea]);
            int i1 = values2.GetUpperBound(0);
            int j1 = values2.GetUpperBound(1);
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
                errorMessage = ArgumentList[IdxWarningMessage].Replace("\"", "");
                if (errorMessage == "")
                    errorMessage = "Warning message is missing for Selection in (" + FunctionAddress + ")";
            }
            return errorMessage;

        }
        public override string VerifyNotChanged()
        {
            string errorMessage = null;
            if (ArgumentList[IdxPrintArea] == "" || ArgumentList[IdxOutputArea] == "")
                return errorMessage;

            // Both areas are read with the print area's orientation, so a vertical filter compares
            // first-column cells down the rows.
            object[] values = ReadAll(ArgumentList[IdxPrintArea]);
            object[] valuesOut = ReadAll(ArgumentList[IdxOutputArea]);
            // Comparison runs over the shorter of the two arrays; a null cell and an empty-text
            // cell count as different.
            for (int i = 0; i < values.Length && i < valuesOut.Length; i++)
            {
                if (values[i]?.ToString() != valuesOut[i]?.ToString())
                {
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
            // Only a "Trace" request matches; the output, print, query, verify and comparison
            // areas are then tried in that order, skipping empty ones.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase))
                return false;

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

            if(ArgumentList[IdxQueryArea] != "")
            {
                string r = ArgumentList[IdxQueryArea];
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

        /// <summary>
        /// The marker test is case-insensitive and includes the surrounding quotes; both connection
        /// and query arguments are cleared on this object, so the change stays after the call.
        /// </summary>
        public override string ToSolverenString(string formulaString)
        {
            //Change "** No Connection **" to an empty connection.
            if (ArgumentList[IdxConnection].Equals("\"** No Connection **\"", StringComparison.OrdinalIgnoreCase))
            {
                ArgumentList[IdxConnection] = "";
                ArgumentList[IdxQueryArea] = "";
            }

            return base.ToSolverenString(formulaString);
        }


    }
}
