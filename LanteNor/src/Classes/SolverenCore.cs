/*
 * Helpers for moving data between database query results and spreadsheet cells: they turn a
 * DataTable into a two-dimensional object array, split cell texts into signed criteria and match
 * them against DataRow values, combine new values with existing cell values, pull WHERE conditions
 * out of SQL text, find provider function calls in formula text, and quote or strip identifiers.
 * The criteria path runs SplitInRangeArea or SplitMatchArea, which call SplitString, then
 * GetMatches, which calls match per cell, which uses SplitInterval. IsProviderFunction and
 * CountFunctionsInCell both read the static listSeparator, so it must be set before either is
 * called.
 */
using LanteNor.DataService;
using LanteNor.Providers.LantaLioSystems;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;

namespace LanteNor.Classes
{
    /// <summary>
    /// Static class of extension and utility methods; apart from the two separator fields it holds
    /// no mutable state.
    /// </summary>
    public static class SolverenCore
    {
        /// <summary>
        /// Separator placed after "CHOOSE(1" in the patterns that CountFunctionsInCell,
        /// IsProviderFunction and ReplaceFakeFuncWithSolverenFunc search for; it is never assigned
        /// here, and a null value makes the concatenation add nothing.
        /// </summary>
        public static string listSeparator;
        /// <summary>
        /// GetRangeInBatches splits on the first character of this value and joins batches with the
        /// whole value, so it must hold at least one character before that method runs.
        /// </summary>
        public static string listSeparator_intern;
        
