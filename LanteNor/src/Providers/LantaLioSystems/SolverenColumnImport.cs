using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Writes one row per key of the vertical range with the values of its row in the columns of the horizontal
    /// range; the query returns the key columns and then the value columns.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange, UpdateMode, MarkUpdatedCells, TransactionsOff, ImportFromColor, IgnoreMinus, AutoFieldId, SpecialOptions, TrimMatch.
    /// </summary>
    public class SolverenColumnImport : AProviderStoreFunction
    {
        public SolverenColumnImport() : base(nameof(SolverenColumnImport), 13)
        {
            SetImportSlots();
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return CrossingRecords(cells, true, false);
        }
    }
}
