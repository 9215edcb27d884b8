using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// The counterpart of SolverenSinglePictureStore: runs its query, which deletes the stored picture of its key, and
    /// removes the picture from its cell.
    /// Slots: Ver, Connection, QueryArea, ImportArea (the picture's cell).
    /// </summary>
    public class SolverenSinglePictureDelete : AProviderStoreFunction
    {
        public SolverenSinglePictureDelete() : base(nameof(SolverenSinglePictureDelete), 4)
        {
            IdxImportArea = 3;
        }

        /// <summary>
        /// It writes no records.
        /// </summary>
        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells) => new List<Tuple<object[], object[], bool>>();

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            GetAndSetConnection();
            GetAndSetQuery();
            // A statement runs on the connection; a procedure is called as the picture store calls it, with no rows.
            if (SolverenConnection.stdSql(ActiveConnection.Query) || ActiveConnection.ConnectionType != "MSSQL")
            {
                ActiveConnection.ExecuteNonQuery(ActiveConnection.Query);
            }
            else
            {
                ReturnValue = SolverenStoreUtil.ExecuteNonQueryForSolverenStoreStoredProcedure(ActiveConnection, null, null, inspect, WorkSheetName, FunctionName, FunctionAddress);
            }
            SolverenSpreadSheet.DeletePicture(ArgumentList[IdxImportArea]);

            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }
    }
}
