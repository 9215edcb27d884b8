using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Writes one row per crossing of the vertical keys (a row each) and the horizontal keys (a column each) with
    /// the value of its cell; the query returns the vertical key columns, the horizontal key columns and the value.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange, UpdateMode, MarkUpdatedCells, TransactionsOff, ImportFromColor, IgnoreMinus, AutoFieldId, SpecialOptions, TrimMatch.
    /// </summary>
    public class SolverenMatrixImport : AProviderStoreFunction
    {
        public SolverenMatrixImport() : base(nameof(SolverenMatrixImport), 13)
        {
            SetImportSlots();
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return CrossingRecords(cells, true, true);
        }
    }
}