        /// <summary>
        /// Removes every square bracket, splits on '.', and wraps each part in the given
        /// identifiers, so "[dbo].[Orders]" with '"' on both sides becomes "dbo"."Orders" (each
        /// part quoted). A name with no dot gives one wrapped part.
        /// </summary>
        public static string Tablefixer(this string tableName, string leftIdentifier, string rightIdentifier) //tabellerne skal der bruges quotes omkring dem.
        {
            string[] parts = tableName.Replace("]", "").Replace("[", "").Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = leftIdentifier + parts[i] + rightIdentifier;
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Returns the name unchanged when either identifier is null or empty; otherwise removes
        /// square brackets and wraps the name, so "[Amount]" with backticks becomes `Amount`.
        /// Unlike Tablefixer, it does not split on dots.
        /// </summary>
        public static string Columnfixer(this string columnName, string leftIdentifier, string rightIdentifier) // bruges til at tilføjet quotes til kolonne navne.
        {
            return null == leftIdentifier || null == rightIdentifier || "" == leftIdentifier || "" == rightIdentifier ? columnName : leftIdentifier + columnName.Replace("]", "").Replace("[", "") + rightIdentifier;
        }

        /// <summary>
        /// Copies a DataTable into a zero-based object array; the orientation must equal the quoted
        /// literal "VERTICAL", quotes included, for rows to map to array rows, and any other value
        /// transposes the result.
        /// </summary>
        public static object[,] ConvertDataTableToObjectArray(DataTable dt, string orientation, bool printHeaders)
        {
            DataRowCollection rows = dt.Rows;
            // One extra row is reserved for the header line when printHeaders is set.
            int Rowcount = rows.Count + (printHeaders ? 1 : 0);
            int Colcount = dt.Columns.Count;
            // Example: two data rows, three columns, with headers: vertical gives [3,3]; any other
            // orientation gives [3,3] as well, but with only two data rows and two columns it
            // would be [3,2] vertical and [2,3] otherwise.
            object[,] RetobjArr = new object[orientation == "\"VERTICAL\"" ? Rowcount : Colcount, orientation == "\"VERTICAL\"" ? Colcount : Rowcount];

            for (int ir = 0; ir < Rowcount; ir++)
            {
                // With printHeaders, output row or column 0 holds the column names, and data rows
                // are read one position earlier below.
                if (ir == 0 && printHeaders)
                {
                    for (int ic = 0; ic < Colcount; ic++)
                    {
                        if (orientation == "\"VERTICAL\"")
                        {
                            RetobjArr[ir, ic] = dt.Columns[ic].ColumnName;
                        }
                        else
                        {
                            RetobjArr[ic, ir] = dt.Columns[ic].ColumnName;
                        }
                    }
                }
                else
                {
                    DataRow dr = rows[ir - (printHeaders ? 1 : 0)];
                    for (int ic = 0; ic < Colcount; ic++)
                    {
                        // Guid and TimeSpan values are stored as their string forms; every other
                        // value, including DBNull, is stored as the object from the row.
                        if (dt.Columns[ic].DataType.ToString() == "System.Guid" || dt.Columns[ic].DataType.ToString() == "System.TimeSpan")
                        {
                            if (orientation == "\"VERTICAL\"")
                            {
                                RetobjArr[ir, ic] = dr[ic].ToString();
                            }
                            else
                            {
                                RetobjArr[ic, ir] = dr[ic].ToString();
                            }
                        }
                        else
                        {
                            if (orientation == "\"VERTICAL\"")
                            {
                                RetobjArr[ir, ic] = dr[ic];
                            }
                            else
                            {
                                RetobjArr[ic, ir] = dr[ic];
                            }
                        }
                    }
                }
            }

            return RetobjArr;
        }

        /// <summary>
        /// Like ConvertDataTableToObjectArray, but output positions follow the headers list instead
        /// of the table's column order, and no header row is written.
        /// </summary>
        public static object[,] ConvertDataTableToObjectArrayWithMap(DataTable dt, string orientation, List<string> headers)
        {
            DataRowCollection rows = dt.Rows;
            int Rowcount = rows.Count;
            int Colcount = dt.Columns.Count;
            // The second dimension (or the first, when transposed) is headers.Count, not the
            // column count, so table columns absent from headers are dropped and headers with no
            // matching column leave null cells.
            object[,] RetobjArr = new object[orientation == "\"VERTICAL\"" ? Rowcount : headers.Count, orientation == "\"VERTICAL\"" ? headers.Count : Rowcount];
            for (int ir = 0; ir < Rowcount; ir++)
            {

                DataRow dr = rows[ir];

                for (int ic = 0; ic < Colcount; ic++)
                {
                    // Each table column goes to the first header that equals its name, ignoring
                    // case; the break stops further headers with the same name from receiving that
                    // column.
                    for (int ihc = 0; ihc < headers.Count; ihc++)
                    {
                        if (dt.Columns[ic].ColumnName.Equals(headers[ihc], StringComparison.OrdinalIgnoreCase))
                        {
                            // set the value of oObjArr for output range
                            if (dt.Columns[ic].DataType.ToString() == "System.Guid" || dt.Columns[ic].DataType.ToString() == "System.TimeSpan")
                            {
                                if (orientation == "\"VERTICAL\"")
                                {
                                    RetobjArr[ir, ihc] = dr[ic].ToString();
                                }
                                else
                                {
                                    RetobjArr[ihc, ir] = dr[ic].ToString();
                                }
                            }
                            else
                            {
                                if (orientation == "\"VERTICAL\"")
                                {
                                    RetobjArr[ir, ihc] = dr[ic];
                                }
                                else
                                {
                                    RetobjArr[ihc, ir] = dr[ic];
                                }
                            }
                            break;
                        }
                    }

                }
            }

            return RetobjArr;
        }

        /// <summary>
        /// Counts, over all provider types in the LantaLioSystems namespace, how often
        /// CHOOSE(1&lt;listSeparator&gt;"TYPENAME" appears in the upper-cased text; the pattern is
        /// escaped, so it is matched literally and occurrences do not overlap.
        /// </summary>
        public static int CountFunctionsInCell(string theText)
        {
            List<Type> types = GetTypesInNamespace(Assembly.GetExecutingAssembly(), "LanteNor.Providers.LantaLioSystems");
            int CurrentGenCount = 0;
            foreach (Type type in types)
            {
                CurrentGenCount += Regex.Matches(theText.ToUpper(), Regex.Escape("CHOOSE(1" + listSeparator + "\"" + type.Name.ToUpper() + "\"")).Count;
            }
            return CurrentGenCount;
        }

        /// <summary>
        /// Tests each row (Orientation true) or column (false) of a split criteria range against
        /// one DataRow and returns one tuple per combination of cell matches: the line index, a
        /// matched flag built from the match signs, and a column caption when one was matched.
        /// </summary>
        public static List<Tuple<int, bool, string>> GetMatches(bool Orientation, string[,][] SheetRange, DataRow theData, int offset, string[] ValueFieldNames, bool isNamesMatch)
        {
            List<Tuple<int, bool, string>> thematches = new List<Tuple<int, bool, string>>();

            int RowMax = SheetRange.GetLength(0);
            int ColMax = SheetRange.GetLength(1);

            object[] cellmatcher;
            List<object[]> allindexers = new List<object[]>();
            // The outer loop walks lines across the range; the inner loop walks the cells of that
            // line, and cell j is compared with data column j + offset.
            for (int i = 0; i < (Orientation ? RowMax : ColMax); i++)
            {
                allindexers.Clear();
                for (int j = 0; j < (Orientation ? ColMax : RowMax); j++)
                {
                    if (SheetRange[(Orientation ? i : j), (Orientation ? j : i)] != null)
                    {
                        string[] whereClauseparts = SheetRange[(Orientation ? i : j), (Orientation ? j : i)];
                        var dataValue = theData[j + offset].ToString();
                        bool isnumeric = theData[j + offset].GetType().IsNumeric();
                        // Only the last cell of a line, and only when isNamesMatch is set,
                        // receives the table's columns, so match compares that criterion with
                        // column captions instead of the data value.
                        var Columns = (isNamesMatch && j + 1 == (Orientation ? ColMax : RowMax) ? theData.Table.Columns : null);
                        cellmatcher = match(whereClauseparts, dataValue, isnumeric, Columns);
                        // A cell whose criteria give no match is not added, so the count check
                        // below then rejects the whole line.
                        if (cellmatcher.GetLength(0) != 0)
                        {
                            allindexers.Add(cellmatcher);
                        }
                    }
                }
                int allCombinations = 1;
                // A line produces results only when every cell produced at least one match; a null
                // cell is never added either, so a line holding any empty cell yields nothing.
                if (allindexers.Count() == (Orientation ? ColMax : RowMax))
                {
                    foreach (object[] indexer in allindexers)
                    {
                        allCombinations = allCombinations * indexer.Count();
                    }

                    // Walks the cartesian product of all cells' matches as a mixed-radix number.
                    // Example: cells with 2 and 3 matches give 6 combinations; for currentIndexer
                    // 4, cell 0 has stride 3 and picks (3/3)%2+1 = 2, cell 1 has stride 1 and
                    // picks 3%3+1 = 1.
                    for (int currentIndexer = 1; currentIndexer <= allCombinations; currentIndexer++)
                    {
                        bool matched = true;
                        string field = null;
                        int stride = allCombinations;
                        for (int jj = 0; jj < allindexers.Count(); jj++)
                        {
                            var cellmat = allindexers[jj];
                            stride = stride / cellmat.Count();
                            int selectedMatch = (currentIndexer - 1) / stride % cellmat.Count() + 1;
                            var Result = (Tuple<bool, string>)cellmat[selectedMatch - 1];
                            if (!Result.Item1 && matched)
                            {
                                matched = false;
                            }
                            else if (!Result.Item1 && !matched)
                            {
                                matched = true;
                            }

                            // When several chosen matches carry a caption, the last one in cell
                            // order is reported.
                            if (Result.Item2 != null)
                            {
                                field = Result.Item2;
                            }
                        }
                        thematches.Add(new Tuple<int, bool, string>(i, matched, field));
                    }
                }
            }

            return thematches;
        }

        /// <summary>
        /// Splits a list on the first character of listSeparator_intern and greedily rejoins the
        /// pieces into strings of at most 255 characters. Example with ";" and three 100-character
        /// pieces: a;b is 201 characters, adding c would give 302, so the result is ["a;b", "c"].
        /// </summary>
        public static List<string> GetRangeInBatches(string batchstring)
        {
            List<string> returnList = new List<string>();
            string[] factorsString = batchstring.Split(listSeparator_intern[0]);
            string currentBatchString = "";

            foreach (var fac in factorsString)
            {
                // The length test always counts one separator, even while the current batch is
                // still empty.
                if ((currentBatchString + listSeparator_intern + fac).Length > 255)
                {
                    returnList.Add(currentBatchString);
                    currentBatchString = fac;
                }
                else
                {
                    if (currentBatchString == "")
                    {
                        currentBatchString = fac;
                    }
                    else
                    {
                        currentBatchString = currentBatchString + listSeparator_intern + fac;
                    }
                }
            }
            // The last, partly filled batch is always added, so an empty input gives a list with
            // one empty string.
            returnList.Add(currentBatchString);
            return returnList;
        }

        /// <summary>
        /// Returns the assembly's types whose namespace equals nameSpace exactly, ordinal and
        /// case-sensitive; types in deeper namespaces are not included.
        /// </summary>
        public static List<Type> GetTypesInNamespace(Assembly assembly, string nameSpace)
        {
            return assembly.GetTypes().Where(t => String.Equals(t.Namespace, nameSpace, StringComparison.Ordinal)).ToList();
        }

        /// <summary>
        /// Walks backward from the end of query[currentRow], moving one character or keyword at a
        /// time into wholeCell and onto earlier elements as each empties, until a balanced operand
        /// has been gathered. The list is edited in place, and the same list is returned with the
        /// gathered text and a flag set when NOT was removed.
        /// </summary>
        public static Tuple<string, bool, List<string>> getWhereColumnOrExpression(List<string> query, int currentRow) //used for IN/NOT IN
        {
            // In the code, ')' increases this count and '(' decreases it, since the walk reaches
            // closing parentheses first.
            int currentGenCount = 0;//tjekke parentheses counter which is "(" -> 1 and ")" -> -1

            int datasquarebracket = 0;
            int endcounter = 0;// tjekkes for ( operatore ikke CASE
            bool isInTheStatement = false;
            string wholeCell = "";
            bool breakit = false;

            while (!breakit) // find values in CELL
            {
                // The current element must be non-empty here, because its last character is read;
                // stepping below element 0 also throws.
                if (!char.IsWhiteSpace(query[currentRow][query[currentRow].Length - 1])) //check if last position is not whitespace
                {
                    // A trailing " IN" is dropped only while nothing has been gathered yet, so an
                    // IN inside the operand text stays.
                    if (query[currentRow].Length >= 3 && wholeCell.Trim() == "" && query[currentRow].Substring(query[currentRow].Length - 3, 3).ToUpper() == " IN") //if last 3 letters are " IN"
                    {
                        if (query[currentRow].Length == 3) //if only " IN"
                        {
                            query[currentRow] = "";
                            currentRow--;
                        }
                        else //if " IN" is at end
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 3);
                        }
                    }
                    else if (query[currentRow].Length >= 4 && wholeCell.Trim() == "" && query[currentRow].Substring(query[currentRow].Length - 4, 4).ToUpper() == " NOT") //if last 4 letters are " NOT"
                    {
                        if (query[currentRow].Length == 4) //if only " NOT"
                        {
                            query[currentRow] = "";
                            isInTheStatement = true;
                            currentRow--;
                        }
                        else //if " NOT" is at end
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 4);
                            isInTheStatement = true;
                        }
                    }
                    else if (query[currentRow][query[currentRow].Length - 1] == ')')
                    {
                        currentGenCount++;
                        wholeCell = ")" + wholeCell;
                        if (query[currentRow].Length == 1)
                        {
                            query[currentRow] = "";
                            currentRow--;
                        }
                        else
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 1);
                        }
                    }
                    else if (query[currentRow][query[currentRow].Length - 1] == '(')
                    {
                        currentGenCount--;
                        wholeCell = "(" + wholeCell;
                        if (query[currentRow].Length == 1)
                        {
                            query[currentRow] = "";
                            // An opening parenthesis that empties its element ends the walk only
                            // when parentheses, square brackets and CASE/END are all balanced;
                            // otherwise the walk continues in the previous element.
                            if (datasquarebracket == 0 && currentGenCount <= 0 && endcounter == 0) //check if last "]" has been reached
                            {
                                breakit = true; // in this senario it has be reached and should be stopped
                            }
                            else
                            {
                                currentRow--; // go to privouse cell
                                //since not all search terms has been found! 
                            }
                        }
                        else
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 1);
                        }
                    }
                    else if (query[currentRow][query[currentRow].Length - 1] == ']')
                    {
                        // Square brackets are counted so that spaces inside a bracketed name, such
                        // as [Col A], do not end the operand.
                        datasquarebracket++;
                        wholeCell = "]" + wholeCell;
                        if (query[currentRow].Length == 1)
                        {
                            query[currentRow] = "";
                            currentRow--;
                        }
                        else
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 1);
                        }
                    }
                    else if (query[currentRow][query[currentRow].Length - 1] == '[')
                    {
                        // Example: for the single element "WHERE [Col A] IN", " IN" is dropped,
                        // "]" raises this count to 1, the inner space is kept because the count is
                        // not 0, "[" brings it back to 0, and the next space ends the walk with
                        // wholeCell "[Col A]".
                        datasquarebracket--;
                        wholeCell = "[" + wholeCell;
                        if (query[currentRow].Length == 1)
                        {
                            query[currentRow] = "";
                            if (datasquarebracket == 0 && currentGenCount == 0 && endcounter == 0) //check if last "]" has been reached
                            {
                                breakit = true; // in this senario it has be reached and should be stopped
                            }
                            else
                            {
                                currentRow--; // go to privouse cell
                                //since not all search terms has been found! 
                            }
                        }
                        else
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 1);
                        }
                    }
                    else
                    {
                        // Any other character is prepended; when it empties its element and
                        // everything is balanced, the walk stops there.
                        wholeCell = query[currentRow][query[currentRow].Length - 1] + wholeCell;
                        if (query[currentRow].Length == 1)
                        {
                            query[currentRow] = "";
                            if (datasquarebracket == 0 && currentGenCount == 0 && endcounter == 0) //check if last "]" has been reached
                            {
                                breakit = true; // in this senario it has be reached and should be stopped
                            }
                            else
                            {
                                // Elements are joined with one space in the gathered text.
                                wholeCell = " " + wholeCell;
                            }
                            currentRow--;
                            // go to privouse cell
                            //since not all search terms has been found! 
                        }
                        else
                        {
                            query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 1);
                        }
                    }
                }
                else if (query[currentRow].Length > 5 && query[currentRow].Substring(query[currentRow].Length - 5, 5).ToUpper() == " END ")
                {
                    endcounter++;
                    wholeCell = " END " + wholeCell;
                    query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 5);
                }
                else if (query[currentRow].Length == 4 && query[currentRow] == "END ")
                {
                    endcounter++;
                    wholeCell = "END " + wholeCell;
                    query[currentRow] = "";
                    currentRow--;
                }
                else if (query[currentRow].Length >= 5 && wholeCell.Trim() == "" && query[currentRow].Substring(query[currentRow].Length - 5, 5).ToUpper() == " NOT ") //if last 5 letters are " NOT "
                {
                    if (query[currentRow].Length == 5) //if only " NOT "
                    {
                        query[currentRow] = "";
                        isInTheStatement = true;
                        currentRow--;
                    }
                    else //if " NOT" is at end
                    {
                        query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 4);
                        isInTheStatement = true;
                    }
                }
                else if (query[currentRow].Length == 4 && wholeCell.Trim() == "" && query[currentRow].Substring(query[currentRow].Length - 4, 4).ToUpper() == "NOT ") //if only "NOT "
                {
                    query[currentRow] = "";
                    isInTheStatement = true;
                    currentRow--;
                }
                else if (query[currentRow].Length > 6 && query[currentRow].Substring(query[currentRow].Length - 6, 6).ToUpper() == " CASE ")
                {
                    endcounter--;
                    wholeCell = "CASE " + wholeCell;
                    query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 5);
                    if (endcounter == 0 && currentGenCount == 0 && datasquarebracket == 0)
                    {
                        breakit = true;
                    }
                }
                else if (query[currentRow].Length == 5 && query[currentRow].Substring(query[currentRow].Length - 5, 5).ToUpper() == "CASE ")
                {
                    endcounter--;
                    wholeCell = "CASE " + wholeCell;
                    query[currentRow] = "";
                    if (endcounter == 0 && currentGenCount == 0 && datasquarebracket == 0)
                    {
                        breakit = true;
                    }
                    else
                    {
                        wholeCell = " " + wholeCell;
                        currentRow--;
                    }
                }
                else if (query[currentRow].Length == 1)
                {
                    wholeCell = " " + wholeCell;
                    query[currentRow] = "";
                    currentRow--;
                }
                else
                {
                    // A trailing whitespace at balanced depth, after some text has been gathered,
                    // marks the start of the operand; otherwise the space is kept and the walk
                    // goes on.
                    if (currentGenCount <= 0 && endcounter == 0 && datasquarebracket == 0 && wholeCell.Trim() != "")
                    {
                        breakit = true; // hvis der ikke findes en "[" før tegnet. 
                    }
                    else
                    {
                        wholeCell = " " + wholeCell;
                        query[currentRow] = query[currentRow].Substring(0, query[currentRow].Length - 1);
                    }
                }
            }
            return new Tuple<string, bool, List<string>>(wholeCell, isInTheStatement, query);
        }

        /// <summary>
        /// Returns column/value pairs for the simple equality conditions in the query's WHERE
        /// clause.
        /// </summary>
        public static List<Tuple<string, string>> GetWhereParts(string sqlQuery)
        {
            // Splits on whitespace that is not inside square brackets: the lookahead rejects a
            // space followed by non-'[' characters and then ']', so "[My Col]" stays one token.
            string[] whereParts = Regex.Split(StripWhereClause(sqlQuery), "\\s(?![^\\[]*\\])");
            List<Tuple<string, string>> WhereParts = new List<Tuple<string, string>>();
            foreach (string s in whereParts)
            {
                // Keeps tokens with an '=' that follows a character other than !, <, >, ' or '='
                // and that has at least one character after it, so !=, <=, >= and == are skipped.
                // Example: "A=1 AND [My Col]='x'" gives ("A","1") and ("[My Col]","'x'").
                if (Regex.IsMatch(s, "[^!<>'=]=."))
                {
                    // Only the text before the first and second '=' is kept; anything after a
                    // further '=' is dropped.
                    string[] splittedParts = s.Split('=');
                    Tuple<string, string> wherePart = new Tuple<string, string>(splittedParts[0], splittedParts[1]);
                    WhereParts.Add(wherePart);
                }
            }
            return WhereParts;
        }

        /// <summary>
        /// True for the listed built-in integer and floating-point types, including byte and sbyte;
        /// a null type throws ArgumentNullException.
        /// </summary>
        public static bool IsNumeric(this Type dataType)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException("dataType");
            }
            return dataType == typeof(int) || dataType == typeof(double) || dataType == typeof(decimal) || dataType == typeof(long) || dataType == typeof(short) || dataType == typeof(float) || dataType == typeof(short) || dataType == typeof(int) || dataType == typeof(long) || dataType == typeof(uint) || dataType == typeof(ushort) || dataType == typeof(uint) || dataType == typeof(ulong) || dataType == typeof(sbyte) || dataType == typeof(float) || dataType == typeof(byte);
        }

        public static bool IsDate(this Type dataType)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException("dataType");
            }
            return dataType == typeof(DateTime);
        }

        public static bool IsTime(this Type dataType)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException("dataType");
            }
            return dataType == typeof(TimeSpan);
        }

        /// <summary>
        /// Case-insensitive containment test that returns false when either string is null or
        /// empty.
        /// </summary>
        public static bool ContainsCi(this string s, string find)
        {
            return !string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(find) && !(s.IndexOf(find, StringComparison.OrdinalIgnoreCase) == -1);
        }

        /// <summary>
        /// Trims, then removes every occurrence of each non-empty identifier. When both identifiers
        /// are empty, the string comes back untrimmed; a null identifier throws when its Length is
        /// read.
        /// </summary>
        public static string RemoveBrackets(this string s, string leftIdentifier, string rightIdentifier)
        {
            return leftIdentifier.Length > 0 && rightIdentifier.Length == 0 ? s.Trim().Replace(leftIdentifier, "") : rightIdentifier.Length > 0 && leftIdentifier.Length == 0 ? s.Trim().Replace(rightIdentifier, "") : leftIdentifier.Length > 0 && rightIdentifier.Length > 0 ? s.Trim().Replace(leftIdentifier, "").Replace(rightIdentifier, "") : s;
        }

        /// <summary>
        /// Only when both identifiers are single characters are those characters trimmed from both
        /// ends, as many as there are, so "[[x]]" becomes "x"; otherwise the string is returned
        /// unchanged.
        /// </summary>
        public static string TrimBrackets(this string s, string leftIdentifier, string rightIdentifier)
        {
            return leftIdentifier.Length == 1 && rightIdentifier.Length == 1 ? s.Trim().Trim(char.Parse(leftIdentifier), char.Parse(rightIdentifier)) : s;
        }

        /// <summary>
        /// Removes surrounding whitespace, then any run of double quotes at either end.
        /// </summary>
        public static string TrimArg(this string s)
        {
            return s.Trim().Trim('"');
        }

        public static bool EqualsTrimArgCi(this string s, string constant)
        {
            return TrimArg(s).Equals(TrimArg(constant), StringComparison.OrdinalIgnoreCase);
        }

        public static string AddArg(this string s)
        {
            return '"' + s + '"';
        }

        /// <summary>
        /// Case-insensitive replace-all; each search resumes after the replaced text, so newValue
        /// is never rescanned. Example: "aXbxc" with "x" to "-" gives "a-b-c".
        /// </summary>
        public static string ReplaceCi(this string s, string oldValue, string newValue)
        {
            if (s == null)
                return null;
            if (string.IsNullOrEmpty(oldValue))
                return s;

            var result = new StringBuilder(Math.Min(4096, s.Length));
            int pos = 0;

            while (true)
            {
                int i = s.IndexOf(oldValue, pos, StringComparison.OrdinalIgnoreCase);
                if (i < 0)
                    break;

                result.Append(s, pos, i - pos);
                result.Append(newValue);

                pos = i + oldValue.Length;
            }

            result.Append(s, pos, s.Length - pos);
            return result.ToString();
        }

        /// <summary>
        /// Tests a type's full name as text, such as DataColumn.DataType.ToString(); only the nine
        /// listed names return true, so Byte and SByte return false here while IsNumeric accepts
        /// them.
        /// </summary>
        public static bool isnumericDataTmp(string DataType)
        {
            switch (DataType)
            {
                case "System.Single":

                    return true;

                case "System.Decimal":
                    return true;

                case "System.Double":
                    return true;

                case "System.Int16":
                    return true;

                case "System.Int32":
                    return true;

                case "System.Int64":
                    return true;

                case "System.UInt16":
                    return true;

                case "System.UInt32":
                    return true;

                case "System.UInt64":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks for a provider type name in formula text in three forms, in this order:
        /// CHOOSE(1&lt;sep&gt;"Name" and Name"&amp;COUNT( (both case-insensitive and rewritten to a
        /// plain call) and Name( (case-sensitive). The first type in assembly order that matches
        /// wins.
        /// </summary>
        public static AProviderFunction IsProviderFunction(string theText, SolverenSpreadSheet rss, SolverenConnectionService rcs)
        {
            string result = null;
            var types = GetTypesInNamespace(Assembly.GetExecutingAssembly(), "LanteNor.Providers.LantaLioSystems");
            if (types.Any(s => theText.IndexOf("CHOOSE(1" + listSeparator + "\"" + s.Name + "\"", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                result = types.Find(s => theText.IndexOf("CHOOSE(1" + listSeparator + "\"" + s.Name + "\"", StringComparison.OrdinalIgnoreCase) >= 0).Name;
                theText = ReplaceFakeFuncWithSolverenFunc(theText, result);
            }
            else if (types.Any(s => theText.IndexOf(s.Name + "\"&COUNT(", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                result = types.Find(s => theText.IndexOf(s.Name + "\"&COUNT", StringComparison.OrdinalIgnoreCase) >= 0).Name;
                theText = ReplaceFakeFuncWithSolverenFunc(theText, result);
            }
            else if (types.Any(s => theText.Contains(s.Name + "(")))
            {
                result = types.Find(s => theText.Contains(s.Name + "(")).Name;
            }
            if (result != null)
            {
                // The type is created by name from this assembly and cast to AProviderFunction,
                // then the services are attached before SetArgumentList receives the rewritten
                // text. Returns null when no form matched.
                AProviderFunction instance = (AProviderFunction)Activator.CreateInstance(AssemblyName, "LanteNor.Providers.LantaLioSystems." + result).Unwrap();
                instance.SolverenConnectionService = rcs;
                instance.SolverenSpreadSheet = rss;
                instance.SetArgumentList(theText);
                return instance;
            }
            return null;
        }

        /// <summary>
        /// Name of the executing assembly, used by IsProviderFunction to create provider instances
        /// by type name.
        /// </summary>
        private static readonly string AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Reads the criteria as pairs: sign at even index, value at odd index. Each criterion that
        /// matches adds a tuple whose flag is false only for a "-" sign, so "+" and "!" both give
        /// true. A criterion can add more than one tuple, and an odd trailing element is ignored.
        /// </summary>
        public static Tuple<bool, string>[] match(string[] whereClauseparts, string dataValue, bool isNumeric, DataColumnCollection Columns)
        {
            int count = whereClauseparts.Count();
            List<Tuple<bool, string>> matches = new List<Tuple<bool, string>>();
            for (int k = 0, count2 = count / 2; k < count2; k++)
            {
                string[] interval = SplitInterval(whereClauseparts[k * 2 + 1]);
                if (Columns == null)
                {
                    if (interval == null)
                    {
                        // Text data must equal the criterion exactly, using an ordinal comparison
                        // of the trimmed strings; a criterion of SUM matches any text value.
                        if ((!isNumeric && string.CompareOrdinal(dataValue.Trim(), whereClauseparts[k * 2 + 1].Trim()) == 0) || whereClauseparts[k * 2 + 1].Trim().ToUpper() == "SUM")
                        {
                            matches.Add(new Tuple<bool, string>(!(whereClauseparts[k * 2] == "-"), null));
                        }
                        double ValueN;
                        double CellValueN;
                        // Numeric data and criterion are both parsed as double and must be equal.
                        // Example: data "7" against criterion "7" gives (true, null) for a "+"
                        // sign.
                        if ((isNumeric && double.TryParse(dataValue.Trim(), out ValueN) && double.TryParse(whereClauseparts[k * 2 + 1].Trim(), out CellValueN)) && (!(dataValue.ToUpper() == "SUM") && ((ValueN == CellValueN) || (whereClauseparts[k * 2 + 1].Trim().ToUpper() == "SUM"))))
                        {
                            matches.Add(new Tuple<bool, string>(!(whereClauseparts[k * 2] == "-"), null));
                        }
                    }
                    else
                    {
                        // An interval "low<high" is inclusive at both ends; text is compared
                        // ordinally, so "B" lies within "A<C".
                        if ((!isNumeric && ((string.CompareOrdinal(dataValue.Trim(), interval[0].Trim()) >= 0) && (string.CompareOrdinal(dataValue.Trim(), interval[1].Trim()) <= 0))))
                        {
                            matches.Add(new Tuple<bool, string>(!(whereClauseparts[k * 2] == "-"), null));
                        }
                        double minN;
                        double ValueN;
                        double maxN;
                        // Example: numeric data "7" against "5<10" passes because 5 ≤ 7 ≤ 10.
                        if ((isNumeric && (double.TryParse(dataValue.Trim(), out ValueN) && (double.TryParse(interval[0].Trim(), out minN) && (double.TryParse(interval[1].Trim(), out maxN))) && (ValueN >= minN && ValueN <= maxN))))
                        {
                            matches.Add(new Tuple<bool, string>(!(whereClauseparts[k * 2] == "-"), null));
                        }
                    }
                }
                // With columns given, the data value is ignored; each column caption that equals
                // the criterion or lies inside its interval, compared upper-case and ordinal, adds
                // a tuple carrying that caption.
                if (Columns != null)
                {
                    foreach (DataColumn dc in Columns)
                    {
                        if ((string.CompareOrdinal(dc.Caption.Trim().ToUpper(), whereClauseparts[k * 2 + 1].Trim().ToUpper()) == 0) || (interval != null && (string.CompareOrdinal(dc.Caption.Trim().ToUpper(), interval[0].Trim().ToUpper()) >= 0) && (string.CompareOrdinal(dc.Caption.Trim().ToUpper(), interval[1].Trim().ToUpper()) <= 0)))
                        {
                            matches.Add(new Tuple<bool, string>(string.CompareOrdinal(whereClauseparts[k * 2], "-") != 0, dc.Caption));
                        }
                    }
                }
            }

            return matches.ToArray();
        }

        /// <summary>
        /// Combines an existing cell value with a new value according to an operation name written
        /// with its quotes, as in "ADDTOEXISTING". An unknown operation returns the new value, and
        /// a null secondary throws when its type is read.
        /// </summary>
        public static object ReturnResult(object baseObject, object secondary, string operation, int? decimals)
        {
            // An empty existing value or an empty operation takes this path: a numeric new value
            // is negated for subtract and gives null for multiply or divide; a text new value
            // gives "" for those three operations.
            if (baseObject == null || operation == "" || baseObject.ToString() == "")
            {
                if (IsNumeric(secondary.GetType()))
                {
                    if (operation == "\"SUBTRACTFROMEXISTING\"")
                    {
                        return -Convert.ToDouble(secondary);
                    }
                    else if (operation == "\"MULTIPLYEXISTINGBY\"" || operation == "\"DIVIDEEXISTINGBY\"")
                    {
                        return null;
                    }
                    else
                    {
                        return secondary; //if empty just return value by its self
                    }
                }
                else
                {
                    if (operation == "\"SUBTRACTFROMEXISTING\"" || operation == "\"MULTIPLYEXISTINGBY\"" || operation == "\"DIVIDEEXISTINGBY\"")
                    {
                        return "";
                    }
                    else
                    {
                        return secondary; //if empty just return value by its self
                    }
                }

            }

            // Arithmetic runs only when both values have the same type or are both numeric; the
            // result is a double. Example: int 10 multiplied by double 4 gives 40.0.
            if (baseObject.GetType() == secondary.GetType() || ((IsNumeric(baseObject.GetType()) && IsNumeric(secondary.GetType()))))
            {
                if (operation == "\"ADDTOEXISTING\"")
                {
                    if (IsNumeric(baseObject.GetType()))
                    {
                        return Convert.ToDouble(baseObject) + Convert.ToDouble(secondary);
                    }
                    else
                    {
                        // Text values are combined as a '/'-separated list.
                        return baseObject + "/" + secondary;
                    }
                }
                else if (operation == AProviderFunction.SubtractFromExistingValues[2])
                {
                    if (IsNumeric(baseObject.GetType()))
                    {
                        return Convert.ToDouble(baseObject) - Convert.ToDouble(secondary);
                    }
                    else
                    {
                        // Text subtraction removes every '/'-separated part of the existing value
                        // that also appears in the new value: "a/b/c" minus "b" gives "a/c", and
                        // removing all parts gives "".
                        List<string> existingStrings = baseObject.ToString().Split('/').ToList();
                        existingStrings.RemoveAll(t => secondary.ToString().Split('/').ToList().Contains(t));
                        return existingStrings.Count > 0 ? existingStrings.Aggregate((x, y) => x + "/" + y) : "";
                    }
                }
                else if (operation == "\"MULTIPLYEXISTINGBY\"")
                {
                    if (IsNumeric(baseObject.GetType()))
                    {
                        return Convert.ToDouble(baseObject) * Convert.ToDouble(secondary);
                    }
                    else
                    {
                        return baseObject + "*" + secondary;
                    }
                }
                else if (operation == "\"DIVIDEEXISTINGBY\"")
                {
                    if (IsNumeric(baseObject.GetType()))
                    {
                        // Numeric division by zero returns null instead of a double infinity.
                        if (Convert.ToDouble(secondary) == 0)
                        {
                            return null;
                        }
                        return Convert.ToDouble(baseObject) / Convert.ToDouble(secondary);
                    }
                    else
                    {
                        return baseObject + "//" + secondary;
                    }
                }
                else
                {
                    return secondary;
                }
            }
            else
            {
                // Values of different, non-numeric types leave the new value in place of the
                // existing one.
                return secondary; //hvis ikke de er samme type overskriv det med data fra databasen!
            }
        }

        /// <summary>
        /// Splits every non-empty cell of a criteria area with SplitString; cells that are null or
        /// hold empty text stay null in the result.
        /// </summary>
        public static string[,][] SplitInRangeArea(object[,] area, bool evaluateIntervals)
        {
            int RowMax = area.GetLength(0);
            int ColMax = area.GetLength(1);
            string[,][] SheetRange = new string[RowMax, ColMax][];
            for (int i = 0; i < RowMax; i++)
            {
                for (int j = 0; j < ColMax; j++)
                {
                    // The source is read with lower bound 1 on both axes, while the result is
                    // zero-based, so result [0,0] comes from area [1,1].
                    if (area[i + 1, j + 1] != null && area[i + 1, j + 1].ToString() != "")
                    {
                        // With evaluateIntervals set, '-' splits criteria; otherwise minus signs
                        // stay inside the values.
                        if (evaluateIntervals)
                        {
                            SheetRange[i, j] = SplitString(area[i + 1, j + 1].ToString(), false);
                        }
                        else
                        {
                            SheetRange[i, j] = SplitString(area[i + 1, j + 1].ToString(), true);
                        }
                    }
                }
            }
            return SheetRange;
        }

        /// <summary>
        /// Splits at the first '&lt;' into the text before and after it, so "10&lt;20" gives
        /// ["10","20"]; returns null when there is no '&lt;'.
        /// </summary>
        public static string[] SplitInterval(string stringtosplit)
        {
            int len = stringtosplit.Length;
            for (int i = 0; i < len; i++)
            {
                if (stringtosplit[i] == '<')
                {
                    return new string[] { stringtosplit.Substring(0, i), stringtosplit.Substring(i + 1, stringtosplit.Length - i - 1) };
                }
            }
            return null;
        }

        /// <summary>
        /// Like SplitInRangeArea, with '-' always splitting and cells holding empty text still
        /// split into ["+", ""].
        /// </summary>
        public static string[,][] SplitMatchArea(object[,] area)
        {
            int RowMax = area.GetLength(0);
            int ColMax = area.GetLength(1);
            string[,][] SheetRange = new string[RowMax, ColMax][];
            for (int i = 0; i < RowMax; i++)
            {
                for (int j = 0; j < ColMax; j++)
                {
                    if (area[i + 1, j + 1] != null)
                    {
                        SheetRange[i, j] = SplitString(area[i + 1, j + 1].ToString(), false);
                    }
                }
            }
            return SheetRange;
        }

        /// <summary>
        /// Splits at top-level '+', '!' and, unless ignoreMinus, '-' into alternating sign and
        /// value entries, as match expects. A leading "+" is added when the text does not start
        /// with a sign: "A+B-C" gives ["+","A","+","B","-","C"], and "-A" gives ["-","A"].
        /// </summary>
        public static string[] SplitString(string stringToSplit, bool ignoreMinus)
        {
            List<string> SplittedString = new List<string>();
            int lastAdd = 0;
            int parenthesisCount = 0;
            for (int i = 0; i < stringToSplit.Length; i++)
            {
                if (stringToSplit[i] == '(')
                {
                    parenthesisCount++;
                }
                // Closing parentheses only lower the depth while it is positive, so a stray ')'
                // never makes it negative.
                if (stringToSplit[i] == ')' && parenthesisCount > 0)
                {
                    parenthesisCount--;
                }
                if (stringToSplit[i] == '+' || (stringToSplit[i] == '-' && !ignoreMinus) || stringToSplit[i] == '!')
                {
                    if (parenthesisCount == 0)
                    {
                        // A sign directly after the previous split, such as at index 0, is added
                        // on its own with no value before it.
                        if (lastAdd == i)
                        {
                            SplittedString.Add(stringToSplit.Substring(lastAdd, 1));
                            lastAdd = i + 1;
                        }
                        else
                        {
                            if (lastAdd == 0)
                            {
                                SplittedString.Add("+");
                            }
                            SplittedString.Add(GetSubstringWithCase(stringToSplit.Substring(lastAdd, i - lastAdd)));
                            SplittedString.Add(stringToSplit.Substring(i, 1));
                            lastAdd = i + 1;
                        }
                    }
                }
            }
            if(lastAdd == 0) 
            {
                SplittedString.Add("+");
            }
            // The text after the last sign is always added, so a trailing sign leaves a final
            // empty value.
            SplittedString.Add(GetSubstringWithCase(stringToSplit.Substring(lastAdd, stringToSplit.Length - lastAdd)));
            return SplittedString.ToArray();
        }

        /// <summary>
        /// Any casing of "SUM" is returned as upper case; all other values are returned unchanged.
        /// </summary>
        private static string GetSubstringWithCase(string s) //rules for renaming the functions to the correct case in their root form.
        {
            return !s.Equals("SUM", StringComparison.OrdinalIgnoreCase) ? s : "SUM";
        }

        public static string[] SplitStringIgnoreParenthesisAndDoubleQuotes(string stringToSplit)
        {
            return SplitStringIgnoreParenthesisAndDoubleQuotes(stringToSplit, ',');
        }

        /// <summary>
        /// Splits on separator only outside parentheses and double quotes. Example with ',':
        /// a,"b,c",f(d,e) gives [a, "b,c", f(d,e)]. Neighbouring separators give empty entries, and
        /// the text after the last separator is always added.
        /// </summary>
        public static string[] SplitStringIgnoreParenthesisAndDoubleQuotes(string stringToSplit, char separator, int maxString = -1)
        {
            List<string> SplittedString = new List<string>();
            int lastAdd = 0, parenthesisCount = 0, doubleQuotesCount = 0;
            for (int i = 0, Length = stringToSplit.Length; i < Length; i++)
            {
                if (stringToSplit[i] == '(')
                {
                    parenthesisCount++;
                }
                else if (stringToSplit[i] == ')' && parenthesisCount > 0)
                {
                    parenthesisCount--;
                }
                else if (stringToSplit[i] == '"' && doubleQuotesCount == 0)
                {
                    doubleQuotesCount++;
                }
                else if (stringToSplit[i] == '"' && doubleQuotesCount > 0)
                {
                    doubleQuotesCount--;
                }
                // Once the current piece reaches maxString characters, both depth counters are
                // reset, so an unclosed '(' or '"' cannot hold back splitting past that length;
                // the default -1 never triggers this.
                if (i - lastAdd == maxString)
                {
                    parenthesisCount = 0;
                    doubleQuotesCount = 0;
                }
                if (stringToSplit[i] == separator && parenthesisCount == 0 && doubleQuotesCount == 0)
                {
                    if (lastAdd == i)
                    {
                        SplittedString.Add("");
                        lastAdd = i + 1;
                    }
                    else
                    {
                        SplittedString.Add(stringToSplit.Substring(lastAdd, i - lastAdd));
                        lastAdd = i + 1;
                    }
                }
            }
            SplittedString.Add(stringToSplit.Substring(lastAdd, stringToSplit.Length - lastAdd));
            return SplittedString.ToArray();
        }

        /// <summary>
        /// Replaces oldChar only outside double-quoted text, so a;"b;c" with ';' to ',' gives
        /// a,"b;c".
        /// </summary>
        public static string ReplaceIgnoreDoubleQuotes(string stringToSplit, char oldChar, char newChar)
        {
            int doubleQuotesCount = 0;
            var split = stringToSplit.ToCharArray();
            for (var i = 0; i < split.Length; i++)
            {
                var c = split[i];
                if (c == '"' && doubleQuotesCount == 0)
                {
                    doubleQuotesCount++;
                }
                else if (c == '"' && doubleQuotesCount > 0)
                {
                    doubleQuotesCount--;
                }
                if (c == oldChar && doubleQuotesCount == 0)
                {
                    split[i] = newChar;
                }
            }
            return new string(split);
        }

        /// <summary>
        /// Same as ReplaceIgnoreDoubleQuotes, but also skips characters inside parentheses.
        /// </summary>
        public static string ReplaceIgnoreParenthesisAndDoubleQuotes(string stringToSplit, char oldChar, char newChar)
        {
            int parenthesisCount = 0, doubleQuotesCount = 0;
            var split = stringToSplit.ToCharArray();
            for (var i = 0; i < split.Length; i++)
            {
                var c = split[i];
                if (c == '(')
                {
                    parenthesisCount++;
                }
                else if (c == ')' && parenthesisCount > 0)
                {
                    parenthesisCount--;
                }
                else if (c == '"' && doubleQuotesCount == 0)
                {
                    doubleQuotesCount++;
                }
                else if (c == '"' && doubleQuotesCount > 0)
                {
                    doubleQuotesCount--;
                }
                if (c == oldChar && parenthesisCount == 0 && doubleQuotesCount == 0)
                {
                    split[i] = newChar;
                }
            }
            return new string(split);
        }

        /// <summary>
        /// Comma split that respects parentheses only; double quotes are not tracked, so a comma
        /// inside a quoted string still splits it.
        /// </summary>
        public static string[] SplitStringIgnoreParenthesis(string stringtosplit)
        {
            List<string> SplittedString = new List<string>();
            int lastAdd = 0;
            int parenthesisCount = 0;
            for (int i = 0, Length = stringtosplit.Length; i < Length; i++)
            {
                if (stringtosplit[i] == '(')
                {
                    parenthesisCount++;
                }
                if (stringtosplit[i] == ')' && parenthesisCount > 0)
                {
                    parenthesisCount--;
                }
                if (stringtosplit[i] == ',' && parenthesisCount == 0)
                {
                    if (lastAdd == i)
                    {
                        SplittedString.Add("");
                        lastAdd = i + 1;
                    }
                    else
                    {
                        SplittedString.Add(stringtosplit.Substring(lastAdd, i - lastAdd));
                        lastAdd = i + 1;
                    }
                }
            }
            SplittedString.Add(stringtosplit.Substring(lastAdd, stringtosplit.Length - lastAdd));
            return SplittedString.ToArray();
        }

        /// <summary>
        /// Splits on commas outside single quotes: 'a,b',c gives ['a,b', c]. A doubled quote
        /// toggles the state twice, so 'it''s' stays one piece.
        /// </summary>
        public static string[] SplitStringIgnoreQuotes(string stringtosplit)
        {
            List<string> SplittedString = new List<string>();
            int lastAdd = 0;
            int singleQuotesCount = 0;
            for (int i = 0, Length = stringtosplit.Length; i < Length; i++)
            {
                if (stringtosplit[i] == '\'' && singleQuotesCount == 0)
                {
                    singleQuotesCount++;
                }
                else if (stringtosplit[i] == '\'' && singleQuotesCount > 0)
                {
                    singleQuotesCount--;
                }
                if (stringtosplit[i] == ',' && singleQuotesCount == 0)
                {
                    SplittedString.Add(stringtosplit.Substring(lastAdd, i - lastAdd));
                    lastAdd = i + 1;
                }
            }
            SplittedString.Add(stringtosplit.Substring(lastAdd, stringtosplit.Length - lastAdd));
            return SplittedString.ToArray();
        }

        /// <summary>
        /// Returns the text after the first "WHERE" up to the first GROUP BY, or HAVING, or ORDER
        /// BY, with runs of whitespace collapsed and spaces around '=' removed; returns "" when
        /// there is no WHERE. Keywords are searched case-insensitively anywhere in the text,
        /// including inside names and literals.
        /// </summary>
        public static string StripWhereClause(string sqlQuery)
        {
            string WhereClause = "";
            int start = sqlQuery.ToUpper().IndexOf("WHERE", 0);
            if (start != -1)
            {
                int charsNotinstring = -1;
                charsNotinstring = sqlQuery.ToUpper().IndexOf("GROUP BY", 0);
                // Each later keyword is searched only when the earlier ones were not found.
                if (charsNotinstring == -1) { charsNotinstring = sqlQuery.ToUpper().IndexOf("HAVING", 0); }
                if (charsNotinstring == -1) { charsNotinstring = sqlQuery.ToUpper().IndexOf("ORDER BY", 0); }
                if (charsNotinstring == -1)
                {
                    charsNotinstring = 0;
                }
                else
                {
                    // The offset becomes the number of characters to cut off from the end.
                    charsNotinstring = sqlQuery.Length - charsNotinstring;
                }
                // The +6 skips "WHERE" and the character after it. Example: "SELECT * FROM T WHERE
                // A = 1" has WHERE at 16 and length 27, giving Substring(22, 5) = "A = 1", which
                // becomes "A=1".
                WhereClause = sqlQuery.Substring(start + 6, sqlQuery.Length - start - 6 - charsNotinstring);
                Regex r = new Regex(@"\s\s+");
                WhereClause = r.Replace(WhereClause, " ");
                WhereClause = WhereClause.Replace("= ", "=");
                WhereClause = WhereClause.Replace(" =", "=");

                return WhereClause;
            }
            return "";
        }

        /// <summary>
        /// Turns the search forms into a plain call: "Name"&amp;COUNT becomes Name&amp;COUNT...
        /// with the quotes gone, and otherwise CHOOSE(1&lt;sep&gt;"Name"&lt;sep&gt; becomes Name(,
        /// so with ',' the text CHOOSE(1,"Foo",a,b) becomes Foo(a,b). Both replacements are ordinal
        /// and case-sensitive.
        /// </summary>
        public static string ReplaceFakeFuncWithSolverenFunc(string theText, string func)
        {
            if (theText.IndexOf("\"" + func + "\"&COUNT", StringComparison.Ordinal) >= 0)
            {
                return theText.Replace("\"" + func + "\"&COUNT", func);
            }
            else
            {
                return theText.Replace("CHOOSE(1" + listSeparator + "\"" + func + "\"" + listSeparator, func + "(");
            }
        }

        /// <summary>
        /// Serializes one object with BinaryFormatter; FileMode.Create replaces an existing file,
        /// while append adds another serialized object after the existing content.
        /// </summary>
        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, objectToWrite);
            }
        }

        /// <summary>
        /// Deserializes the first object in the file and casts it to T; a missing file or an object
        /// of another type throws.
        /// </summary>
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                return (T)binaryFormatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Removes every carriage return, line feed and tab anywhere in the string, then trims the
        /// whitespace that remains at both ends.
        /// </summary>
        public static string TrimSpecials(this string str)
        {
            var invalidChars = new HashSet<char> { '\r', '\n', '\t' };
            var sb = new StringBuilder();
            foreach (var ch in str)
            {
                if (!invalidChars.Contains(ch))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString().Trim();
        }
    }
}
