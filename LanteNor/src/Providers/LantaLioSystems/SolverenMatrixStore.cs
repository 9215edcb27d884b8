using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Stores the values of the crossing of the vertical and horizontal keys, one row per cell, as the matrix import
    /// does with no options.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange.
    /// </summary>
    public class SolverenMatrixStore : AProviderStoreFunction
    {
        public SolverenMatrixStore() : base(nameof(SolverenMatrixStore), 5)
        {
            IdxVerticalRange = 3;
            IdxHorizontalRange = 4;
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return CrossingRecords(cells, true, true);
        }
    }
}
