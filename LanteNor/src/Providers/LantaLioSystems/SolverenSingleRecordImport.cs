using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Writes the one record of its cells, read row by row in the order of the query's columns, the key being the
    /// columns up to IdField.
    /// Slots: Ver, Connection, QueryArea, CellsRef, IdField, UpdateMode, MarkUpdatedCells, TransactionsOff.
    /// </summary>
    public class SolverenSingleRecordImport : AProviderStoreFunction
    {
        public SolverenSingleRecordImport() : base(nameof(SolverenSingleRecordImport), 8)
        {
            IdxCellsRef = 3;
            IdxIdField = 4;
            IdxUpdateMode = 5;
            IdxMarkUpdatedCells = 6;
            IdxTransactionsOff = 7;
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            cells.Add(InputArea());
            return new List<Tuple<object[], object[], bool>> { Record(Values(InputArea()), table) };
        }
    }
}
