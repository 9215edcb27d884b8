/*
 * Collects the pieces of a query as the user builds it and turns them into one SQL text. The
 * pieces are four select lists named Vertical, Horizontal, Output and DrillDown, a list of WHERE
 * conditions, the tables in FROM, the joins between them, and the DISTINCT, GROUP BY and ORDER BY
 * settings. The three-argument AddSelectPart and AddWherePart register the owning table in FROM.
 * The remove methods call CleanTables, which drops any table that no select part, condition or
 * join still mentions. GetQueryAsString reads all of this state in a fixed order (SELECT, FROM
 * with joins, WHERE, GROUP BY, ORDER BY) and quotes identifiers with the connection's left and
 * right identifier strings. The GROUP BY flag changes only in SetGrouping, so callers must run it
 * after editing select parts for the text to match them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LanteNor.Classes
{
    /// <summary>
    /// Tables are matched by their TableName and TableAlias pair throughout. Select parts are
    /// matched by ColumnAlias when added or removed, and by id when replaced.
    /// </summary>
    public class SimpleQuery
    {
        /// <summary>
        /// Select parts for the Vertical position. All four select lists feed the SELECT clause in
        /// the order Vertical, Horizontal, Output, DrillDown, and within each list in list order.
        /// </summary>
        private readonly List<SimpleQueryBuilderObject> _simpleQueryVerticalSelectParts = new List<SimpleQueryBuilderObject>();

        private readonly List<SimpleQueryBuilderObject> _simpleQueryHorizontalSelectParts = new List<SimpleQueryBuilderObject>();

        private readonly List<SimpleQueryBuilderObject> _simpleQueryOutputSelectParts = new List<SimpleQueryBuilderObject>();

        private readonly List<SimpleQueryBuilderObject> _simpleQueryDrillDownSelectParts = new List<SimpleQueryBuilderObject>();

        /// <summary>
        /// WHERE conditions, including parenthesis entries. They are rendered strictly in list
        /// order, so moveItem with "Conditions" changes the logic of the WHERE clause.
        /// </summary>
        private readonly List<SimpleQueryBuilderObject> _simpleQueryConditions = new List<SimpleQueryBuilderObject>();

        /// <summary>
        /// Tables written in FROM. Each entry carries only TableName and TableAlias as far as this
        /// class uses it. The first table in the list is the one used when there are no joins.
        /// </summary>
        private readonly List<SimpleQueryBuilderObject> _fromTables = new List<SimpleQueryBuilderObject>();

        /// <summary>
        /// Joins. TableDefinition holds the left table, the join keyword text and the right table.
        /// Columns holds the pairs of columns to compare in ON.
        /// </summary>
        private readonly List<SimpleJoin> _joins = new List<SimpleJoin>();

        private bool _isDistinct;

        /// <summary>
        /// Raw text appended after the rest of the query. An empty string means no ORDER BY part is
        /// written.
        /// </summary>
        private string _orderBy = "";

        /// <summary>
        /// Set only by SetGrouping. When true, GetQueryAsString writes a GROUP BY clause of every
        /// non-aggregated select column.
        /// </summary>
        private bool _isGrouping;

        /// <summary>
        /// Adds a select part to the list named by position, but only if no part in the four select
        /// lists already uses the same ColumnAlias. Conditions are not checked. Only the exact
        /// strings "Vertical", "Horizontal", "Output" and "DrillDown" place the node. Returns
        /// whether the alias was free.
        /// </summary>
        public bool AddSelectPart(SimpleQueryBuilderObject theNode, string position, SimpleQueryBuilderObject parentNode)
        {
            // Every list is scanned to the end without breaking. The result is the same as
            // stopping at the first clash.
            bool allowed = true;
            foreach (SimpleQueryBuilderObject node in _simpleQueryVerticalSelectParts)
            {
                if (node.ColumnAlias == theNode.ColumnAlias)
                {
                    allowed = false;
                }
            }

            foreach (SimpleQueryBuilderObject node in _simpleQueryHorizontalSelectParts)
            {
                if (node.ColumnAlias == theNode.ColumnAlias)
                {
                    allowed = false;
                }
            }
            foreach (SimpleQueryBuilderObject node in _simpleQueryOutputSelectParts)
            {
                if (node.ColumnAlias == theNode.ColumnAlias)
                {
                    allowed = false;
                }
            }
            foreach (SimpleQueryBuilderObject node in _simpleQueryDrillDownSelectParts)
            {
                if (node.ColumnAlias == theNode.ColumnAlias)
                {
                    allowed = false;
                }
            }
            if (allowed && position == "Vertical")
            {
                _simpleQueryVerticalSelectParts.Add(theNode);
            }

            if (allowed && position == "Horizontal")
            {
                _simpleQueryHorizontalSelectParts.Add(theNode);
            }

            if (allowed && position == "Output")
            {
                _simpleQueryOutputSelectParts.Add(theNode);
            }
            if (allowed && position == "DrillDown")
            {
                _simpleQueryDrillDownSelectParts.Add(theNode);
            }
            // The parent table is added to FROM only when the part was accepted. Here it counts as
            // already present when any table has the same TableAlias, whatever its name.
            if (allowed && parentNode != null)
            {
                bool exist = false;
                foreach (SimpleQueryBuilderObject node in _fromTables)
                {
                    if (parentNode.TableAlias == node.TableAlias)
                    {
                        exist = true;
                    }
                }
                if (!exist)
                {
                    _fromTables.Add(parentNode);
                }
            }


            return allowed;
        }

        public bool IsDistinct()
        {
            return _isDistinct;
        }

        /// <summary>
        /// Removes the first part with the same ColumnAlias from each select list and from the
        /// conditions. Then it drops tables that nothing refers to any more.
        /// </summary>
        public void RemoveSelectPart(SimpleQueryBuilderObject removeNode)
        {
            foreach (SimpleQueryBuilderObject node in _simpleQueryVerticalSelectParts)
            {
                if (node.ColumnAlias == removeNode.ColumnAlias)
                {
                    _simpleQueryVerticalSelectParts.Remove(node);
                    // The break is needed because changing a List while a foreach walks it makes
                    // the next step of the loop throw InvalidOperationException. Because of it, at
                    // most one match per list is removed.
                    break;
                }
            }
            foreach (SimpleQueryBuilderObject node in _simpleQueryHorizontalSelectParts)
            {
                if (node.ColumnAlias == removeNode.ColumnAlias)
                {
                    _simpleQueryHorizontalSelectParts.Remove(node);
                    break;
                }
            }
            foreach (SimpleQueryBuilderObject node in _simpleQueryOutputSelectParts)
            {
                if (node.ColumnAlias == removeNode.ColumnAlias)
                {
                    _simpleQueryOutputSelectParts.Remove(node);
                    break;
                }
            }
            foreach (SimpleQueryBuilderObject node in _simpleQueryDrillDownSelectParts)
            {
                if (node.ColumnAlias == removeNode.ColumnAlias)
                {
                    _simpleQueryDrillDownSelectParts.Remove(node);
                    break;
                }
            }
            foreach (SimpleQueryBuilderObject node in _simpleQueryConditions)
            {
                if (node.ColumnAlias == removeNode.ColumnAlias)
                {
                    _simpleQueryConditions.Remove(node);
                    break;
                }
            }
            // Must run after the removals, so that a table whose last column was just removed no
            // longer counts as used.
            CleanTables();
        }

        /// <summary>
        /// Appends a condition at the end, so it becomes the last line of the WHERE clause.
        /// Conditions are not checked for duplicates. The table is added only when no FROM entry
        /// has both the same name and the same alias; a null table skips this step.
        /// </summary>
        public void AddWherePart(SimpleQueryBuilderObject addWhere, SimpleQueryBuilderObject addTable)
        {
            if (addTable != null)
            {
                bool exists = false;
                foreach (SimpleQueryBuilderObject node in _fromTables)
                {
                    if (node.TableName == addTable.TableName && node.TableAlias == addTable.TableAlias)
                    {
                        exists = true;
                    }
                }
                if (!exists)
                {
                    _fromTables.Add(addTable);
                }
            }

            _simpleQueryConditions.Add(addWhere);
        }

        /// <summary>
        /// Finds the condition with == and not by ColumnAlias, so the very instance the caller
        /// holds must be passed. Then unused tables are cleaned.
        /// </summary>
        public void RemoveWherePart(SimpleQueryBuilderObject removeNode)
        {
            foreach (SimpleQueryBuilderObject node in _simpleQueryConditions)
            {
                if (node == removeNode)
                {
                    _simpleQueryConditions.Remove(node);
                    break;
                }
            }
            CleanTables();
        }

        /// <summary>
        /// Replaces every condition whose id equals the old one's. The new object's table is not
        /// added to FROM, and CleanTables is not called.
        /// </summary>
        public void ReplaceWherePart(SimpleQueryBuilderObject old, SimpleQueryBuilderObject news)
        {
            for (int i = 0; i < _simpleQueryConditions.Count; i++)
            {
                if (_simpleQueryConditions[i].id == old.id)
                {
                    _simpleQueryConditions[i] = news;
                }
            }
        }
        /// <summary>
        /// Replaces only the first part with a matching id, searching Vertical, then Horizontal,
        /// Output and DrillDown. No alias check is made and FROM is left as it is.
        /// </summary>
        public void ReplaceSelectPart(SimpleQueryBuilderObject old, SimpleQueryBuilderObject news)
        {
            for (int i = 0; i < _simpleQueryVerticalSelectParts.Count; i++)
            {
                if (_simpleQueryVerticalSelectParts[i].id == old.id)
                {
                    _simpleQueryVerticalSelectParts[i] = news;
                    return;
                }
            }
            for (int i = 0; i < _simpleQueryHorizontalSelectParts.Count; i++)
            {
                if (_simpleQueryHorizontalSelectParts[i].id == old.id)
                {
                    _simpleQueryHorizontalSelectParts[i] = news;
                    return;
                }
            }
            for (int i = 0; i < _simpleQueryOutputSelectParts.Count; i++)
            {
                if (_simpleQueryOutputSelectParts[i].id == old.id)
                {
                    _simpleQueryOutputSelectParts[i] = news;
                    return;
                }
            }
            for (int i = 0; i < _simpleQueryDrillDownSelectParts.Count; i++)
            {
                if (_simpleQueryDrillDownSelectParts[i].id == old.id)
                {
                    _simpleQueryDrillDownSelectParts[i] = news;
                    return;
                }
            }
        }
        /// <summary>
        /// A table stays while any select part, condition, or either side of any join has both its
        /// name and its alias. Example: with tables Orders o and Customer c, and no join naming c,
        /// removing the last c column leaves only o.
        /// </summary>
        public void CleanTables()
        {
            // Tables to drop are collected first and removed after the loop, because removing from
            // _fromTables inside its own foreach would throw.
            List<SimpleQueryBuilderObject> tablesToRemove = new List<SimpleQueryBuilderObject>();
            foreach (SimpleQueryBuilderObject node in _fromTables)
            {
                bool remove = true;
                foreach (SimpleQueryBuilderObject item in _simpleQueryVerticalSelectParts)
                {
                    if (item.TableName == node.TableName && item.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                }
                foreach (SimpleQueryBuilderObject item in _simpleQueryHorizontalSelectParts)
                {
                    if (item.TableName == node.TableName && item.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                }
                foreach (SimpleQueryBuilderObject item in _simpleQueryOutputSelectParts)
                {
                    if (item.TableName == node.TableName && item.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                }
                foreach (SimpleQueryBuilderObject item in _simpleQueryDrillDownSelectParts)
                {
                    if (item.TableName == node.TableName && item.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                }
                foreach (SimpleQueryBuilderObject item in _simpleQueryConditions)
                {
                    if (item.TableName == node.TableName && item.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                }
                foreach (SimpleJoin item in _joins)
                {
                    if (item.TableDefinition.Item1.TableName == node.TableName && item.TableDefinition.Item1.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                    if (item.TableDefinition.Item3.TableName == node.TableName && item.TableDefinition.Item3.TableAlias == node.TableAlias)
                    {
                        remove = false;
                    }
                }
                if (remove)
                {
                    tablesToRemove.Add(node);
                }
            }
            foreach (SimpleQueryBuilderObject sqbo in tablesToRemove)
            {
                _fromTables.Remove(sqbo);
            }
        }
        /// <summary>
        /// Builds the full SQL text from the current state. It throws ArgumentException "Missing
        /// Joins!" when joins exist but some table appears in none of them, or when there are no
        /// joins and more than one table. With no tables and no joins, reading _fromTables[0]
        /// throws.
        /// </summary>
        public string GetQueryAsString(SolverenConnection conn)
        {
            StringBuilder queryAsStrB = new StringBuilder();

            queryAsStrB.Append("SELECT ");

            if (_isDistinct)
            {
                queryAsStrB.Append("DISTINCT ");
            }

            bool first = true;

            // This same combined list drives the GROUP BY clause later, so both clauses see the
            // columns in the same order.
            List<SimpleQueryBuilderObject> queryPartCollection = new List<SimpleQueryBuilderObject>();
            queryPartCollection.AddRange(_simpleQueryVerticalSelectParts);
            queryPartCollection.AddRange(_simpleQueryHorizontalSelectParts);
            queryPartCollection.AddRange(_simpleQueryOutputSelectParts);
            queryPartCollection.AddRange(_simpleQueryDrillDownSelectParts);

            foreach (SimpleQueryBuilderObject sqbo in queryPartCollection)
            {
                // Each column goes on its own line, and every column after the first starts with
                // ", ".
                if (first)
                {
                    first = false;
                    queryAsStrB.AppendLine();
                }
                else
                {
                    queryAsStrB.Append(", ");
                }
                // A broken part is written as its raw, trimmed expression, with no quoting, alias
                // or grouping.
                if (sqbo.Broken)
                {
                    queryAsStrB.Append(sqbo.BrokenExpression.Trim());
                    queryAsStrB.AppendLine();
                }
                else
                {
                    // A grouping name wraps the column as a function call. Example: Grouping
                    // "SUM", alias o, column Amount, ColumnAlias Total, with [ and ] as
                    // identifiers gives SUM([o].[Amount]) 'Total'.
                    if (sqbo.Grouping != "")
                    {
                        queryAsStrB.Append(sqbo.Grouping);
                        queryAsStrB.Append("(");
                    }
                    queryAsStrB.Append(conn.LeftIdentifier);
                    // The alias is used when it is set and differs from the table name. Otherwise
                    // the table name qualifies the column.
                    if (!string.IsNullOrEmpty(sqbo.TableAlias) && sqbo.TableAlias != sqbo.TableName)
                        queryAsStrB.Append(sqbo.TableAlias);
                    else
                    {
                        queryAsStrB.Append(sqbo.TableName);
                    }
                    queryAsStrB.Append(conn.RightIdentifier);

                    queryAsStrB.Append(".");
                    queryAsStrB.Append(conn.LeftIdentifier);
                    queryAsStrB.Append(sqbo.ColumnName);
                    queryAsStrB.Append(conn.RightIdentifier);

                    if (sqbo.Grouping != "")
                    {
                        // SUBSTRING also takes start and length. Example: start 1, length 3 gives
                        // SUBSTRING([o].[Code], 1, 3) 'Code'.
                        if (sqbo.Grouping == "SUBSTRING")
                        {
                            queryAsStrB.Append(", ");
                            queryAsStrB.Append(sqbo.SubselectStart);
                            queryAsStrB.Append(", ");
                            queryAsStrB.Append(sqbo.SubselectLength);
                        }

                        // With a grouping, the column alias is always written in single quotes,
                        // even when it equals the column name.
                        queryAsStrB.Append(") ");
                        queryAsStrB.Append("'");
                        queryAsStrB.Append(sqbo.ColumnAlias);
                        queryAsStrB.Append("'");
                    }
                    // Without a grouping, the alias is written only when it differs from the
                    // column name. Example: Amount named Total gives [o].[Amount] 'Total'.
                    if (sqbo.ColumnName != sqbo.ColumnAlias && sqbo.Grouping == "")
                    {
                        queryAsStrB.Append(" '");
                        queryAsStrB.Append(sqbo.ColumnAlias);
                        queryAsStrB.Append("'");
                    }
                    queryAsStrB.AppendLine();
                }
            }
            queryAsStrB.Append("FROM");
            queryAsStrB.AppendLine();
            if (HasJoins())
            {
                // Before anything is written, each FROM table must be the left or right side of at
                // least one join.
                foreach (SimpleQueryBuilderObject sqbo in _fromTables)
                {
                    bool exists = false;
                    foreach (SimpleJoin join in _joins)
                    {
                        if ((sqbo.TableName == join.TableDefinition.Item1.TableName && sqbo.TableAlias == join.TableDefinition.Item1.TableAlias)
                            || (sqbo.TableName == join.TableDefinition.Item3.TableName && sqbo.TableAlias == join.TableDefinition.Item3.TableAlias))
                        {
                            exists = true;
                        }
                    }
                    if (!exists)
                    {
                        throw new System.ArgumentException("Missing Joins!");
                    }
                }

                //create values
                int[] outerJoinCounts = new int[_fromTables.Count];
                for (int i = 0; i < _fromTables.Count; i++)
                {
                    outerJoinCounts[i] = 0;
                    foreach (SimpleJoin join in _joins)
                    {
                        if (_fromTables[i].TableName == join.TableDefinition.Item3.TableName
                                && _fromTables[i].TableAlias == join.TableDefinition.Item3.TableAlias)
                        {
                            if (join.TableDefinition.Item2.ToUpper() == "LEFT JOIN" || join.TableDefinition.Item2.ToUpper() == "RIGHT JOIN")
                            {
                                outerJoinCounts[i]++;
                            }
                        }
                    }
                }
                // The first table with the lowest count becomes the starting table. Example:
                // tables [c, o] with o LEFT JOIN c give counts [1, 0], so the query starts FROM o.
                int index = System.Array.IndexOf(outerJoinCounts, outerJoinCounts.Min());

                // handledTables marks the tables already written into FROM, and added marks the
                // joins already written. The loop below uses both to decide what can be appended
                // next.
                bool[] handledTables = new bool[_fromTables.Count];
                bool[] added = new bool[_joins.Count];

                queryAsStrB.Append(conn.LeftIdentifier);
                queryAsStrB.Append(_fromTables[index].TableName);
                queryAsStrB.Append(conn.RightIdentifier);

                if (_fromTables[index].TableName != _fromTables[index].TableAlias)
                {
                    queryAsStrB.Append(" ");
                    queryAsStrB.Append(conn.LeftIdentifier);
                    queryAsStrB.Append(_fromTables[index].TableAlias);
                    queryAsStrB.Append(conn.RightIdentifier);
                }

                // index never changes in the loop. The first pass writes the joins that touch the
                // starting table; later passes take the else branch.
                while (!handledTables.All(x => x) && !added.All(y => y))
                {
                    if (!handledTables[index])
                    {
                        // Each join with the starting table on its left side is written as the
                        // keyword and the right table. Its ON part compares the left alias's Item1
                        // column with the right alias's Item2 column.
                        for (int k = 0; k < _joins.Count; k++)
                        {
                            if (_joins[k].TableDefinition.Item1.TableName == _fromTables[index].TableName
                                && _joins[k].TableDefinition.Item1.TableAlias == _fromTables[index].TableAlias)
                            {
                                queryAsStrB.Append(" ");
                                queryAsStrB.Append(_joins[k].TableDefinition.Item2);
                                queryAsStrB.Append(" ");
                                queryAsStrB.Append(conn.LeftIdentifier);
                                queryAsStrB.Append(_joins[k].TableDefinition.Item3.TableName);
                                queryAsStrB.Append(conn.RightIdentifier);
                                if (_joins[k].TableDefinition.Item3.TableName != _joins[k].TableDefinition.Item3.TableAlias)
                                {
                                    queryAsStrB.Append(" ");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item3.TableAlias);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                }
                                queryAsStrB.AppendLine();

                                queryAsStrB.Append("ON");
                                bool first2 = true;
                                // Multiple column pairs in one join are joined with AND, each on
                                // its own line.
                                foreach (Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject> columns in _joins[k].Columns)
                                {
                                    if (!first2)
                                    {
                                        queryAsStrB.AppendLine();
                                        queryAsStrB.Append("AND");
                                    }
                                    else
                                    {
                                        first2 = false;
                                    }
                                    queryAsStrB.Append(" ");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    // ON always qualifies by TableAlias, even where FROM wrote
                                    // only the table name because name and alias are equal.
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item1.TableAlias);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.Append(".");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(columns.Item1.ColumnName);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.Append(" = ");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item3.TableAlias);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.Append(".");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(columns.Item2.ColumnName);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.AppendLine();
                                }
                                // The table just joined in is marked as handled. Joins from it can
                                // then be attached in later passes.
                                for (int m = 0; m < _fromTables.Count; m++)
                                {
                                    if (_fromTables[m].TableName == _joins[k].TableDefinition.Item3.TableName
                                        && _fromTables[m].TableAlias == _joins[k].TableDefinition.Item3.TableAlias)
                                    {
                                        handledTables[m] = true;
                                    }
                                }
                                added[k] = true;
                            }
                            // A join with the starting table on its right side is written the
                            // other way round: the keyword followed by the left table. For each
                            // side of ON, the column whose TableAlias matches that side is chosen.
                            if (_joins[k].TableDefinition.Item3.TableName == _fromTables[index].TableName
                                && _joins[k].TableDefinition.Item3.TableAlias == _fromTables[index].TableAlias)
                            {
                                queryAsStrB.Append(" ");
                                queryAsStrB.Append(_joins[k].TableDefinition.Item2);
                                queryAsStrB.Append(" ");
                                queryAsStrB.Append(" ");
                                queryAsStrB.Append(conn.LeftIdentifier);
                                queryAsStrB.Append(_joins[k].TableDefinition.Item1.TableName);
                                queryAsStrB.Append(conn.RightIdentifier);
                                if (_joins[k].TableDefinition.Item1.TableName != _joins[k].TableDefinition.Item1.TableAlias)
                                {
                                    queryAsStrB.Append(" ");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item1.TableAlias);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                }
                                queryAsStrB.AppendLine();

                                queryAsStrB.Append("ON");
                                bool first2 = true;
                                foreach (Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject> columns in _joins[k].Columns)
                                {
                                    if (!first2)
                                    {
                                        queryAsStrB.AppendLine();
                                        queryAsStrB.Append("AND");
                                    }
                                    else
                                    {
                                        first2 = false;
                                    }
                                    queryAsStrB.Append(" ");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item3.TableAlias);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.Append(".");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item3.TableAlias == columns.Item1.TableAlias ? columns.Item1.ColumnName : columns.Item2.ColumnName);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.Append(" = ");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item1.TableAlias);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.Append(".");
                                    queryAsStrB.Append(conn.LeftIdentifier);
                                    queryAsStrB.Append(_joins[k].TableDefinition.Item1.TableAlias == columns.Item2.TableAlias ? columns.Item2.ColumnName : columns.Item1.ColumnName);
                                    queryAsStrB.Append(conn.RightIdentifier);
                                    queryAsStrB.AppendLine();
                                }
                                for (int m = 0; m < _fromTables.Count; m++)
                                {
                                    if (_fromTables[m].TableName == _joins[k].TableDefinition.Item1.TableName
                                        && _fromTables[m].TableAlias == _joins[k].TableDefinition.Item1.TableAlias)
                                    {
                                        handledTables[m] = true;
                                    }
                                }
                                added[k] = true;
                            }
                        }
                        // Marking the starting table only after all joins were scanned sends every
                        // later pass into the else branch.
                        handledTables[index] = true;
                    }
                    else
                    {
                        // Each pass appends every unwritten join that touches a table already in
                        // FROM. Tables marked in this pass count at once for the joins after them.
                        for (int x = 0; x < _joins.Count; x++)
                        {
                            if (!added[x])
                            {
                                bool definingTableHandled = false;
                                bool joinedTableHandled = false;
                                for (int y = 0; y < _fromTables.Count; y++)
                                {
                                    if (_fromTables[y].TableName == _joins[x].TableDefinition.Item1.TableName
                                        && _fromTables[y].TableAlias == _joins[x].TableDefinition.Item1.TableAlias
                                        && handledTables[y])
                                    {
                                        definingTableHandled = true;
                                    }
                                    if (_fromTables[y].TableName == _joins[x].TableDefinition.Item3.TableName
                                        && _fromTables[y].TableAlias == _joins[x].TableDefinition.Item3.TableAlias
                                        && handledTables[y])
                                    {
                                        joinedTableHandled = true;
                                    }
                                }

                                // A join whose two sides are both still unwritten waits for a
                                // later pass. Example: joins o-c and c-a with start o; pass one
                                // writes o-c and marks c, and pass two finds c handled and writes
                                // a.
                                if (definingTableHandled || joinedTableHandled)
                                {
                                    queryAsStrB.Append(" ");
                                    queryAsStrB.Append(_joins[x].TableDefinition.Item2);
                                    queryAsStrB.Append(" ");
                                    queryAsStrB.Append(conn.LeftIdentifier);

                                    // Only the side not yet in FROM is named. When the defining
                                    // (left) side is handled, the joined (right) table is written.
                                    if (!definingTableHandled)
                                    {
                                        queryAsStrB.Append(_joins[x].TableDefinition.Item1.TableName);
                                        queryAsStrB.Append(conn.RightIdentifier);
                                        if (_joins[x].TableDefinition.Item1.TableName != _joins[x].TableDefinition.Item1.TableAlias)
                                        {
                                            queryAsStrB.Append(" ");
                                            queryAsStrB.Append(conn.LeftIdentifier);
                                            queryAsStrB.Append(_joins[x].TableDefinition.Item1.TableAlias);
                                            queryAsStrB.Append(conn.RightIdentifier);
                                        }

                                        for (int m = 0; m < _fromTables.Count; m++)
                                        {
                                            if (_fromTables[m].TableName == _joins[x].TableDefinition.Item1.TableName
                                                && _fromTables[m].TableAlias == _joins[x].TableDefinition.Item1.TableAlias)
                                            {
                                                handledTables[m] = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        queryAsStrB.Append(_joins[x].TableDefinition.Item3.TableName);
                                        queryAsStrB.Append(conn.RightIdentifier);
                                        if (_joins[x].TableDefinition.Item3.TableName != _joins[x].TableDefinition.Item3.TableAlias)
                                        {
                                            queryAsStrB.Append(" ");
                                            queryAsStrB.Append(conn.LeftIdentifier);
                                            queryAsStrB.Append(_joins[x].TableDefinition.Item3.TableAlias);
                                            queryAsStrB.Append(conn.RightIdentifier);
                                        }

                                        for (int m = 0; m < _fromTables.Count; m++)
                                        {
                                            if (_fromTables[m].TableName == _joins[x].TableDefinition.Item3.TableName
                                                && _fromTables[m].TableAlias == _joins[x].TableDefinition.Item3.TableAlias)
                                            {
                                                handledTables[m] = true;
                                            }
                                        }
                                    }
                                    queryAsStrB.AppendLine();

                                    queryAsStrB.Append("ON");
                                    bool first2 = true;
                                    // Each side of ON picks the column whose TableAlias matches
                                    // that side, so the order inside a column pair does not matter
                                    // here.
                                    foreach (Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject> columns in _joins[x].Columns)
                                    {
                                        if (!first2)
                                        {
                                            queryAsStrB.AppendLine();
                                            queryAsStrB.Append("AND");
                                        }
                                        else
                                        {
                                            first2 = false;
                                        }
                                        queryAsStrB.Append(" ");
                                        queryAsStrB.Append(conn.LeftIdentifier);
                                        queryAsStrB.Append(_joins[x].TableDefinition.Item3.TableAlias);
                                        queryAsStrB.Append(conn.RightIdentifier);
                                        queryAsStrB.Append(".");
                                        queryAsStrB.Append(conn.LeftIdentifier);
                                        queryAsStrB.Append(_joins[x].TableDefinition.Item3.TableAlias == columns.Item2.TableAlias ? columns.Item2.ColumnName : columns.Item1.ColumnName);
                                        queryAsStrB.Append(conn.RightIdentifier);
                                        queryAsStrB.Append(" = ");
                                        queryAsStrB.Append(conn.LeftIdentifier);
                                        queryAsStrB.Append(_joins[x].TableDefinition.Item1.TableAlias);
                                        queryAsStrB.Append(conn.RightIdentifier);
                                        queryAsStrB.Append(".");
                                        queryAsStrB.Append(conn.LeftIdentifier);
                                        queryAsStrB.Append(_joins[x].TableDefinition.Item1.TableAlias == columns.Item1.TableAlias ? columns.Item1.ColumnName : columns.Item2.ColumnName);
                                        queryAsStrB.Append(conn.RightIdentifier);
                                        queryAsStrB.AppendLine();
                                    }
                                    added[x] = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without joins only a single table is allowed; it is written with its alias when
                // the two differ.
                if (_fromTables.Count > 1)
                {
                    throw new System.ArgumentException("Missing Joins!");
                }
                queryAsStrB.Append(conn.LeftIdentifier);
                queryAsStrB.Append(_fromTables[0].TableName);
                queryAsStrB.Append(conn.RightIdentifier);
                if (_fromTables[0].TableName != _fromTables[0].TableAlias)
                {
                    queryAsStrB.Append(" ");
                    queryAsStrB.Append(conn.LeftIdentifier);
                    queryAsStrB.Append(_fromTables[0].TableAlias);
                    queryAsStrB.Append(conn.RightIdentifier);
                }
            }

            // Conditions are written in list order. Every normal condition starts a new line, and
            // its ConditionOperator goes in front unless it is the first, or directly follows a
            // parenthesis other than ")". Example: [A, "(", B, ")"] gives WHERE, A, " (", then B
            // with no operator, then " )".
            if (_simpleQueryConditions.Count > 0)
            {
                bool firstCondition = true;
                bool last = false;
                queryAsStrB.AppendLine();
                queryAsStrB.Append("WHERE");
                foreach (SimpleQueryBuilderObject sqbo in _simpleQueryConditions)
                {
                    // Parenthesis entries stay on the current line and never get an operator in
                    // front.
                    if (!sqbo.WhereConditionIsParenthesis)
                    {
                        queryAsStrB.AppendLine();
                    }

                    if (!firstCondition && !sqbo.WhereConditionIsParenthesis)
                    {
                        if (!last)
                            queryAsStrB.Append(sqbo.ConditionOperator + " ");
                    }
                    else
                    {
                        firstCondition = false;
                    }
                    // A broken condition is written as its raw expression and does not reset last.
                    if (sqbo.Broken)
                    {
                        queryAsStrB.Append(sqbo.BrokenExpression);
                    }
                    else if (sqbo.WhereConditionIsParenthesis)
                    {
                        queryAsStrB.Append(" ");
                        queryAsStrB.Append(sqbo.WhereConditionParenthesis);
                        // After any parenthesis text other than ")", the next condition is written
                        // without an operator. The flag is cleared only when a condition goes
                        // through the comparison path below.
                        if (sqbo.WhereConditionParenthesis != ")")
                        {
                            last = true;
                        }
                    }
                    else if (sqbo.Function1 != null && sqbo.Function1.FunctionName.Equals("SolverenInPermission"))
                    {
                        queryAsStrB.Append(" ");
                        queryAsStrB.Append("\"&");
                        queryAsStrB.Append(sqbo.Function1.ToSolverenString("").Substring(1));
                        queryAsStrB.Append("&\"");
                    }
                    else
                    {
                        if (sqbo.TableAlias != sqbo.TableName && !string.IsNullOrEmpty(sqbo.TableAlias))
                        {
                            queryAsStrB.Append(conn.LeftIdentifier);
                            queryAsStrB.Append(sqbo.TableAlias);
                            queryAsStrB.Append(conn.RightIdentifier);
                            queryAsStrB.Append(".");
                        }
                        else
                        {
                            queryAsStrB.Append(conn.LeftIdentifier);
                            queryAsStrB.Append(sqbo.TableName);
                            queryAsStrB.Append(conn.RightIdentifier);
                            queryAsStrB.Append(".");
                        }
                        queryAsStrB.Append(conn.LeftIdentifier);
                        queryAsStrB.Append(sqbo.ColumnName);
                        queryAsStrB.Append(conn.RightIdentifier);

                        // Any function other than SolverenFormatValue replaces both operator and
                        // value after the column. SolverenFormatValue, or no function at all,
                        // falls through to the operator path.
                        if (sqbo.Function1 != null && !sqbo.Function1.FunctionName.Equals("SolverenFormatValue"))
                        {
                            queryAsStrB.Append(" ");
                            queryAsStrB.Append("\"&");
                            queryAsStrB.Append(sqbo.Function1.ToSolverenString("").Substring(1));
                            queryAsStrB.Append("&\"");
                        }
                        else
                        {
                            queryAsStrB.Append(" ");
                            queryAsStrB.Append(sqbo.WhereType);
                            queryAsStrB.Append(" ");
                            // For IN, the single value text is wrapped in parentheses, so
                            // WhereText1 must hold the whole list.
                            if (sqbo.WhereType.ToUpper().Trim() == "IN")
                            {
                                queryAsStrB.Append("(");
                            }
                            // A value is written only for IN, =, >=, <= and BETWEEN. Any other
                            // WhereType is written with nothing after the operator.
                            if (sqbo.WhereType.ToUpper().Trim() == "IN" || sqbo.WhereType.Trim() == "=" || sqbo.WhereType.Trim() == ">="
                                || sqbo.WhereType.Trim() == "<=" || sqbo.WhereType.ToUpper().Trim() == "BETWEEN")
                            {
                                // A first function takes the place of the literal value, wrapped
                                // in "& and &" and followed by a line break.
                                if (sqbo.Function1 != null)
                                {
                                    queryAsStrB.Append("\"&");
                                    queryAsStrB.Append(sqbo.Function1.ToSolverenString("").Substring(1));
                                    queryAsStrB.Append("&\"");
                                    queryAsStrB.AppendLine();
                                }
                                else
                                {
                                    // Values for non-numeric columns are put in single quotes. A
                                    // cell reference is also wrapped in "& and &". Example: text
                                    // column and cell ref A1 gives '"&A1&"', and a numeric column
                                    // gives "&A1&".
                                    if (!sqbo.IsNumericColumn)
                                    {
                                        queryAsStrB.Append("'");
                                    }
                                    if (sqbo.WhereCondition1CellRef)
                                    {
                                        queryAsStrB.Append("\"&");
                                    }
                                    queryAsStrB.Append(sqbo.WhereText1);
                                    if (sqbo.WhereCondition1CellRef)
                                    {
                                        queryAsStrB.Append("&\"");
                                    }
                                    if (!sqbo.IsNumericColumn)
                                    {
                                        queryAsStrB.Append("'");
                                    }
                                }
                            }
                            // BETWEEN adds " AND " and a second value, built by the same rules
                            // from Function2 or WhereText2.
                            if (sqbo.WhereType.ToUpper().Trim() == "BETWEEN")
                            {
                                queryAsStrB.Append(" AND ");
                                if (sqbo.Function2 != null)
                                {
                                    queryAsStrB.Append("\"&");
                                    queryAsStrB.Append(sqbo.Function2.ToSolverenString("").Substring(1));
                                    queryAsStrB.Append("&\"");
                                }
                                else
                                {
                                    if (!sqbo.IsNumericColumn)
                                    {
                                        queryAsStrB.Append("'");
                                    }
                                    if (sqbo.WhereCondition2CellRef)
                                    {
                                        queryAsStrB.Append("\"&");
                                    }
                                    queryAsStrB.Append(sqbo.WhereText2);
                                    if (sqbo.WhereCondition2CellRef)
                                    {
                                        queryAsStrB.Append("&\"");
                                    }
                                    if (!sqbo.IsNumericColumn)
                                    {
                                        queryAsStrB.Append("'");
                                    }
                                }
                            }
                            if (sqbo.WhereType.ToUpper().Trim() == "IN")
                            {
                                queryAsStrB.Append(")");
                            }
                            queryAsStrB.Append(" ");
                            last = false;
                        }
                    }
                }
            }

            // Lists each select column without a grouping once, keyed by alias and column name and
            // in select order. Example: o.Region, SUM(o.Amount) and o.Region again give GROUP BY
            // [o].[Region]. Parts with SUBSTRING have a grouping too, so they are left out.
            if (_isGrouping)
            {
                bool firstGroup = true;
                queryAsStrB.AppendLine();
                queryAsStrB.Append("GROUP BY ");
                List<string> groupedColumns = new List<string>();
                foreach (SimpleQueryBuilderObject sqbo in queryPartCollection)
                {
                    if (string.IsNullOrEmpty(sqbo.Grouping) && !groupedColumns.Contains(sqbo.TableAlias + ":" + sqbo.ColumnName))
                    {
                        if (firstGroup)
                        {
                            firstGroup = false;
                        }
                        else
                        {
                            queryAsStrB.Append(", ");
                        }
                        // Unlike SELECT, GROUP BY always qualifies by TableAlias and never falls
                        // back to the table name.
                        queryAsStrB.Append(conn.LeftIdentifier);
                        queryAsStrB.Append(sqbo.TableAlias);
                        queryAsStrB.Append(conn.RightIdentifier);
                        queryAsStrB.Append(".");
                        queryAsStrB.Append(conn.LeftIdentifier);
                        queryAsStrB.Append(sqbo.ColumnName);
                        queryAsStrB.Append(conn.RightIdentifier);
                        queryAsStrB.Append(" ");
                        groupedColumns.Add(sqbo.TableAlias + ":" + sqbo.ColumnName);
                    }
                }
            }
            // The stored text is appended as it is after a line break, so it has to carry its own
            // keyword.
            if (_orderBy != "")
            {
                queryAsStrB.AppendLine();
                queryAsStrB.Append(_orderBy);
            }
            // Only a dot inside one identifier, as in a table name with its schema, splits it into two.
            return Regex.Replace(queryAsStrB.ToString(), Regex.Escape(conn.LeftIdentifier) + "[^'\r\n]*?" + Regex.Escape(conn.RightIdentifier),
                identifier => identifier.Value.Replace(".", conn.RightIdentifier + "." + conn.LeftIdentifier));
        }
        /// <summary>
        /// Moves an item inside the list named by list; an unknown name changes nothing. newIndex
        /// counts positions after the removal. Example: [A, B, C] moved from 0 to 2 gives [B, C,
        /// A]. Out-of-range indices throw.
        /// </summary>
        public void moveItem(string list, int oldIndex, int newIndex)
        {
            if (list == "DrillDown")
            {
                SimpleQueryBuilderObject addItem = _simpleQueryDrillDownSelectParts[oldIndex];
                _simpleQueryDrillDownSelectParts.RemoveAt(oldIndex);
                _simpleQueryDrillDownSelectParts.Insert(newIndex, addItem);
            }

            if (list == "Output")
            {
                SimpleQueryBuilderObject addItem = _simpleQueryOutputSelectParts[oldIndex];
                _simpleQueryOutputSelectParts.RemoveAt(oldIndex);
                _simpleQueryOutputSelectParts.Insert(newIndex, addItem);
            }

            if (list == "Conditions")
            {
                SimpleQueryBuilderObject addItem = _simpleQueryConditions[oldIndex];
                _simpleQueryConditions.RemoveAt(oldIndex);
                _simpleQueryConditions.Insert(newIndex, addItem);
            }

            if (list == "Vertical")
            {
                SimpleQueryBuilderObject addItem = _simpleQueryVerticalSelectParts[oldIndex];
                _simpleQueryVerticalSelectParts.RemoveAt(oldIndex);
                _simpleQueryVerticalSelectParts.Insert(newIndex, addItem);
            }

            if (list == "Horizontal")
            {
                SimpleQueryBuilderObject addItem = _simpleQueryHorizontalSelectParts[oldIndex];
                _simpleQueryHorizontalSelectParts.RemoveAt(oldIndex);
                _simpleQueryHorizontalSelectParts.Insert(newIndex, addItem);
            }
        }
        /// <summary>
        /// Returns true when any part in the four select lists already has this ColumnAlias. This
        /// is the same test AddSelectPart uses, and conditions are not checked.
        /// </summary>
        public bool DoesSelectAliasNameExist(string aliasName)
        {
            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryVerticalSelectParts)
            {
                if (sqbo.ColumnAlias == aliasName)
                {
                    return true;
                }
            }

            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryHorizontalSelectParts)
            {
                if (sqbo.ColumnAlias == aliasName)
                {
                    return true;
                }
            }

            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryOutputSelectParts)
            {
                if (sqbo.ColumnAlias == aliasName)
                {
                    return true;
                }
            }
            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryDrillDownSelectParts)
            {
                if (sqbo.ColumnAlias == aliasName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets _isGrouping when at least one select part uses MAX, MIN, SUM, AVG or COUNT (any
        /// case) and not every part does. Example: three parts with one SUM gives true; all three
        /// aggregated gives false, so no GROUP BY is written.
        /// </summary>
        public void SetGrouping()
        {
            _isGrouping = false;
            int count = 0;
            int aggregated = 0;
            List<string> groupingList = new List<string> { "MAX", "MIN", "SUM", "AVG", "COUNT" };
            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryVerticalSelectParts)
            {
                count++;
                if (sqbo.Grouping != "" && groupingList.Contains(sqbo.Grouping, System.StringComparer.OrdinalIgnoreCase))
                {
                    aggregated++;
                }
            }
            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryHorizontalSelectParts)
            {
                count++;
                if (sqbo.Grouping != "" && groupingList.Contains(sqbo.Grouping, System.StringComparer.OrdinalIgnoreCase))
                {
                    aggregated++;
                }
            }
            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryOutputSelectParts)
            {
                count++;
                if (sqbo.Grouping != "" && groupingList.Contains(sqbo.Grouping, System.StringComparer.OrdinalIgnoreCase))
                {
                    aggregated++;
                }
            }
            foreach (SimpleQueryBuilderObject sqbo in _simpleQueryDrillDownSelectParts)
            {
                count++;
                if (sqbo.Grouping != "" && groupingList.Contains(sqbo.Grouping, System.StringComparer.OrdinalIgnoreCase))
                {
                    aggregated++;
                }
            }
            // The single & evaluates both sides, which gives the same result as && for these
            // bools.
            if (aggregated > 0 & !(aggregated == count))
            {
                _isGrouping = true;
            }
        }
        /// <summary>
        /// Only sets the flag; GetQueryAsString reads it to write DISTINCT after SELECT.
        /// </summary>
        public void SetDistinct(bool dist)
        {
            _isDistinct = dist;
        }
        /// <summary>
        /// True when FROM holds two or more tables. Without joins, that is the state in which
        /// GetQueryAsString throws.
        /// </summary>
        public bool hasMultipleTables()
        {
            return _fromTables.Count > 1;
        }
        /// <summary>
        /// Returns clones of every FROM table, so a caller editing the result does not change the
        /// query's tables.
        /// </summary>
        public List<SimpleQueryBuilderObject> getTables(SimpleQueryBuilderObject exclude)
        {
            List<SimpleQueryBuilderObject> result = new List<SimpleQueryBuilderObject>();
            foreach (SimpleQueryBuilderObject table in _fromTables)
            {
                result.Add(table.Clone());
            }
            return result;
        }
        /// <summary>
        /// Decides whether GetQueryAsString writes the join chain or the single-table FROM.
        /// </summary>
        public bool HasJoins()
        {
            return (_joins.Count > 0);
        }
        /// <summary>
        /// Removes all joins but leaves the tables. If more than one table remains,
        /// GetQueryAsString then throws until joins are added back.
        /// </summary>
        public void ClearJoins()
        {
            _joins.Clear();
        }
        /// <summary>
        /// Builds a join from a tree node. Its Tag must be the tuple of left table, keyword and
        /// right table, and each child's Tag a pair of columns; any other type throws
        /// InvalidCastException. Neither table is added to FROM here.
        /// </summary>
        public void AddJoin(TreeNode tableNode)
        {
            SimpleJoin newJoin = new SimpleJoin
            {
                TableDefinition = (Tuple<SimpleQueryBuilderObject, string, SimpleQueryBuilderObject>)tableNode.Tag
            };

            foreach (TreeNode n in tableNode.Nodes)
            {
                newJoin.Columns.Add((Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject>)n.Tag);
            }

            _joins.Add(newJoin);
        }
        /// <summary>
        /// Adds a FROM entry for each pair of table name and alias, with no check for duplicates.
        /// </summary>
        public void AddTables(List<Tuple<string, string>> tables)
        {
            foreach (Tuple<string, string> x in tables)
            {
                _fromTables.Add(new SimpleQueryBuilderObject { TableName = x.Item1, TableAlias = x.Item2 });
            }
        }
        /// <summary>
        /// Appends the given join objects as they are, so the caller and this query share them.
        /// </summary>
        public void AddJoins(List<SimpleJoin> joins)
        {
            foreach (SimpleJoin x in joins)
            {
                _joins.Add(x);
            }
        }
        /// <summary>
        /// Places a part straight into the named list. Unlike the three-argument overload, it makes
        /// no alias check and registers no table. An unknown type is ignored.
        /// </summary>
        public void AddSelectPart(SimpleQueryBuilderObject selp, string type)
        {
            switch (type)
            {
                case "Vertical":
                    _simpleQueryVerticalSelectParts.Add(selp);
                    break;
                case "Horizontal":
                    _simpleQueryHorizontalSelectParts.Add(selp);
                    break;
                case "Output":
                    _simpleQueryOutputSelectParts.Add(selp);
                    break;
                case "DrillDown":
                    _simpleQueryDrillDownSelectParts.Add(selp);
                    break;
            }
        }
        /// <summary>
        /// Changes one table's alias everywhere it appears. Select parts, conditions and FROM
        /// tables are updated in place. The table name and the old alias must both match, so
        /// another table with the same alias is left alone.
        /// </summary>
        public void RenameTableAlias(string realTableName, string oldAliasName, string newAliasName)
        {
            foreach (SimpleQueryBuilderObject selp in _simpleQueryVerticalSelectParts)
            {
                if (selp.TableName == realTableName && selp.TableAlias == oldAliasName)
                {
                    selp.TableAlias = newAliasName;
                }
            }
            foreach (SimpleQueryBuilderObject selp in _simpleQueryHorizontalSelectParts)
            {
                if (selp.TableName == realTableName && selp.TableAlias == oldAliasName)
                {
                    selp.TableAlias = newAliasName;
                }
            }
            foreach (SimpleQueryBuilderObject selp in _simpleQueryOutputSelectParts)
            {
                if (selp.TableName == realTableName && selp.TableAlias == oldAliasName)
                {
                    selp.TableAlias = newAliasName;
                }
            }
            foreach (SimpleQueryBuilderObject selp in _simpleQueryDrillDownSelectParts)
            {
                if (selp.TableName == realTableName && selp.TableAlias == oldAliasName)
                {
                    selp.TableAlias = newAliasName;
                }
            }
            foreach (SimpleQueryBuilderObject cdts in _simpleQueryConditions)
            {
                if (cdts.TableName == realTableName && cdts.TableAlias == oldAliasName)
                {
                    cdts.TableAlias = newAliasName;
                }
            }
            foreach (SimpleQueryBuilderObject t in _fromTables)
            {
                if (t.TableName == realTableName && t.TableAlias == oldAliasName)
                {
                    t.TableAlias = newAliasName;
                }
            }
            // Tuple items are read-only, so each join gets a new definition tuple built from
            // clones. After this the join no longer shares these objects with the caller.
            foreach (SimpleJoin j in _joins)
            {
                SimpleQueryBuilderObject first = j.TableDefinition.Item1.Clone();
                SimpleQueryBuilderObject second = j.TableDefinition.Item3.Clone();
                // Both sides are checked on their own, so a join of a table with itself under the
                // same old alias has both sides renamed.
                if (j.TableDefinition.Item1.TableName == realTableName && j.TableDefinition.Item1.TableAlias == oldAliasName)
                {
                    first.TableAlias = newAliasName;
                }
                if (j.TableDefinition.Item3.TableName == realTableName && j.TableDefinition.Item3.TableAlias == oldAliasName)
                {
                    second.TableAlias = newAliasName;
                }
                j.TableDefinition = new Tuple<SimpleQueryBuilderObject, string, SimpleQueryBuilderObject>(first, j.TableDefinition.Item2, second);
                // Each column pair is also rebuilt from clones. The second check reads the pair
                // already replaced by the first, so both columns can change in one step.
                for (int i = 0; i < j.Columns.Count(); i++)
                {
                    if (j.Columns[i].Item1.TableName == realTableName && j.Columns[i].Item1.TableAlias == oldAliasName)
                    {
                        SimpleQueryBuilderObject colO = j.Columns[i].Item1.Clone();
                        colO.TableAlias = newAliasName;
                        j.Columns[i] = new Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject>(colO, j.Columns[i].Item2);
                    }
                    if (j.Columns[i].Item2.TableName == realTableName && j.Columns[i].Item2.TableAlias == oldAliasName)
                    {
                        SimpleQueryBuilderObject colO = j.Columns[i].Item2.Clone();
                        colO.TableAlias = newAliasName;
                        j.Columns[i] = new Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject>(j.Columns[i].Item1, colO);
                    }
                }
            }
        }

        public string GetOrderBy()
        {
            return _orderBy;
        }

        /// <summary>
        /// Stores the text that GetQueryAsString appends at the very end; an empty string turns
        /// ORDER BY off.
        /// </summary>
        public void SetOrderBy(string orderBy)
        {
            _orderBy = orderBy;
        }

        /// <summary>
        /// Returns the live list and not a copy, so changes made through it affect the generated
        /// query.
        /// </summary>
        public List<SimpleJoin> GetJoins()
        {
            return _joins;
        }
    }
}
