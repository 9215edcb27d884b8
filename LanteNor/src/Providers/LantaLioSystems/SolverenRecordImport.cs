using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Writes one row per record (row) of its area, the key being the query's columns up to IdField; with "MAP" in
    /// FieldNames the first row of the area holds the column names.
    /// Slots: Ver, Connection, QueryArea, ImportArea, FieldNames, IdField, UpdateMode, MarkUpdatedCells, TransactionsOff.
    /// </summary>
    public class SolverenRecordImport : AProviderStoreFunction
    {
        public SolverenRecordImport() : base(nameof(SolverenRecordImport), 9)
        {
            IdxImportArea = 3;
            IdxFieldNames = 4;
            IdxIdField = 5;
            IdxUpdateMode = 6;
            IdxMarkUpdatedCells = 7;
            IdxTransactionsOff = 8;
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return AreaRecords(table, cells);
        }
    }
}
