using System;
using System.Collections.Generic;
using System.Data;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Stores the rows of its list, one row of the table each, the key being the query's columns up to IdField.
    /// Slots: Ver, Connection, QueryArea, InputArea, IdField.
    /// </summary>
    public class SolverenListStore : AProviderStoreFunction
    {
        public SolverenListStore() : base(nameof(SolverenListStore), 5)
        {
            IdxInputArea = 3;
            IdxIdField = 4;
        }

        protected override List<Tuple<object[], object[], bool>> ReadRecords(DataTable table, List<SolverenRange> cells)
        {
            return AreaRecords(table, cells);
        }
    }
}
