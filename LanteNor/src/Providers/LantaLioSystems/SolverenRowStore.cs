using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Stores one row per key of the horizontal range with the values of its column in the rows of the vertical
    /// range, as the row import does with no options.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange.
    /// </summary>
    public class SolverenRowStore : AProviderStoreFunction
    {
        public SolverenRowStore() : base(nameof(SolverenRowStore), 5)
        {
            IdxVerticalRange = 3;
            IdxHorizontalRange = 4;
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return CrossingRecords(cells, false, true);
        }
    }
}
