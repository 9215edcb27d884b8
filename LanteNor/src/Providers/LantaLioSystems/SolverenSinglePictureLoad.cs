/*
 * Loads one stored picture into the sheet. Run fetches the query's data through LoadQueryData,
 * then calls either SetPicture or DeletePicture on the output area, so after a run the cell holds
 * the fetched picture or none.
 */
using System;
using System.IO;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that places the picture of the query's first row (its first column, the image file's
    /// bytes) in the output cell; without one, the cell's picture is removed. The counterpart of
    /// SolverenSinglePictureStore.
    /// Slots: Ver, Connection, QueryArea, OutputArea.
    /// </summary>
    public class SolverenSinglePictureLoad : AProviderFunction
    {
        public SolverenSinglePictureLoad()
        {
            FunctionName = nameof(SolverenSinglePictureLoad);
            ArgumentList = new[] { "", "", "", "" };
            ArgumentListCs = null;
            FunctionType = "UPDATE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxOutputArea = 3;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            var err = $"({FunctionAddress}) {FunctionName}: Not all ranges are valid!";
            // Both ranges must be valid, and both failures raise the same message, which does not
            // say which range failed.
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false)) throw new ArgumentException(err);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea], false)) throw new ArgumentException(err);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            var dt = LoadQueryData();
            // The row and column counts are checked before Rows[0][0] is read, so an empty result
            // cannot index out of range. A null column value comes back as DBNull and a text value
            // as a string; neither is byte[], so both take the delete branch.
            if (dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] is byte[] picture)
            {
                SolverenSpreadSheet.SetPicture(new MemoryStream(picture), ArgumentList[IdxOutputArea]);
            }
            else
            {
                SolverenSpreadSheet.DeletePicture(ArgumentList[IdxOutputArea]);
            }
            // Timing may be null, and then no timing line is printed.
            Timing?.PrintDataEnd();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            // The query area is checked first; a match in either area is enough.
            if (ArgumentList[IdxQueryArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxQueryArea])) return true;
            return ArgumentList[IdxOutputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxOutputArea]);
        }
    }
}
