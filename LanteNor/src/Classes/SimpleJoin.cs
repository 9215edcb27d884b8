using System;
using System.Collections.Generic;

namespace LanteNor.Classes
{
    /// <summary>
    /// One join of a query: the defining table, the join keyword and the joined table, with the
    /// column pairs of its ON condition.
    /// </summary>
    public class SimpleJoin
    {
        public Tuple<SimpleQueryBuilderObject, string, SimpleQueryBuilderObject> TableDefinition { get; set; }
        public List<Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject>> Columns { get; } = new List<Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject>>();
    }
}
