using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Stores one row per key of the vertical range with the values of its row in the columns of the horizontal
    /// range, as the column import does with no options.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange.
    /// </summary>
    public class SolverenColumnStore : AProviderStoreFunction
    {
        public SolverenColumnStore() : base(nameof(SolverenColumnStore), 5)
        {
            IdxVerticalRange = 3;
            IdxHorizontalRange = 4;
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return CrossingRecords(cells, true, false);
        }
    }
}
