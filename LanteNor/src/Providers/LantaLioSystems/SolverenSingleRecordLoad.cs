/*
 * Runs a query through LoadQueryData and copies the first row's columns, one value per cell, into
 * up to ten output ranges. Output ranges with no matching column or data are cleared.
 * CheckArgumentList validates the query and output ranges first. FunctionIntersects reports a cell
 * as touched under the "Trace" type when it falls in the query area or any output area.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenSingleRecordLoad : AProviderFunction
    {
        /// <summary>
        /// Slot 0 is the version, 1 the connection, 2 the query area, 3 to 12 the ten output areas
        /// and 13 the checksum. The output indices must stay consecutive, because CheckArgumentList
        /// and Run reach them by counting up from IdxOutputArea1.
        /// </summary>
        public SolverenSingleRecordLoad()
        {
            FunctionName = AProviderFunction.SolverenSingleRecordLoad;
            ArgumentList = new[] {"", "", "", "", "", "", "", "", "", "", "", "", "", ""};
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxOutputArea1 = 3;
            IdxOutputArea2 = 4;
            IdxOutputArea3 = 5;
            IdxOutputArea4 = 6;
            IdxOutputArea5 = 7;
            IdxOutputArea6 = 8;
            IdxOutputArea7 = 9;
            IdxOutputArea8 = 10;
            IdxOutputArea9 = 11;
            IdxOutputArea10 = 12;
            IdxChecksum = 13;
        }

        #region Function specifications

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            var err = $"({FunctionAddress}) {FunctionName}: Not all ranges are valid!";
            // The query area is checked with the false flag and the output areas with the
            // single-argument overload. Neither the connection nor the checksum slot is validated
            // here.
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false)) throw new ArgumentException(err);
            for (var i = IdxOutputArea1; i <= IdxOutputArea10; i++)
                if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[i])) throw new ArgumentException(err);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            var dt = LoadQueryData();
            // Output area n receives column n-1 of the first row only, and later rows are ignored.
            // For example, with 3 columns and 1 row, areas 1 to 3 get columns 0 to 2, and any
            // filled areas 4 to 10 are cleared. With zero rows, every filled area is cleared.
            // Empty areas are left untouched.
            for (var step = 0; step < 10; step++)
            {
                if (!string.IsNullOrEmpty(ArgumentList[IdxOutputArea1 + step]))
                    if (step < dt.Columns.Count && dt.Rows.Count > 0)
                    {
                        // Guid and TimeSpan values are written as their ToString text, while every
                        // other type is passed to the cell as the raw object.
                        if (dt.Columns[step].DataType.ToString() == "System.Guid" |
                            dt.Columns[step].DataType.ToString() == "System.TimeSpan")
                        {
                            SolverenSpreadSheet.SetCellValue2(dt.Rows[0][step].ToString(),
                                ArgumentList[IdxOutputArea1 + step]);
                        }
                        else
                        {
                            SolverenSpreadSheet.SetCellValue2(dt.Rows[0][step], ArgumentList[IdxOutputArea1 + step]);
                        }
                    }
                    else
                    {
                        SolverenSpreadSheet.SetRangeClearContents(ArgumentList[IdxOutputArea1 + step]);
                    }
            }

            // Timing may be null, in which case no end-of-data timing is printed.
            Timing?.PrintDataEnd();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            // Only the "Trace" type matches. The query area and then the ten output areas are
            // tested in order, and the first hit returns true. The connection and checksum slots
            // are never tested.
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxQueryArea] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxQueryArea]))
                    return true;
            if (ArgumentList[IdxOutputArea1] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea1]))
                    return true;
            if (ArgumentList[IdxOutputArea2] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea2]))
                    return true;
            if (ArgumentList[IdxOutputArea3] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea3]))
                    return true;
            if (ArgumentList[IdxOutputArea4] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea4]))
                    return true;
            if (ArgumentList[IdxOutputArea5] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea5]))
                    return true;
            if (ArgumentList[IdxOutputArea6] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea6]))
                    return true;
            if (ArgumentList[IdxOutputArea7] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea7]))
                    return true;
            if (ArgumentList[IdxOutputArea8] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea8]))
                    return true;
            if (ArgumentList[IdxOutputArea9] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea9]))
                    return true;
            if (ArgumentList[IdxOutputArea10] != "")
                if (GetFunctionIntersects(cell, ArgumentList[IdxOutputArea10]))
                    return true;
            return false;
        }

        #endregion
    }
}
