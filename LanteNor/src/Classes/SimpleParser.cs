/*
 * Breaks the text of a SELECT query into parts that a query builder can use. GetClause cuts out
 * the text of one clause. GetFromTables and GetJoins read tables, aliases and join conditions from
 * the FROM text. GetSelectParts and GetWhereParts turn the select list and the WHERE text into
 * SimpleQueryBuilderObject items. GetFromTables has to run before the other three readers, because
 * its list of (name, alias) pairs is the tables argument they use to tie each column qualifier to
 * a table. Splitting is done with case-insensitive string searches and counts of open brackets,
 * quotes and parentheses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LanteNor.Providers.LantaLioSystems;

namespace LanteNor.Classes
{
    /// <summary>
    /// Keeps no state between calls apart from the two identifier delimiters set in the
    /// constructor, so one instance can parse several queries in turn.
    /// </summary>
    public class SimpleParser
    {
        /// <summary>
        /// Join keywords with their trailing space. GetFromTables and GetJoins try them in this
        /// list order on each pass, not in text order. ParseOnPart takes the first one in this
        /// order that occurs in a part as that part's join type.
        /// </summary>
        private readonly string[] _fromSeparators = new[] { "INNER JOIN ", "LEFT JOIN ", "CROSS JOIN ", "RIGHT JOIN ", "OUTER JOIN " };

        /// <summary>
        /// "&gt;=" and "&lt;=" must be checked before "=" so that "a &gt;= 1" is typed as "&gt;=" with
        /// left part "a", not as "=" with left part "a &gt;". BETWEEN and IN carry spaces so they do
        /// not match inside names.
        /// </summary>
        private readonly string[] _comparisonSeparators = new[] { ">=", "<=", "=", " BETWEEN ", " IN " }; // the order is important

        /// <summary>
        /// Function names recognised at the start of a select item. A match is stripped so the
        /// inner column can be tied to a table, and the name is kept as the item's Grouping. Only a
        /// name written directly before "(" matches, so "MAX (x)" splits on its space and is not
        /// recognised.
        /// </summary>
        private readonly string[] _groupingTypes = new[] { "MAX", "MIN", "SUM", "AVG", "YEAR", "MONTH", "DAY", "LTRIM", "RTRIM", "COUNT", "SUBSTRING" };

        /// <summary>
        /// Clause keywords in the order a SELECT statement lists them. Each has a space on both
        /// sides so it matches only as a whole word, which means a keyword at the very end of the
        /// text, with nothing after it, is not found.
        /// </summary>
        private readonly List<string> _tags = new List<string> { " SELECT ", " FROM ", " WHERE ", " GROUP BY ", " HAVING ", " ORDER BY " };

        /// <summary>
        /// Opening and closing identifier delimiters handed to every SolverenCore.RemoveBrackets
        /// and TrimBrackets call. ParseOnPart strips literal square brackets from column names and
        /// from the joined table's name and alias instead.
        /// </summary>
        private string _leftIdentifier = "";
        private string _rightIdentifier = "";

        public SimpleParser(string leftIdentifier, string rightIdentifier)
        {
            _leftIdentifier = leftIdentifier;
            _rightIdentifier = rightIdentifier;
        }

        /// <summary>
        /// Returns the text between tag and the next clause keyword, or an empty string when tag is
        /// absent. tag is matched as given, including its spaces. For "SELECT a FROM t WHERE x=1"
        /// and " FROM ", the remainder after the tag is "t WHERE x=1". " SELECT " and " FROM " are
        /// not in it, " WHERE " is at index 1, and "t" is returned.
        /// </summary>
        public string GetClause(string query, string tag)
        {
            // A leading space lets " SELECT " match at the very start of the query. Line breaks
            // become spaces so the tags, and later searches for " ON " and " AND ", match across lines.
            query = " " + query.Replace("\n", " ");
            var tagIndex = query.IndexOf(tag, StringComparison.OrdinalIgnoreCase);
            if (tagIndex != -1)
            {
                query = query.Substring(tagIndex + tag.Length);
                var endIndex = query.Length;

                // The keywords are tried in list order, and the first one found anywhere in the
                // remainder ends the clause, even if another keyword appears earlier in the text.
                foreach (var s in _tags)
                    if (query.IndexOf(s, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        endIndex = query.IndexOf(s, StringComparison.OrdinalIgnoreCase);

                        break;
                    }

                // When the remainder starts with a keyword, the whole remainder is returned rather
                // than an empty string.
                if (endIndex != 0)
                    query = query.Substring(0, endIndex);

                return query;
            }

            return "";
        }

        /// <summary>
        /// Returns one (table name, alias) pair per table in the FROM text, using the name as the
        /// alias when none is given. For "Orders o INNER JOIN Customers c ON o.CustId = c.Id", the
        /// first pass splits at INNER JOIN into "Orders o" and "Customers c ON o.CustId = c.Id".
        /// The next pass finds no keyword, and the result is (Orders, o), (Customers, c).
        /// </summary>
        public List<Tuple<string, string>> GetFromTables(string fromClause)
        {
            var result = new List<Tuple<string, string>>();

            var parts = new List<string>();
            var escape = false;
            while (!escape)
            {
                escape = true;

                // Each pass cuts at every join keyword it finds, one keyword after another in list
                // order, and drops the keyword itself. Passes repeat until one finds nothing. A
                // keyword at position 0 is not cut, since there is no table text before it.
                foreach (var separator in _fromSeparators)
                    if (fromClause.IndexOf(separator, StringComparison.OrdinalIgnoreCase) != -1 && fromClause.IndexOf(separator, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // Line breaks are removed here, not turned into spaces, and both pieces
                        // are trimmed.
                        parts.Add(fromClause.Substring(0, fromClause.IndexOf(separator, StringComparison.OrdinalIgnoreCase)).Replace("\n", "").Trim());
                        fromClause = fromClause.Substring(fromClause.IndexOf(separator, StringComparison.OrdinalIgnoreCase) + separator.Length).Replace("\n", "").Trim();

                        escape = false;
                    }
            }

            // What is left after the last cut is the final table part.
            parts.Add(fromClause);

            while (parts.Any())
            {
                var tablePart = parts[0];

                // The join conditions after " ON " are dropped, and only the table reference
                // before them is read. GetJoins reads the conditions.
                if (tablePart.IndexOf(" ON ", StringComparison.OrdinalIgnoreCase) != -1)
                    tablePart = tablePart.Substring(0, tablePart.IndexOf(" ON ", StringComparison.OrdinalIgnoreCase));

                tablePart = tablePart.Trim();
                // Splitting on spaces outside brackets, quotes and parentheses keeps a bracketed
                // name such as "[Order Details]" in one piece.
                var tableParts = SplitSelectPart(tablePart, ' ');

                var tableName = "";
                var tableAlias = "";
                var add = false;

                // add being true means the part is skipped. One word gives a table that is its own
                // alias, and two words give name and alias. Three words count only when the middle
                // one is AS, and four or more words are skipped.
                switch (tableParts.Count())
                {
                    case 0:
                        add = true;

                        break;

                    case 1:
                        tableName = SolverenCore.RemoveBrackets(tableParts[0].Trim(), _leftIdentifier, _rightIdentifier);
                        tableAlias = SolverenCore.RemoveBrackets(tableParts[0].Trim(), _leftIdentifier, _rightIdentifier);

                        break;

                    case 2:
                        tableName = SolverenCore.RemoveBrackets(tableParts[0].Trim(), _leftIdentifier, _rightIdentifier);
                        tableAlias = SolverenCore.RemoveBrackets(tableParts[1].Trim(), _leftIdentifier, _rightIdentifier);

                        break;

                    case 3:
                        tableName = SolverenCore.RemoveBrackets(tableParts[0].Trim(), _leftIdentifier, _rightIdentifier);

                        if (tableParts[1].ToUpper().Trim() == "AS")
                            tableAlias = SolverenCore.RemoveBrackets(tableParts[2].Trim(), _leftIdentifier, _rightIdentifier);
                        else
                            add = true;

                        break;

                    default:
                        add = true;

                        break;
                }

                if (!add)
                    result.Add(new Tuple<string, string>(tableName, tableAlias));

                parts.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Returns one SimpleJoin per joined part that has an ON condition, in the order the parts
        /// were cut. Unlike GetFromTables, each cut keeps the join keyword at the start of the
        /// remainder. So "Orders o INNER JOIN Customers c ON o.CustId = c.Id" yields "Orders o" and
        /// "INNER JOIN Customers c ON o.CustId = c.Id", and ParseOnPart can read the join type from
        /// the part itself.
        /// </summary>
        public List<SimpleJoin> GetJoins(string fromClause, List<Tuple<string, string>> tables)
        {
            var result = new List<SimpleJoin>();

            // Line breaks become spaces so " ON " still matches when a condition starts on a new
            // line.
            fromClause = fromClause.Replace("\n", " ");

            var parts = new List<string>();
            var escape = false;
            while (escape == false)
            {
                escape = true;

                // The search starts at 1 because the remainder begins with the keyword just cut;
                // searching from 0 would find it again at position 0 and cut nothing off. For an
                // empty remainder the start is 0, because IndexOf throws when the start index lies
                // past the end of the string.
                foreach (var separator in _fromSeparators)
                    if (fromClause.IndexOf(separator, fromClause.Length == 0 ? 0 : 1, StringComparison.OrdinalIgnoreCase) !=
                        -1)
                    {
                        parts.Add(fromClause.Substring(0, fromClause.IndexOf(separator, 1, StringComparison.OrdinalIgnoreCase)).Replace("\n", "")
                                            .Trim());
                        fromClause = fromClause.Substring(fromClause.IndexOf(separator, 1, StringComparison.OrdinalIgnoreCase)).Replace("\n", "")
                                               .Trim();

                        escape = false;
                    }
            }

            parts.Add(fromClause);

            // A FROM text with no join keyword gives one part and no joins. Parts without " ON ",
            // such as the first table or a CROSS JOIN, are skipped.
            if (parts.Count() > 1)
                foreach (var part in parts)
                    // parse ONs
                    if (part.IndexOf(" ON ", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        var join = ParseOnPart(part, tables);

                        if (join != null)
                            result.Add(join);
                    }

            return result;
        }

        /// <summary>
        /// Returns one item per top-level comma-separated value of the select list, after dropping
        /// a leading DISTINCT and TOP n. Each value is read as an expression, optionally wrapped in
        /// one of the grouping functions, followed by an optional alias with or without AS.
        /// </summary>
        public List<SimpleQueryBuilderObject> GetSelectParts(string selectClause, List<Tuple<string, string>> tables)
        {
            var result = new List<SimpleQueryBuilderObject>();

            selectClause = selectClause.Trim();

            if (selectClause == "")
                return result;

            var distinctSelectIndex = selectClause.IndexOf("DISTINCT ", StringComparison.OrdinalIgnoreCase);
            // DISTINCT counts only at the very start, and 9 is the length of "DISTINCT ".
            if (distinctSelectIndex == 0)
                selectClause = selectClause.Substring(distinctSelectIndex + 9).Trim();

            var selectPart = "";
            var groupingType = "";
            var selectPartStart = 0;
            var selectPartLength = 0;

            var topPartIndex = selectClause.IndexOf("TOP ", StringComparison.OrdinalIgnoreCase);
            if (topPartIndex == 0)
            {
                // For "TOP 10 a, b" the first space is at 3 and the next at 6, so the text from 7,
                // "a, b", is kept. Only one word after TOP is skipped, so the count has to be a
                // single word.
                var topIndex = selectClause.IndexOf(' ', topPartIndex);
                var topTypeIndex = selectClause.IndexOf(' ', topIndex + 1);

                selectClause = selectClause.Substring(topPartIndex + topTypeIndex + 1).Trim();
            }

            // Commas inside brackets, quotes, parentheses or CASE ... END do not split, so
            // "SUBSTRING(x,1,2)" stays one value.
            var splittedValues = SplitSelectPart(selectClause, ',');

            foreach (var value in splittedValues)
            {
                selectPart = "";
                groupingType = "";
                selectPartStart = 0;
                selectPartLength = 0;

                var prepSelectValue = value;

                // Turning " AS " into a space lets "x AS y" and "x y" both split into expression
                // and alias below.
                if (SolverenCore.ContainsCi(value, " AS "))
                    prepSelectValue = SolverenCore.ReplaceCi(prepSelectValue, " AS ", " ");

                // selectParts[0] is the expression and selectParts[1], when present, is the alias;
                // any further words are ignored.
                var selectParts = SplitSelectPart(prepSelectValue.Trim(), ' ');

                // The loop does not stop at a match, so a function later in the list that sits
                // inside an earlier one is also stripped, and its name is the one kept.
                // "MAX(SUM(x))" becomes "SUM(x)" under MAX, then "x" under SUM.
                foreach (var groupType in _groupingTypes)
                    if (selectParts[0].Trim().IndexOf(groupType + "(", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        groupingType = groupType;

                        // The name and "(" are cut off. For every function except SUBSTRING, the
                        // last character, the closing parenthesis, is then cut as well.
                        selectParts[0] = selectParts[0].Trim().Substring(groupType.Length + 1);

                        // For "SUBSTRING(col,2,5)" the text left is "col,2,5)". The second comma
                        // field gives start 2, the third with ")" removed gives length 5, and the
                        // expression becomes "col". Both numbers go through int.Parse, so a
                        // non-integer argument throws.
                        if (groupType == "SUBSTRING")
                        {
                            selectPartStart = int.Parse(selectParts[0].Split(',')[1]);

                            selectPartLength = int.Parse(selectParts[0].Split(',')[2].Replace(")", ""));

                            selectParts[0] = selectParts[0].Split(',')[0];
                        }
                        else
                            selectParts[0] = selectParts[0].Trim().Substring(0, selectParts[0].Trim().Length - 1);
                    }

                // The expression is split on dots. The last segment is the column, and the
                // segments before it name the table, as read by GetTableNameWithoutBrackets.
                var selectPartsColumn = selectParts[0].Split('.');

                var trueTable = GetTrueTable(selectPartsColumn, tables);

                var sqbo = new SimpleQueryBuilderObject();

                // A value whose qualifier matches no alias in tables keeps its original text as
                // BrokenExpression and gets no table, though its column name and alias are still
                // filled below. An unqualified column has an empty qualifier, which matches only a
                // table with an empty alias.
                if (string.IsNullOrEmpty(trueTable.Item1))
                {
                    sqbo.Broken = true;
                    sqbo.BrokenExpression = value;
                }
                else
                {
                    sqbo.TableName = trueTable.Item1;
                    sqbo.TableAlias = trueTable.Item2;
                }

                sqbo.ColumnName = GetColumnNameWithoutBrackets(selectPartsColumn, _leftIdentifier, _rightIdentifier);

                // Single quotes are removed from the alias, so 'Total' becomes Total. Without an
                // alias, the column name is used.
                sqbo.ColumnAlias = selectParts.Count > 1 ? selectParts[1].Trim().Replace("'", "") : GetColumnNameWithoutBrackets(selectPartsColumn, _leftIdentifier, _rightIdentifier);

                sqbo.Grouping = groupingType;

                // The start and length are set only for SUBSTRING and are left untouched
                // otherwise.
                if (groupingType == "SUBSTRING")
                {
                    sqbo.SubselectStart = selectPartStart;
                    sqbo.SubselectLength = selectPartLength;
                }

                result.Add(sqbo);
            }

            return result;
        }

        /// <summary>
        /// Returns the last dot-separated segment, trimmed and passed through
        /// SolverenCore.TrimBrackets with the given delimiters.
        /// </summary>
        private string GetColumnNameWithoutBrackets(string[] selectParts, string leftIdentifier, string rightIdentifier)
        {
            var columnValue = selectParts[selectParts.Length - 1].Trim();

            return SolverenCore.TrimBrackets(columnValue, leftIdentifier, rightIdentifier);
        }

        /// <summary>
        /// Looks up the table whose alias equals the qualifier of selectParts, ignoring case. Every
        /// table is checked and the last match wins. ("", "") comes back when nothing matches, and
        /// callers read that as a missing table. Matching is by alias only, so a table with a
        /// separate alias has to be referred to by that alias.
        /// </summary>
        private Tuple<string, string> GetTrueTable(string[] selectParts, List<Tuple<string, string>> tables)
        {
            var trueTable = new Tuple<string, string>("", "");

            foreach (var table in tables)
            {
                var tableName = GetTableNameWithoutBrackets(selectParts);

                if (tableName.Equals(table.Item2, StringComparison.OrdinalIgnoreCase))
                {
                    trueTable = table;
                }
            }

            return trueTable;
        }

        /// <summary>
        /// Returns one item per condition from SplitWherePart, each carrying the AND or OR before
        /// it as ConditionOperator. A condition is read either as a Solveren function marker or as
        /// a comparison. For "p.Price BETWEEN 10 AND 20", WhereType is BETWEEN, the column comes
        /// from "p.Price", WhereText1 is 10 and WhereText2 is 20.
        /// </summary>
        public List<SimpleQueryBuilderObject> GetWhereParts(string whereClause, List<Tuple<string, string>> tables)
        {
            var result = new List<SimpleQueryBuilderObject>();

            if (whereClause.Trim() == "")
                return result;

            var splittedWhereParts = SplitWherePart(whereClause);

            foreach (var whereTuple in splittedWhereParts)
            {
                var wpp = new SimpleQueryBuilderObject();

                // A wholly bracketed condition is not parsed further. It is passed on as broken,
                // with its text and operator.
                if (whereTuple.Item2)
                {
                    wpp.Broken = true;
                    wpp.BrokenExpression = whereTuple.Item1;
                    wpp.ConditionOperator = whereTuple.Item3;

                    result.Add(wpp);
                    continue;
                }

                // For SolverenInRange and SolverenInQuery, the column reference is the text before
                // the first double quote followed by &CHOOSE. The whole text goes to
                // SetArgumentList after ReplaceFakeFuncWithSolverenFunc.
                if (SolverenCore.ContainsCi(whereTuple.Item1, "SolverenInRange"))
                {
                    var function = new SolverenInRange();
                    function.CheckOfArguments = false;

                    var args = whereTuple.Item1.Substring(0, whereTuple.Item1.IndexOf("\"&CHOOSE", StringComparison.Ordinal));
                    SetTableAndColumnNames(args, wpp, tables);

                    function.SetArgumentList(SolverenCore.ReplaceFakeFuncWithSolverenFunc(whereTuple.Item1, "SolverenInRange"));
                    wpp.Function1 = function;
                    wpp.WhereText1 = function.FunctionName;
                    wpp.WhereType = "SolverenFunction";
                }
                else if (SolverenCore.ContainsCi(whereTuple.Item1, "SolverenInQuery"))
                {
                    var function = new SolverenInQuery();
                    function.CheckOfArguments = false;

                    var args = whereTuple.Item1.Substring(0, whereTuple.Item1.IndexOf("\"&CHOOSE", StringComparison.Ordinal));
                    SetTableAndColumnNames(args, wpp, tables);

                    function.SetArgumentList(SolverenCore.ReplaceFakeFuncWithSolverenFunc(whereTuple.Item1, "SolverenInQuery"));
                    wpp.Function1 = function;
                    wpp.WhereText1 = function.FunctionName;
                    wpp.WhereType = "SolverenFunction";
                }
                else if (SolverenCore.ContainsCi(whereTuple.Item1, "SolverenInPermission"))
                {
                    // SolverenInPermission reads no column, so no table or column is set here; the
                    // broken check after the branches exempts it.
                    var function = new SolverenInPermission();
                    function.CheckOfArguments = false;

                    function.SetArgumentList(SolverenCore.ReplaceFakeFuncWithSolverenFunc(whereTuple.Item1, "SolverenInPermission"));
                    wpp.Function1 = function;
                    wpp.WhereText1 = function.FunctionName;
                    wpp.WhereType = "SolverenFunction";
                }
                else
                {
                    // The first separator in list order that occurs anywhere in the text is used,
                    // not the one nearest the start, and break ends the loop after it.
                    foreach (var separator in _comparisonSeparators)
                    {
                        var separatorIndex = whereTuple.Item1.IndexOf(separator, StringComparison.InvariantCultureIgnoreCase);

                        if (separatorIndex != -1)
                        {
                            wpp.WhereType = separator.Trim();

                            var parts = new string[3];
                            parts[0] = whereTuple.Item1.Substring(0, separatorIndex);

                            if (separator.ToUpper().Trim() == "BETWEEN")
                            {
                                // For BETWEEN, the text after the keyword is cut at the first "
                                // AND ": the low value comes before it and the high value after
                                // it. 5 is the length of " AND ".
                                var betweenSepIndex = whereTuple.Item1.Substring(separatorIndex + separator.Length).IndexOf(" AND ", StringComparison.OrdinalIgnoreCase);

                                parts[1] = whereTuple.Item1.Substring(separatorIndex + separator.Length).Substring(0, betweenSepIndex).Trim();
                                parts[2] = whereTuple.Item1.Substring(separatorIndex + separator.Length).Substring(betweenSepIndex + 5).Trim();
                            }
                            else
                            {
                                parts[1] = whereTuple.Item1.Substring(separatorIndex + separator.Length).Trim();
                                parts[2] = "";
                            }

                            // For IN, every parenthesis is removed, so "('a','b')" leaves
                            // "'a','b'". The outer-quote step below then turns that into a','b.
                            if (separator.ToUpper().Trim() == "IN")
                                parts[1] = parts[1].Replace("(", "").Replace(")", "");

                            parts[0] = parts[0].Trim();
                            parts[1] = parts[1].Trim();
                            parts[2] = parts[2].Trim();

                            SetTableAndColumnNames(parts[0], wpp, tables);

                            // A value in single quotes loses them and marks the column as
                            // non-numeric, and "''" becomes an empty string. The second value
                            // loses its first and last character whenever it is at least two
                            // characters long.
                            if (parts[1][0] == '\'' && parts[1][parts[1].Length - 1] == '\'')
                            {
                                parts[1] = parts[1] == "''" ? "" : parts[1].Substring(1, parts[1].Length - 2);
                                parts[2] = parts[2] == "''" ? "" : parts[2].Length >= 2 ? parts[2].Substring(1, parts[2].Length - 2) : parts[2];

                                wpp.IsNumericColumn = false;
                            }
                            else
                            {
                                // Otherwise the column counts as numeric when the value parses as
                                // a decimal after commas become dots, so "1,5" is tried as "1.5".
                                decimal dummy;

                                wpp.IsNumericColumn = decimal.TryParse(parts[1].Replace(',', '.'), out dummy);
                            }

                            // A value that starts with a double quote and ampersand and ends with
                            // an ampersand and double quote is not a literal. If it holds
                            // SolverenFormatValue it becomes Function1; otherwise it is flagged as
                            // a cell reference and two characters are cut from each end, so "&X&"
                            // leaves X. The length check above 2 keeps the two markers from
                            // overlapping.
                            if ((parts[1] != "") && (parts[1].Length > 2) && (parts[1].Substring(0, 2) == "\"&") && (parts[1].Substring(parts[1].Length - 2, 2) == "&\""))
                            {
                                if (SolverenCore.ContainsCi(parts[1], "SolverenFormatValue"))
                                {
                                    var fValue = new SolverenFormatValue();
                                    fValue.CheckOfArguments = false;

                                    fValue.SetArgumentList(SolverenCore.ReplaceFakeFuncWithSolverenFunc(parts[1], "SolverenFormatValue"));
                                    wpp.Function1 = fValue;
                                    wpp.WhereText1 = fValue.FunctionName;
                                }
                                else
                                {
                                    wpp.WhereCondition1CellRef = true;

                                    parts[1] = parts[1].Substring(2, parts[1].Length - 2);
                                    parts[1] = parts[1].Substring(0, parts[1].Length - 2);

                                    wpp.WhereText1 = parts[1].Trim();
                                }
                            }
                            else
                            {
                                wpp.WhereText1 = parts[1].Trim();
                            }

                            // The second value, used by BETWEEN, gets the same handling into
                            // Function2, WhereCondition2CellRef and WhereText2. For the other
                            // separators parts[2] is empty, so WhereText2 becomes empty.
                            if ((parts[2] != "") && (parts[2].Length > 2) && (parts[2].Substring(0, 2) == "\"&") && (parts[2].Substring(parts[2].Length - 2, 2) == "&\""))
                            {
                                if (SolverenCore.ContainsCi(parts[2], "SolverenFormatValue"))
                                {
                                    var fValue = new SolverenFormatValue();
                                    fValue.CheckOfArguments = false;

                                    fValue.SetArgumentList(SolverenCore.ReplaceFakeFuncWithSolverenFunc(parts[2], "SolverenFormatValue"));
                                    wpp.Function2 = fValue;
                                    wpp.WhereText2 = fValue.FunctionName;
                                }
                                else
                                {
                                    wpp.WhereCondition2CellRef = true;

                                    parts[2] = parts[2].Substring(2, parts[2].Length - 2);
                                    parts[2] = parts[2].Substring(0, parts[2].Length - 2);

                                    wpp.WhereText2 = parts[2].Trim();
                                }
                            }
                            else
                            {
                                wpp.WhereText2 = parts[2].Trim();
                            }

                            break;
                        }
                    }
                }

                // An item with no comparison type or no table is marked broken with its full text,
                // so a column whose qualifier matched no alias ends up broken. The one exemption
                // is an item whose WhereText1 contains SolverenInPermission.
                if (string.IsNullOrEmpty(wpp.WhereType) || string.IsNullOrEmpty(wpp.TableAlias) || string.IsNullOrEmpty(wpp.TableName))
                    if (!SolverenCore.ContainsCi(wpp.WhereText1, "SolverenInPermission"))
                    {
                        wpp.Broken = true;
                        wpp.BrokenExpression = whereTuple.Item1;
                    }

                wpp.ConditionOperator = whereTuple.Item3;

                result.Add(wpp);
            }

            return result;
        }

        /// <summary>
        /// Fills the column name and alias from a reference such as "o.[Price]", and also the table
        /// name and alias when it has a qualifier. Each segment is passed through TrimBrackets
        /// first. An unqualified reference leaves the table fields untouched.
        /// </summary>
        private void SetTableAndColumnNames(string part, SimpleQueryBuilderObject wp, List<Tuple<string, string>> tables)
        {
            var parts = part.Split('.');

            for (var i = 0; i < parts.Length; i++)
                parts[i] = SolverenCore.TrimBrackets(parts[i], _leftIdentifier, _rightIdentifier);

            if (parts.Length > 1)
            {
                var trueTable = GetTrueTable(parts, tables);

                wp.TableName = trueTable.Item1;
                wp.TableAlias = trueTable.Item2;
                wp.ColumnName = GetColumnNameWithoutBrackets(parts, _leftIdentifier, _rightIdentifier);
                wp.ColumnAlias = GetColumnNameWithoutBrackets(parts, _leftIdentifier, _rightIdentifier);
            }
            else
            {
                wp.ColumnName = parts[0];
                wp.ColumnAlias = parts[0];
            }
        }

        /// <summary>
        /// Builds a SimpleJoin from one part such as "INNER JOIN Customers c ON o.CustId = c.Id".
        /// The join type is the first keyword of _fromSeparators found in the upper-cased part. The
        /// joined table is read between that keyword and " ON ", and each condition joined by AND
        /// becomes a pair of column items in Columns.
        /// </summary>
        private SimpleJoin ParseOnPart(string onPart, List<Tuple<string, string>> tables)
        {
            var result = new SimpleJoin();

            // get JOIN
            var joinPart = "";
            foreach (var joinType in _fromSeparators)
                if (onPart.ToUpper().IndexOf(joinType) != -1)
                {
                    joinPart = joinType.Trim();

                    break;
                }

            var tableDef = onPart.Substring(onPart.ToUpper().IndexOf(joinPart) + joinPart.Length);
            tableDef = tableDef.Substring(0, tableDef.ToUpper().IndexOf(" ON ")).Trim();
            // tDefParts[0] is taken as the joined table's name and its last word as its alias, so
            // "Customers c", "Customers AS c" and "Customers" all work.
            var tDefParts = tableDef.Split(' ');

            // get ON conditions
            var joinColumns = Regex.Split(onPart.Substring(onPart.ToUpper().IndexOf(" ON ") + 3), " AND ", RegexOptions.IgnoreCase);

            // The text after " ON " is split on AND in any case. Each condition is split by
            // _comparisonSeparators into two sides, and each side is split into dot segments.
            foreach (var column in joinColumns)
            {
                var colParts = column.Split(_comparisonSeparators, StringSplitOptions.None);

                var left = colParts[0].Trim().Split('.');
                var right = colParts[1].Trim().Split('.');

                var tableDefiner = new Tuple<string, string>("", "");
                var joinedTable = new Tuple<string, string>("", "");
                var rightColumnTable = new Tuple<string, string>("", "");

                var leftColumnTable = new Tuple<string, string>("", "");

                // In the Customers example, Orders matches the left qualifier o, which is not the
                // joined alias c, so it becomes tableDefiner; Customers matches tDefParts[0] by
                // name and becomes joinedTable. The joined table is matched by name, not alias.
                // Where several tables qualify, the last one in the list wins, and a right-side
                // match overrides a left-side one for tableDefiner.
                foreach (var table in tables)
                {
                    if (GetTableNameWithoutBrackets(left).ToUpper() == table.Item2.ToUpper())
                        if (GetTableNameWithoutBrackets(left).ToUpper() != tDefParts[tDefParts.Count() - 1].ToUpper().Replace("[", "").Replace("]", ""))
                            tableDefiner = table;

                    if (GetTableNameWithoutBrackets(right).ToUpper() == table.Item2.ToUpper())
                        if (GetTableNameWithoutBrackets(right).ToUpper() != tDefParts[tDefParts.Count() - 1].ToUpper().Replace("[", "").Replace("]", ""))
                            tableDefiner = table;

                    if (tDefParts[0].ToUpper().Replace("[", "").Replace("]", "") == table.Item1.ToUpper())
                        joinedTable = table;

                    if (GetTableNameWithoutBrackets(left).ToUpper() == table.Item2.ToUpper())
                        leftColumnTable = table;

                    if (GetTableNameWithoutBrackets(right).ToUpper() == table.Item2.ToUpper())
                        rightColumnTable = table;
                }

                // Each side's column is its last dot segment with literal square brackets removed.
                // Its table is the one whose alias equals its qualifier, or empty strings when
                // none does.
                result.Columns.Add(new Tuple<SimpleQueryBuilderObject, SimpleQueryBuilderObject>(
                    new SimpleQueryBuilderObject
                    {
                        ColumnName = left[left.Count() - 1].Trim().Replace("[", "").Replace("]", ""),
                        ColumnAlias = left[left.Count() - 1].Trim().Replace("[", "").Replace("]", ""),
                        TableAlias = leftColumnTable.Item2,
                        TableName = leftColumnTable.Item1
                    },
                    new SimpleQueryBuilderObject
                    {
                        ColumnName = right[right.Count() - 1].Trim().Replace("[", "").Replace("]", ""),
                        ColumnAlias = right[right.Count() - 1].Trim().Replace("[", "").Replace("]", ""),
                        TableName = rightColumnTable.Item1,
                        TableAlias = rightColumnTable.Item2
                    }));

                // TableDefinition is filled only by the first condition that finds it unset. It
                // holds the defining table, the join keyword without its trailing space, and the
                // joined table.
                if (result.TableDefinition == null)
                    result.TableDefinition =
                        new Tuple<SimpleQueryBuilderObject, string, SimpleQueryBuilderObject>(
                            new SimpleQueryBuilderObject
                            {
                                TableName = tableDefiner.Item1,
                                TableAlias = tableDefiner.Item2
                            }
                            , joinPart, new SimpleQueryBuilderObject
                            {
                                TableName = joinedTable.Item1,
                                TableAlias = joinedTable.Item2
                            }
                        );
            }

            return result;
        }

        /// <summary>
        /// Returns the qualifier of a dotted reference, with each segment passed through
        /// TrimBrackets. "o.Id" gives "o", "dbo.Orders.Id" gives "dbo.Orders", and "srv.db.o.Id"
        /// gives "db.o". One segment, or five or more, gives an empty string.
        /// </summary>
        private string GetTableNameWithoutBrackets(string[] columnDef)
        {
            var result = "";

            switch (columnDef.Count())
            {
                case 2:
                    result = SolverenCore.TrimBrackets(columnDef[0], _leftIdentifier, _rightIdentifier);
                    break;

                case 3:
                    result = SolverenCore.TrimBrackets(columnDef[0], _leftIdentifier, _rightIdentifier) + "." + SolverenCore.TrimBrackets(columnDef[1], _leftIdentifier, _rightIdentifier);
                    break;

                case 4:
                    result = SolverenCore.TrimBrackets(columnDef[1], _leftIdentifier, _rightIdentifier) + "." + SolverenCore.TrimBrackets(columnDef[2], _leftIdentifier, _rightIdentifier);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Splits selectPart on delimiter only where no square bracket, single-quoted text,
        /// parenthesis or CASE ... END is open, and leaves the delimiter out of the items. The
        /// result always has at least one item, because the text after the last split is added at
        /// the end.
        /// </summary>
        private List<string> SplitSelectPart(string selectPart, char delimiter)
        {
            var result = new List<string>();

            // This is null until the first split. The ?? -2 below keeps a delimiter at index 0
            // from being taken as an empty statement, and ?? 0 makes the first item start at 0.
            int? lastSplittedIndex = null;

            // Single quotes toggle between 0 and 1. A "CASE " anywhere raises caseStatement and "
            // END" lowers it. These checks run only on characters that did not cause a split.
            var openBrackets = 0;
            var singleQuotes = 0;
            var caseStatement = 0;
            var opPBrackets = 0;

            for (var i = 0; i < selectPart.Length; i++)
            {
                // Ignore Empty Statements
                if ((selectPart[i] == delimiter) && (openBrackets == 0) && (singleQuotes == 0) && (caseStatement == 0) && (opPBrackets == 0) &&
                    i == (lastSplittedIndex ?? -2))
                {
                    // A delimiter right after a split is skipped instead of splitting again, so
                    // two adjacent delimiters give no empty item. For "a  b" with a space
                    // delimiter the items are "a" and " b": the extra delimiter stays at the start
                    // of the next item, which is why callers trim.
                    lastSplittedIndex = i;
                    continue;
                }

                // Split
                if ((selectPart[i] == delimiter) && (openBrackets == 0) && (singleQuotes == 0) && (caseStatement == 0) && (opPBrackets == 0))
                {
                    result.Add(selectPart.Substring(lastSplittedIndex ?? 0, i - (lastSplittedIndex ?? 0)));
                    lastSplittedIndex = i + 1;
                }

                else if (selectPart[i] == '[')
                    openBrackets++;

                else if (selectPart[i] == ']')
                    openBrackets--;

                else if ((selectPart[i] == '\'') && (singleQuotes == 0))
                    singleQuotes++;

                else if ((selectPart[i] == '\'') && (singleQuotes > 0))
                    singleQuotes--;

                else if (selectPart[i] == '(')
                    opPBrackets++;

                else if (selectPart[i] == ')')
                    opPBrackets--;

                else if (selectPart.Length >= i + 5 && (selectPart.Substring(i, 5)).ToUpper() == "CASE ")
                    caseStatement++;

                else if (selectPart.Length >= i + 4 && (selectPart.Substring(i, 4)).ToUpper() == " END")
                    caseStatement--;
            }

            // Trailing text is added even when empty, so a trailing delimiter gives an empty last
            // item: "a," yields "a" and "".
            result.Add(selectPart.Substring(lastSplittedIndex ?? 0));

            return result;
        }

        /// <summary>
        /// Splits a WHERE clause on top-level AND and OR outside quotes. Each item holds the text,
        /// whether it is wholly bracketed, and the operator before it; the first gets "AND".
        /// </summary>
        private List<Tuple<string, bool, string>> SplitWherePart(string wherePart)
        {
            // Split points are found in one left-to-right scan, and lastSplittedIndex marks where
            // the current item starts.
            var splittedWhereParts = new List<Tuple<string, bool, string>>();

            // This stays true until the first non-space character of an item, so only an opening
            // parenthesis in that position marks the item as bracketed.
            var sectionIsStart = true;

            var lastSplittedIndex = 0;

            // Counts BETWEEN keywords whose AND has not been seen yet, so that AND does not split.
            // "x BETWEEN 1 AND 5 AND y=2" gives "x BETWEEN 1 AND 5" and "y=2".
            var andOpenBrackets = 0;
            // Counts open parentheses that began an item. No split happens while one is open, so
            // "(a=1 OR b=2)" stays one item.
            var bracketEnds = 0;
            // Counts parentheses opened later in an item, such as those of a function call. A
            // closing parenthesis is matched to these first.
            var functionBrackets = 0;

            var wholeBracketSection = false;
            var quoted = false;

            var conditionOperator = "AND";

            for (var i = 0; i < wherePart.Length; i++)
            {
                var actualChar = wherePart[i];

                // Characters inside single quotes are skipped, so "name = 'A AND B' AND x=1"
                // splits only at the second AND. The quote character itself still reaches the
                // checks below and counts as the item's first character.
                if (actualChar == '\'')
                    quoted = !quoted;
                else if (quoted)
                    continue;

                // Spaces neither split nor end the start of an item, so " (a=1)" after a split
                // still counts as bracketed.
                if (actualChar == ' ')
                    continue;

                // AND and OR count only as words of their own, not as the end of a name such as
                // "brand" or "color".
                var wordStart = i == 0 || !char.IsLetterOrDigit(wherePart[i - 1]) && wherePart[i - 1] != '_';

                if (actualChar == '(')
                {
                    if (sectionIsStart)
                    {
                        bracketEnds++;
                        wholeBracketSection = true;
                        sectionIsStart = false;
                    }
                    else
                        functionBrackets++;
                }
                else if (actualChar == ')')
                {
                    if (functionBrackets > 0)
                        functionBrackets--;
                    else
                        bracketEnds--;
                }
                else if ((andOpenBrackets == 0) && (bracketEnds == 0) && (i >= lastSplittedIndex) && wordStart && (wherePart.ToUpper().IndexOf("AND ", i) == i))
                {
                    // The keyword has to be followed by a space. The item runs up to the keyword
                    // and is trimmed, and the next item starts after "AND " (4 characters) with
                    // AND as its operator.
                    splittedWhereParts.Add(new Tuple<string, bool, string>(wherePart.Substring(lastSplittedIndex, i - lastSplittedIndex).Trim(), wholeBracketSection, conditionOperator));

                    lastSplittedIndex = i + 4;
                    sectionIsStart = true;
                    wholeBracketSection = false;
                    conditionOperator = "AND";
                }
                else if ((andOpenBrackets == 0) && (bracketEnds == 0) && (i >= lastSplittedIndex) && wordStart && (wherePart.ToUpper().IndexOf("OR ", i) == i))
                {
                    splittedWhereParts.Add(new Tuple<string, bool, string>(wherePart.Substring(lastSplittedIndex, i - lastSplittedIndex).Trim(), wholeBracketSection, conditionOperator));

                    // As for AND, with 3 as the length of "OR " and OR as the next item's
                    // operator.
                    lastSplittedIndex = i + 3;
                    sectionIsStart = true;
                    wholeBracketSection = false;
                    conditionOperator = "OR";
                }
                else
                {
                    // BETWEEN raises the count only outside a bracketed item. The matching AND
                    // lowers it only at a word start.
                    if ((wherePart.ToUpper().IndexOf("BETWEEN ", i) == i) && i >= lastSplittedIndex && bracketEnds == 0)
                        andOpenBrackets++;

                    if (wordStart && (wherePart.ToUpper().IndexOf("AND ", i) == i) && i >= lastSplittedIndex && andOpenBrackets > 0 && bracketEnds == 0)
                        andOpenBrackets--;

                    sectionIsStart = false;
                }
            }

            // The rest of the text after the last split becomes the final item, with the bracketed
            // flag false.
            splittedWhereParts.Add(new Tuple<string, bool, string>(wherePart.Substring(lastSplittedIndex).Trim(), false, conditionOperator));

            return splittedWhereParts;
        }
    }
}
