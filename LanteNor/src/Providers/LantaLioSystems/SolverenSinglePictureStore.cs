/*
 * Stores a picture taken from a spreadsheet cell into an MSSQL database through a user-defined
 * table type. Run reads the type's columns by selecting from an empty table variable declared with
 * that type, puts the picture into the first column of one new row, and hands that row to
 * SolverenStoreUtil either as plain SQL or as a stored procedure call, depending on the function's
 * query. The order of steps matters: the schema query is placed in ActiveConnection.Query first,
 * and GetAndSetQuery replaces it afterwards.
 */
using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenSinglePictureStore : AProviderFunction
    {
        public SolverenSinglePictureStore()
        {
            FunctionName = nameof(SolverenSinglePictureStore);
            ArgumentList = new[] { "", "", "", "", "" };
            ArgumentListCs = new byte[] { 0, 0, 0, 0, 1 };
            FunctionType = "SAVE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxImportArea = 3;
            IdxUdtName = 4;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;

            var errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false)) throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxImportArea], false)) throw new ArgumentException(errorMessage);
            // A type name is required, and a value made only of quote characters counts as empty.
            if (ArgumentList[IdxUdtName].Trim('"') == "") throw new ArgumentException("You must use an udt for store functions.");
        }

        public void Run(Inspect inspector)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            GetAndSetConnection();
            if (ActiveConnection.ConnectionType != "MSSQL") throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Store functions only work with MSSQL connections!");

            var pictureIn = SolverenSpreadSheet.get_Range(ArgumentList[IdxImportArea]).GetPictureFromCell();
            var udt = ArgumentList[IdxUdtName].Replace("\"", "");

            // get schema
            ActiveConnection.Query = "declare @t " + QuoteTypeName(udt) + "; select * from @t;";
            // The table variable is empty, so this yields the type's columns with no rows.
            var data = ActiveConnection.getDbData(true);

            // add a row for data
            var dataRow = data.NewRow();
            // Only the first column of the new row is filled; any other columns of the type are
            // left unset.
            dataRow[0] = pictureIn;
            data.Rows.Add(dataRow);

            GetAndSetQuery();
            // ReturnValue is set only on the stored-procedure path.
            if (SolverenConnection.stdSql(ActiveConnection.Query))
            {
                SolverenStoreUtil.ExecuteNonQueryForSolverenStoreStdSql(ActiveConnection, data, udt);
            }
            else
            {
                ReturnValue = SolverenStoreUtil.ExecuteNonQueryForSolverenStoreStoredProcedure(ActiveConnection, data, udt, inspector, WorkSheetName, FunctionName, FunctionAddress);
            }

            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxQueryArea] != "")
            {
                var rangeString = ArgumentList[IdxQueryArea];
                if (GetFunctionIntersects(cell, rangeString)) return true;
            }
            if (ArgumentList[IdxImportArea] != "")
            {
                var rangeString = ArgumentList[IdxImportArea];
                if (GetFunctionIntersects(cell, rangeString)) return true;
            }
            return false;
        }

        /// <summary>
        /// The drill-down range is not used; both entry points run the same store.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            Run(inspect);
        }

        /// <summary>
        /// Brackets each dot-separated part, unwrapping an already bracketed part first so it is
        /// not wrapped twice, and doubling any ] inside. For example, dbo.Pic Type gives [dbo].[Pic
        /// Type], and [dbo].[A]]B] stays [dbo].[A]]B].
        /// </summary>
        private static string QuoteTypeName(string typeName)
        {
            var parts = typeName.Trim().Split('.');
            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i].Trim();
                if (part.Length >= 2 && part.StartsWith("[") && part.EndsWith("]")) part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                parts[i] = "[" + part.Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }
    }
}
