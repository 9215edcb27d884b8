/*
 * Turns rows read from a DataTable into SQL text that inserts, updates or deletes records, and
 * compares imported values with values read from a database. The ConvertDataTableToObjectArray
 * methods first flatten rows into tuples of key values plus a value. Each tuple then goes to a
 * GenerateQuery or GenerateQueryWithMap overload, which takes the target table and fixed column
 * conditions from the FROM and WHERE clauses of a source query through SimpleParser. Every value
 * written into the text passes through GetImportValuesForQuery or its ODBC counterpart, which
 * choose quoting, number and date formatting and the empty-value default by column type and
 * operation letter. ObjectIsEmpty, ObjectArrayIsEmpty and TheSame decide emptiness and equality,
 * GetImportValues prepares typed values instead of text, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Classes
{
  /// <summary>
  /// Holds only static methods and no fields, so its methods share nothing and can be called in any
  /// order.
  /// </summary>
  internal class LantaLioImportHelper
  {
    #region Datetime / TimeSpan format recognition

    /// <summary>
    /// Converts the object value to a DateTime or a Timespan object.
    /// The object value is compared against known date/time formats, which include: ISO 8601, .NET serialization, and "standard usage" (Swedish/English).
    /// Revert to comparison of floating point numbers with known UTC base (1899-12-30:000.00 = 1900-01-00:000.00 = 1900-01-01).
    /// Due to the removed UTC, some minor pre-1900 support is left as-is due to no requirement on UTC support, thus obsolete edge cases *might* occur.
    /// </summary>
    private static object GetValueAsDateTime(Type dataType, object value)
    {
      // Only DateTime and TimeSpan columns get any conversion; every other type reaches the final
      // return, where the value passes through unchanged and null becomes DBNull.
      if (dataType == typeof(DateTime) || dataType == typeof(TimeSpan))
      {
        DateTime newDt;
        // A string the current culture parses as a date is not converted here: the original object
        // is returned as it came in, so the caller receives text, not a DateTime. Only text that
        // fails date parsing goes on to the serial-number path.
        if (value != null && !DateTime.TryParse(value.ToString(), out newDt))
        {
          //Seems to be something to convert else try to convert this according to UTC 1899-12-30 that converts the time into fractions.
          if (Double.TryParse(value.ToString(), out _))
          {
            // A TimeSpan can be represented as either floating point (1899-12-30:000) +time
            // or simply the time knowing that it is a full within a day as "0" as UTC, therefore we get only the full day.
            // 2020-01-01 02:00:10 as 2020-01-01 represented as float = 43831.0
            if (dataType == typeof(TimeSpan))
            {
              // For a TimeSpan column the date part is dropped: 43831.5 becomes 2020-01-01 12:00,
              // and only 12:00:00 is returned.
              newDt = DateTime.FromOADate(Convert.ToDouble(value));
              return newDt.TimeOfDay;
            }

            // DateTime columns keep the whole value of the serial number, so 43831.25 gives
            // 2020-01-01 06:00.
            return DateTime.FromOADate(Convert.ToDouble(value));
          }

          // Text that is neither a date nor a number ends the conversion with a plain Exception.
          throw new Exception("Unknown date format");
        }

        // Reached when the value parsed as a date or was null; null becomes DBNull so callers get
        // a database null rather than a CLR null.
        return value ?? Convert.DBNull;
      }

      return value ?? Convert.DBNull;
    }

    #endregion

    /// <summary>
    /// Renders one value as a SQL literal for the GenerateQuery and GenerateQueryWithMap methods.
    /// Empty values go to GetImportDefaultValueAsString, dates and times go to
    /// GetValueAsDateTimeForQuery, numbers become unquoted text with a period as the decimal mark,
    /// and anything else becomes a single-quoted string with embedded quotes doubled. The crudType
    /// letter matters only for empty values.
    /// </summary>
    public static object GetImportValuesForQuery(object value, bool negate, Type dataType, string crudType)
    {
      object ret;
      // Null and the empty string are treated alike. A string of spaces is not empty here: it is
      // quoted for text columns and rejected by NumericLiteral for numeric ones.
      if (value == null || value.ToString() == "")
      {
        ret = GetImportDefaultValueAsString(dataType, crudType);
      }
      else if (dataType == typeof(DateTime) || dataType == typeof(TimeSpan))
      {
          ret = GetValueAsDateTimeForQuery(dataType, value);
      }
      else if (SolverenCore.IsNumeric(dataType))
      {
        ret = negate ? ((-Convert.ToDouble(value))).ToString().Replace(',', '.') : NumericLiteral(value.ToString().Replace(',', '.'));
      }
      else
      {
        // Text that looks like a date with a zero time (19 characters ending in 00:00:00) is cut
        // to its first ten characters, so "2020-01-01 00:00:00" is written as '2020-01-01'. The
        // early return skips the assignment to ret.
        if (value.ToString().Trim().Length == 19 && value.ToString().Trim().EndsWith("00:00:00"))
        {
          return "'" + value.ToString().Trim().Substring(0, 10).Replace("'", "''") + "'";
        }

        // Quotes are doubled so the value stays one literal: it's becomes 'it''s'.
        ret = "'" + value.ToString().Replace("'", "''") + "'";
      }

      return ret;
    }

    /// <summary>
    /// Makes the same decisions as GetImportValuesForQuery, except that dates and times go through
    /// GetValueAsDateTimeForQueryODBC, so dates come out as #MM/dd/yyyy# literals rather than
    /// quoted culture text.
    /// </summary>
    public static object GetImportValuesForQueryODBC(object value, bool negate, Type dataType, string crudType, string dbType)
    {
      object ret;
      if (value == null || value.ToString() == "")
      {
        ret = GetImportDefaultValueAsString(dataType, crudType);
      }
      else if (dataType == typeof(DateTime) || dataType == typeof(TimeSpan))
      {
        // This is the only branch that differs from GetImportValuesForQuery; the numeric and text
        // branches below match it step for step.
        ret = GetValueAsDateTimeForQueryODBC(dataType, value);
      }
      else if (SolverenCore.IsNumeric(dataType))
      {
        ret = negate ? ((-Convert.ToDouble(value))).ToString().Replace(',', '.') : NumericLiteral(value.ToString().Replace(',', '.'));
      }
      else
      {
        if (value.ToString().Trim().Length == 19 && value.ToString().Trim().EndsWith("00:00:00"))
        {
          return "'" + value.ToString().Trim().Substring(0, 10).Replace("'", "''") + "'";
        }

        ret = "'" + value.ToString().Replace("'", "''") + "'";
      }

      return ret;
    }

    /// <summary>
    /// Returns the text unchanged when it is null, empty, or an invariant-format number with an
    /// optional sign, period decimal mark and exponent. NumberStyles.Float allows no thousands
    /// separators, so "1.234.5" or "1,000" throws FormatException. Text that fails the check is
    /// never written unquoted into a query.
    /// </summary>
    private static string NumericLiteral(string text)
    {
      if (string.IsNullOrEmpty(text) || Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
        return text;
      throw new FormatException("Not a numeric value: " + text);
    }

    /// <summary>
    /// Formats a date or time value as a quoted SQL literal using the default DateTime or TimeSpan
    /// text. Text that parses as a date is re-formatted, so the literal follows the current culture
    /// rather than the layout of the input. A number is read as an OLE Automation serial date,
    /// where 43831 is 2020-01-01.
    /// </summary>
    private static object GetValueAsDateTimeForQuery(Type dataType, object value)
    {
      if (value == null)
        return Convert.DBNull;
      if (dataType == typeof(DateTime))
      {
        if (DateTime.TryParse(value.ToString(), out DateTime newDt))
        {
          // ToString() without a format uses the current culture; for example, 2020-01-31 14:05
          // gives '2020-01-31 14:05:00' under a Swedish culture.
          return "'" + newDt.ToString() + "'";
        }
        else if(Double.TryParse(value.ToString(), out _))
        {
          return "'" + DateTime.FromOADate(Convert.ToDouble(value)).ToString() + "'";
        }
        else
        {
          // Text that is neither a date nor a number stops the whole statement from being built.
          throw new Exception("Unknown date format");
        }
      }
      else if (dataType == typeof(TimeSpan))
      {
        if (DateTime.TryParse(value.ToString(), out DateTime newDt))
        {
          // Only the time of day is kept: '2020-01-31 14:05' gives '14:05:00'. TimeSpan.ToString
          // prints hh:mm:ss the same way under every culture.
          return "'" + newDt.TimeOfDay.ToString() + "'";
        }
        else if (Double.TryParse(value.ToString(), out _))
        {
          // A serial number keeps only its fraction of a day, so 0.75 becomes '18:00:00'.
          return "'" + DateTime.FromOADate(Convert.ToDouble(value)).TimeOfDay.ToString() + "'";
        }
        else
        {
          throw new Exception("Unknown time format");
        }
      }
      else
      {
        // For any other type, the zero-time trimming of GetImportValuesForQuery is repeated
        // without doubling quotes, and any other value is returned as the original object.
        if (value.ToString().Trim().Length == 19 && value.ToString().Trim().EndsWith("00:00:00"))
        {
          return "'" + value.ToString().Trim().Substring(0, 10) + "'";
        }
        return value;
      }
    }

    /// <summary>
    /// Works like GetValueAsDateTimeForQuery, but dates are wrapped in # signs and written
    /// month/day/year. The quoted slashes in the format string make them literal slashes instead of
    /// the culture's date separator. The time part of a DateTime is dropped, so 2020-01-31 14:05
    /// becomes #01/31/2020#, while TimeSpan columns still use quoted hh:mm:ss text.
    /// </summary>
    private static object GetValueAsDateTimeForQueryODBC(Type dataType, object value)
    {
      if (value == null)
        return Convert.DBNull;
      if (dataType == typeof(DateTime))
      {
        if (DateTime.TryParse(value.ToString(), out DateTime newDt))
        {
          // Because only the date is written, a DateTime key used in a condition matches on its
          // day, not on its exact time.
          return "#" + newDt.ToString("MM'/'dd'/'yyyy") + "#";
        }
        else if (Double.TryParse(value.ToString(), out _))
        {
          return "#" + DateTime.FromOADate(Convert.ToDouble(value)).ToString("MM'/'dd'/'yyyy") + "#";
        }
        else
        {
          throw new Exception("Unknown date format");
        }
      }
      else if (dataType == typeof(TimeSpan))
      {
        if (DateTime.TryParse(value.ToString(), out DateTime newDt))
        {
          return "'" + newDt.TimeOfDay.ToString() + "'";
        }
        else if (Double.TryParse(value.ToString(), out _))
        {
          return "'" + DateTime.FromOADate(Convert.ToDouble(value)).TimeOfDay.ToString() + "'";
        }
        else
        {
          throw new Exception("Unknown time format");
        }
      }
      else
      {
        if (value.ToString().Trim().Length == 19 && value.ToString().Trim().EndsWith("00:00:00"))
        {
          return "'" + value.ToString().Trim().Substring(0, 10) + "'";
        }
        return value;
      }
    }

    /// <summary>
    /// Flattens each row into one tuple: the first matchCount cells become the key array, and the
    /// cell right after them becomes the single value. With columns Region, Year, Q1, Q2 and
    /// matchCount 2, the row (North, 2020, 10, 20) yields (["North", 2020, null], 10), and Q2 is
    /// not read.
    /// </summary>
    public static void ConvertDataTableToObjectArrayForMatrix(DataTable theDataTable, List<Tuple<object[], object>> dataValues, int matchCount)
    {
      var objectsIn = theDataTable.Rows;
      var matrixCount = objectsIn.Count;
      var headerCount = theDataTable.Columns.Count;

      var valColCount = headerCount - matchCount;

      // When no column is left after the key columns, there is no value to pair with a key, so
      // nothing is added and the list stays as it came.
      if (valColCount < 1)
        return;

      for (var j = 0; j < matrixCount; ++j)
      {
        // The key array has headerCount - 1 slots, so with more than one value column the slots
        // past matchCount stay null.
        var objectOut = new object[headerCount - 1];
        var objectIn = objectsIn[j];

        for (var i = 0; i <= matchCount; ++i)
        {
          if (i < matchCount)
          {
            objectOut[i] = objectIn[i];
          }
          else
          {
            // The tuple is added when i reaches matchCount, so each row adds exactly one tuple,
            // whose second item is the cell at index matchCount. The list is only appended to,
            // never cleared.
            dataValues.Add(new Tuple<object[], object>(objectOut, objectIn[i]));
          }
        }
      }
    }

    /// <summary>
    /// Copies every cell of every row into a full-width key array and pairs it with a null value,
    /// so the caller's list grows by the row count. In GenerateQueryWithMap, a null second item
    /// selects the plain update branch.
    /// </summary>
    public static void ConvertDataTableToObjectArrayForSingle(DataTable theDataTable, List<Tuple<object[], object>> dataValues)
    {
      var objectsIn = theDataTable.Rows;
      var matrixCount = objectsIn.Count;
      var headerCount = theDataTable.Columns.Count;

      for (var j = 0; j < matrixCount; ++j)
      {
        var objectOut = new object[headerCount];
        var objectIn = objectsIn[j];

        for (var i = 0; i < headerCount; ++i)
        {
          objectOut[i] = objectIn[i];
        }

        dataValues.Add(new Tuple<object[], object>(objectOut, null));
      }
    }

    /// <summary>
    /// Reports whether every element is empty. Null always counts as empty, and a number equal to
    /// zero counts as empty only when zeroIsNotEmpty is false. DBNull and empty strings are not
    /// empty here, because their text does not parse as a number. With zeroIsNotEmpty false, {null,
    /// "0", 0.0} gives true and {null, "x"} gives false; an empty array gives true.
    /// </summary>
    public static bool ObjectArrayIsEmpty(object[] objectArray, bool zeroIsNotEmpty)
    {
      var ret = true;
      for (var i = 0; i < objectArray.Length; ++i)
      {
        if (objectArray[i] != null)
        {
          if (zeroIsNotEmpty)
          {
            ret = false;
          }
          else
          {
            // Double.TryParse uses the current culture, so "0", "-0" and 0.000 all count as zero
            // when zeros are treated as empty.
            if (Double.TryParse(objectArray[i].ToString(), out var fObj))
            {
              if (fObj == 0f)
              {
                continue;
              }

              ret = false;
            }
            else
            {
              ret = false;
            }
          }
        }

        // The loop stops at the first non-empty element, since one is enough to make the array
        // non-empty.
        if (!ret)
        {
          break;
        }
      }

      return ret;
    }

    /// <summary>
    /// Single-value form of ObjectArrayIsEmpty, except that here DBNull also counts as empty. An
    /// empty string is not numeric, so it counts as non-empty. With zeroIsNotEmpty false, 0, "0"
    /// and "0.00" are empty, while 5 and "abc" are not.
    /// </summary>
    public static bool ObjectIsEmpty(object obj, bool zeroIsNotEmpty)
    {
      var ret = true;

      if (obj != null && obj.GetType() != typeof(DBNull))
      {
        if (zeroIsNotEmpty)
        {
          ret = false;
        }
        else
        {
          if (Double.TryParse(obj.ToString(), out var fObj))
          {
            // The double is compared with 0f, which widens to exactly 0.0, so only an exact zero
            // is empty; 0.0001 is not.
            if (fObj != 0f)
            {
              ret = false;
            }
          }
          else
          {
            ret = false;
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Builds one INSERT, UPDATE or DELETE statement from a tuple of key values, a value and a
    /// negate flag. The target table is the first table in the FROM clause of query, and each part
    /// of its WHERE clause becomes an extra column on insert or an extra AND condition on update
    /// and delete. Keys map to table columns by position. In the SolverenMatrixImport case, the
    /// value goes to the column right after the keys. Any crudType other than I, U or D yields an
    /// empty string.
    /// </summary>
    public static string GenerateQuery(DataTable table, string query, string crudType,
      Tuple<object[], object, bool> matchValue, string solverenFunctionName)
    {
      var strQuery = "";
      // SimpleParser gets empty identifier delimiters here; the overloads that take leftIdentifier
      // and rightIdentifier pass theirs instead.
      SimpleParser queryCraftAids = new SimpleParser("", "");
      var fromClause = queryCraftAids.GetClause(query, " FROM ");
      var lstTables = queryCraftAids.GetFromTables(fromClause);
      // The WHERE parts are parsed against the FROM tables. Each part supplies a column name, a
      // numeric flag and the text in WhereText1, which is copied into the statement.
      var whereClause = queryCraftAids.GetClause(query, " WHERE");
      var lstWhere = queryCraftAids.GetWhereParts(whereClause, lstTables);


      if (crudType == "I")
      {
        // Only the first FROM table is written to, so lstTables must hold at least one entry or
        // the indexing throws.
        var strInsInto = "INSERT INTO " + lstTables[0].Item1 + Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        // Keys are placed by position: key i goes into table.Columns[i]. The table's first columns
        // must therefore be the key columns, in the same order as the key array.
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          // nTmp only separates the first column from the rest, so that no leading comma is
          // written.
          if (nTmp++ == 0)
          {
            strInsInto = strInsInto + table.Columns[i].ColumnName;
            // An empty key on insert renders as NULL for every type, because crudType is "I" here.
            strValues = strValues + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
          else
          {
            strInsInto = strInsInto + "," + table.Columns[i].ColumnName;
            strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
        }

        // For a matrix import, the value (negated when Item3 is true) fills the column just after
        // the keys. Take columns Region, Year, Amount, keys {"North", 2020}, value 150 and a text
        // WHERE part Scenario = Budget, with Year and Amount numeric. The result is INSERT INTO T
        // (Region,Year,Amount,Scenario) VALUES ('North',2020,150,'Budget').
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          strInsInto = strInsInto + "," + table.Columns[matchValue.Item1.Length].ColumnName;
          strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType);
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + structWhere.ColumnName;
          // Numeric WHERE parts are copied bare, and the rest are wrapped in single quotes.
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        // UPDATE has two forms. A matrix import sets only the value column and matches on the key
        // columns. Any other function name sets every key column by position and matches only on
        // the query's WHERE parts.
        strQuery = "UPDATE " + lstTables[0].Item1 + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          strQuery = strQuery + table.Columns[matchValue.Item1.Length].ColumnName + " = " + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType) + Environment.NewLine;
        }
        else
        {
          // We are doing a single update.
          var first = true;
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            strQuery = strQuery + (first ? "" : ", ") + table.Columns[i].ColumnName + " = " + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType) + Environment.NewLine;
            first = false;
          }
        }
        // WHERE 1 = 1 lets every condition that follows begin with AND. If no key or WHERE
        // conditions are added, the statement applies to every row of the table.
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            // Passing "I" makes an empty key render as NULL for every type, instead of '' for
            // strings. The next line then writes "is NULL", because "= NULL" matches no row in
            // SQL.
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
            strQuery = strQuery + "AND " + table.Columns[i].ColumnName + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }
        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + structWhere.ColumnName + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        // For a non-matrix function name, DELETE gets only the query's WHERE parts as conditions,
        // so it removes every row those parts select.
        strQuery = "DELETE FROM  " + lstTables[0].Item1 + Environment.NewLine;
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            // Key conditions are rendered exactly as in the UPDATE branch, so the same empty key
            // becomes "is NULL".
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
            strQuery = strQuery + "AND " + table.Columns[i].ColumnName + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + structWhere.ColumnName + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Has the same shape as the GenerateQuery overload with identifiers, but every value is
    /// rendered by GetImportValuesForQueryODBC, so dates become #MM/dd/yyyy# literals. Table and
    /// column names pass through SolverenCore.Tablefixer and Columnfixer with the given delimiters.
    /// SimpleParser receives the same delimiters when it reads the source query.
    /// </summary>
    public static string GenerateQueryODBC(DataTable table, string query, string crudType,
      Tuple<object[], object, bool> matchValue, string solverenFunctionName, string leftIdentifier, string rightIdentifier)
    {
      var strQuery = "";
      SimpleParser queryCraftAids = new SimpleParser(leftIdentifier, rightIdentifier);
      var fromClause = queryCraftAids.GetClause(query, " FROM ");
      var lstTables = queryCraftAids.GetFromTables(fromClause);
      var whereClause = queryCraftAids.GetClause(query, " WHERE");
      var lstWhere = queryCraftAids.GetWhereParts(whereClause, lstTables);


      if (crudType == "I")
      {
        // The table name taken from the parsed FROM clause goes through Tablefixer before it is
        // written.
        var strInsInto = "INSERT INTO " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + 
                         Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          if (nTmp++ == 0)
          {
            strInsInto = strInsInto + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier);
            strValues = strValues + GetImportValuesForQueryODBC(matchValue.Item1[i], false, table.Columns[i].DataType, crudType, "Access");
          }
          else
          {
            strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier);
            strValues = strValues + "," + GetImportValuesForQueryODBC(matchValue.Item1[i], false, table.Columns[i].DataType, crudType, "Access");
          }
        }

        // As in the other overloads, the value column sits at index Item1.Length of the table.
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length].ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + GetImportValuesForQueryODBC(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType, "Access");
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        // The SET and WHERE logic matches the first GenerateQuery; only the naming and value
        // rendering differ.
        strQuery = "UPDATE " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          strQuery = strQuery + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length].ColumnName, leftIdentifier, rightIdentifier) + " = " + GetImportValuesForQueryODBC(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType, "Access") + Environment.NewLine;
        }
        else
        {
          // We are doing a single update.
          var first = true;
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            strQuery = strQuery + (first ? "" : ", ") + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) + " = " + GetImportValuesForQueryODBC(matchValue.Item1[i], false, table.Columns[i].DataType, crudType, "Access") + Environment.NewLine;
            first = false;
          }
        }

        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            // Key conditions use "I", so an empty key is NULL and is tested with is. A date key
            // matches on its date part only, because the # literal carries no time.
            var ss = GetImportValuesForQueryODBC(matchValue.Item1[i], false, table.Columns[i].DataType, "I", "Access").ToString();
            strQuery = strQuery + "AND " + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) 
                                 + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'")
                                 + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        // Without a matrix import, only the query's WHERE parts restrict the delete.
        strQuery = "DELETE FROM  " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var ss = GetImportValuesForQueryODBC(matchValue.Item1[i], false, table.Columns[i].DataType, "I", "Access").ToString();
            strQuery = strQuery + "AND " + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) 
                              + " =  " 
                              + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") 
                              + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Identical to the first GenerateQuery, except that the target table and every column name
    /// pass through SolverenCore.Tablefixer or Columnfixer with the given delimiters, and
    /// SimpleParser receives the same delimiters. Values still use GetImportValuesForQuery, so
    /// dates are quoted culture text rather than # literals.
    /// </summary>
    public static string GenerateQuery(DataTable table, string query, string crudType,
      Tuple<object[], object, bool> matchValue, string solverenFunctionName, string leftIdentifier, string rightIdentifier)
    {
      var strQuery = "";
      SimpleParser queryCraftAids = new SimpleParser(leftIdentifier, rightIdentifier);
      var fromClause = queryCraftAids.GetClause(query, " FROM ");
      var lstTables = queryCraftAids.GetFromTables(fromClause);
      var whereClause = queryCraftAids.GetClause(query, " WHERE");
      var lstWhere = queryCraftAids.GetWhereParts(whereClause, lstTables);


      if (crudType == "I")
      {
        var strInsInto = "INSERT INTO " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) +
                         Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          if (nTmp++ == 0)
          {
            strInsInto = strInsInto + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier);
            strValues = strValues + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
          else
          {
            strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier);
            strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
        }

        // The value column is again found by position, right after the key columns.
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length].ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType);
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        // The single-update branch sets every key column by position and adds no key conditions;
        // only the WHERE parts restrict it.
        strQuery = "UPDATE " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          strQuery = strQuery + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length].ColumnName, leftIdentifier, rightIdentifier) + " = " + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType) + Environment.NewLine;
        }
        else
        {
          // We are doing a single update.
          var first = true;
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            strQuery = strQuery + (first ? "" : ", ") + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) + " = " + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType) + Environment.NewLine;
            first = false;
          }
        }
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            // Passing "I" turns an empty key into NULL, which the next line tests with is.
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
            strQuery = strQuery + "AND " + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        // Without a matrix import, the WHERE parts alone decide which rows are removed.
        strQuery = "DELETE FROM  " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (solverenFunctionName == "SolverenMatrixImport")
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
            strQuery = strQuery + "AND " + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Maps keys to columns by name instead of position: headers[i] names the column for key i, and
    /// headers must have at least Item1.Length entries. Matrix mode is chosen by a non-null second
    /// tuple item, not by a function name. The value column is still the one at index Item1.Length.
    /// </summary>
    public static string GenerateQueryWithMap(DataTable table, string query, string crudType,
      Tuple<object[], object, bool> matchValue, List<string> headers)
    {
      var strQuery = "";
      SimpleParser queryCraftAids = new SimpleParser("", "");
      var fromClause = queryCraftAids.GetClause(query, " FROM ");
      var lstTables = queryCraftAids.GetFromTables(fromClause);
      var whereClause = queryCraftAids.GetClause(query, " WHERE");
      var lstWhere = queryCraftAids.GetWhereParts(whereClause, lstTables);


      if (crudType == "I")
      {
        var strInsInto = "INSERT INTO " + lstTables[0].Item1 + Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        // Insert walks the table's columns in table order and looks each one up among the first
        // Item1.Length headers, ignoring case; the first match wins. Every table column needs a
        // matching header, or ArgumentException is thrown. Columns are written in table order, not
        // header order.
        foreach (DataColumn dataCol in table.Columns)
        {
          var bFound = false;
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            if (!dataCol.ColumnName.Equals(headers[i], StringComparison.OrdinalIgnoreCase))
              continue;

            bFound = true;
            if (nTmp++ == 0)
            {
              strInsInto = strInsInto + dataCol.ColumnName;
              strValues = strValues + GetImportValuesForQuery(matchValue.Item1[i], false, dataCol.DataType, crudType);
            }
            else
            {
              strInsInto = strInsInto + "," + dataCol.ColumnName;
              strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item1[i], false, dataCol.DataType, crudType);
            }

            break;
          }

          if (!bFound)
          {
            throw new ArgumentException("Column " + dataCol.ColumnName + " is missing!");
          }
        }

        // A non-null value adds the column at index Item1.Length, negated when Item3 is true.
        if (matchValue.Item2 != null)
        {
          strInsInto = strInsInto + "," + table.Columns[matchValue.Item1.Length].ColumnName;
          strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType);
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + structWhere.ColumnName;
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        strQuery = "UPDATE " + lstTables[0].Item1 + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        if (matchValue.Item2 != null)
        {
          strQuery = strQuery + table.Columns[matchValue.Item1.Length].ColumnName + " = " + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType) + Environment.NewLine;
        }
        else
        {
          // We are doing a single update.
          var first = true;
          // Here columns are looked up by header name. The DataColumnCollection indexer returns
          // null for an unknown name, and a null header becomes "", which matches no column.
          // Either way the key is skipped rather than failing, and first changes only after a
          // written assignment, so the commas stay right.
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var column = table.Columns[headers[i] ?? ""];
            if (column == null) continue;
            strQuery = strQuery + (first ? "" : ", ") + column.ColumnName + " = " + GetImportValuesForQuery(matchValue.Item1[i], false, column.DataType, crudType) + Environment.NewLine;
            first = false;
          }
        }
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        // Key conditions skip headers without a matching column in the same way, which leaves
        // fewer conditions on the statement.
        if (matchValue.Item2 != null)
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var column = table.Columns[headers[i] ?? ""];
            if (column == null) continue;
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, column.DataType, "I").ToString();
            strQuery = strQuery + "AND " + column.ColumnName + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + structWhere.ColumnName + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        strQuery = "DELETE FROM  " + lstTables[0].Item1 + Environment.NewLine;
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        // Without a value, no key conditions are added, and only the query's WHERE parts restrict
        // the delete.
        if (matchValue.Item2 != null)
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var column = table.Columns[headers[i] ?? ""];
            if (column == null) continue;
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, column.DataType, "I").ToString();
            strQuery = strQuery + "AND " + column.ColumnName + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + structWhere.ColumnName + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Same as the other GenerateQueryWithMap, but the identifier delimiters are passed to
    /// SimpleParser and to Tablefixer and Columnfixer for every table and column name.
    /// </summary>
    public static string GenerateQueryWithMap(DataTable table, string query, string crudType,
      Tuple<object[], object, bool> matchValue, List<string> headers, string leftIdentifier, string rightIdentifier)
    {
      var strQuery = "";
      SimpleParser queryCraftAids = new SimpleParser(leftIdentifier, rightIdentifier);
      var fromClause = queryCraftAids.GetClause(query, " FROM ");
      var lstTables = queryCraftAids.GetFromTables(fromClause);
      var whereClause = queryCraftAids.GetClause(query, " WHERE");
      var lstWhere = queryCraftAids.GetWhereParts(whereClause, lstTables);


      if (crudType == "I")
      {
        var strInsInto = "INSERT INTO " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) +
                         Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        // As in the undelimited version, each table column must match one of the first
        // Item1.Length headers, or ArgumentException is thrown.
        foreach (DataColumn dataCol in table.Columns)
        {
          var bFound = false;
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            if (!dataCol.ColumnName.Equals(headers[i], StringComparison.OrdinalIgnoreCase))
              continue;

            bFound = true;
            if (nTmp++ == 0)
            {
              strInsInto = strInsInto + SolverenCore.Columnfixer(dataCol.ColumnName, leftIdentifier, rightIdentifier);
              strValues = strValues + GetImportValuesForQuery(matchValue.Item1[i], false, dataCol.DataType, crudType);
            }
            else
            {
              strInsInto = strInsInto + "," + SolverenCore.Columnfixer(dataCol.ColumnName, leftIdentifier, rightIdentifier);
              strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item1[i], false, dataCol.DataType, crudType);
            }

            break;
          }

          if (!bFound)
          {
            throw new ArgumentException("Column " + dataCol.ColumnName + " is missing!");
          }
        }

        if (matchValue.Item2 != null)
        {
          // The value column is found by position at Item1.Length, even though keys are matched by
          // name.
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length].ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType);
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        strQuery = "UPDATE " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        if (matchValue.Item2 != null)
        {
          strQuery = strQuery + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length].ColumnName, leftIdentifier, rightIdentifier) + " = " 
                     + GetImportValuesForQuery(matchValue.Item2, matchValue.Item3, table.Columns[matchValue.Item1.Length].DataType, crudType) + Environment.NewLine;
        }
        else
        {
          // We are doing a single update.
          var first = true;
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            // Unknown or null headers are skipped, as in the undelimited version.
            var column = table.Columns[headers[i] ?? ""];
            if (column == null) continue;
            strQuery = strQuery + (first ? "" : ", ") + SolverenCore.Columnfixer(column.ColumnName, leftIdentifier, rightIdentifier) + " = " 
                       + GetImportValuesForQuery(matchValue.Item1[i], false, column.DataType, crudType) + Environment.NewLine;
            first = false;
          }
        }
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (matchValue.Item2 != null)
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var column = table.Columns[headers[i] ?? ""];
            if (column == null) continue;
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, column.DataType, "I").ToString();
            strQuery = strQuery + "AND " + SolverenCore.Columnfixer(column.ColumnName, leftIdentifier, rightIdentifier)
                                + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) 
                              + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        // Key conditions are added only when a value is present, matching the UPDATE branch.
        strQuery = "DELETE FROM  " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "WHERE 1 = 1 " + Environment.NewLine;
        if (matchValue.Item2 != null)
        {
          for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
          {
            var column = table.Columns[headers[i] ?? ""];
            if (column == null) continue;
            var ss = GetImportValuesForQuery(matchValue.Item1[i], false, column.DataType, "I").ToString();
            strQuery = strQuery + "AND " + SolverenCore.Columnfixer(column.ColumnName, leftIdentifier, rightIdentifier)
                                + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          }
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) 
                              + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Variant for tuples with several value columns. Item1 holds keys for the first table columns
    /// and Item2 holds values for the columns that follow, so key i is Columns[i] and value i is
    /// Columns[Item1.Length + i]. Unlike the other overloads, UPDATE and DELETE always match on
    /// every key and build WHERE without 1 = 1.
    /// </summary>
    public static string GenerateQuery(DataTable table, string query, string crudType,
      Tuple<object[], object[], bool> matchValue)
    {
      var strQuery = "";
      SimpleParser qb = new SimpleParser("", "");
      var fromClause = qb.GetClause(query, " FROM ");
      var lstTables = qb.GetFromTables(fromClause);
      var whereClause = qb.GetClause(query, " WHERE");
      var lstWhere = qb.GetWhereParts(whereClause, lstTables);

      if (crudType == "I")
      {
        var strInsInto = "INSERT INTO " + lstTables[0].Item1 + Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          if (nTmp++ == 0)
          {
            strInsInto = strInsInto + table.Columns[i].ColumnName;
            strValues = strValues + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
          else
          {
            strInsInto = strInsInto + "," + table.Columns[i].ColumnName;
            strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
        }

        // With 2 keys and values {10, 20}, the values go to Columns[2] and Columns[3], and Item3
        // negates all of them alike.
        for (var i = 0; i < matchValue.Item2.GetLength(0); ++i)
        {
          strInsInto = strInsInto + "," + table.Columns[matchValue.Item1.Length + i].ColumnName;
          strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item2[i], matchValue.Item3, table.Columns[matchValue.Item1.Length + i].DataType, crudType);
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + structWhere.ColumnName;
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        strQuery = "UPDATE " + lstTables[0].Item1 + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        var first = true;
        // Every value column is set, with a comma between assignments and none before the first.
        for (var i = 0; i < matchValue.Item2.GetLength(0); ++i)
        {
          strQuery = strQuery + (first ? "" : ",") + table.Columns[matchValue.Item1.Length + i].ColumnName + " = " + GetImportValuesForQuery(matchValue.Item2[i], matchValue.Item3, table.Columns[matchValue.Item1.Length + i].DataType, crudType) + Environment.NewLine;
          first = false;
        }

        // Only the first key condition is written without AND, so the conditions join correctly.
        // The query's WHERE parts follow with AND, which expects at least one key to be present.
        strQuery = strQuery + "WHERE" + Environment.NewLine;
        first = true;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
          strQuery = strQuery + (first ? "" : "AND ") + table.Columns[i].ColumnName + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          first = false;
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + structWhere.ColumnName + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        strQuery = "DELETE FROM  " + lstTables[0].Item1 + Environment.NewLine;
        // DELETE matches on every key in the same way, and the query's WHERE parts are appended
        // after them.
        strQuery = strQuery + "WHERE" + Environment.NewLine;
        var first = true;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
          strQuery = strQuery + (first ? "" : "AND ") + table.Columns[i].ColumnName + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          first = false;
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + structWhere.ColumnName + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Same as the multi-value overload, with identifier delimiters applied to SimpleParser and to
    /// every table and column name.
    /// </summary>
    public static string GenerateQuery(DataTable table, string query, string crudType,
      Tuple<object[], object[], bool> matchValue, string leftIdentifier, string rightIdentifier)
    {
      var strQuery = "";
      SimpleParser qb = new SimpleParser(leftIdentifier, rightIdentifier);
      var fromClause = qb.GetClause(query, " FROM ");
      var lstTables = qb.GetFromTables(fromClause);
      var whereClause = qb.GetClause(query, " WHERE");
      var lstWhere = qb.GetWhereParts(whereClause, lstTables);

      if (crudType == "I")
      {
        var strInsInto = "INSERT INTO " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + 
                         Environment.NewLine + " (";
        var strValues = "VALUES (";
        var nTmp = 0;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          if (nTmp++ == 0)
          {
            strInsInto = strInsInto + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier);
            strValues = strValues + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
          else
          {
            strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier);
            strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, crudType);
          }
        }

        // Value i goes to Columns[Item1.Length + i], so the value columns must follow the key
        // columns in the same order as Item2.
        for (var i = 0; i < matchValue.Item2.GetLength(0); ++i)
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length + i].ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + GetImportValuesForQuery(matchValue.Item2[i], matchValue.Item3, table.Columns[matchValue.Item1.Length + i].DataType, crudType);
        }

        foreach (var structWhere in lstWhere)
        {
          strInsInto = strInsInto + "," + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier);
          strValues = strValues + "," + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'");
        }

        strInsInto = strInsInto + ")" + Environment.NewLine;
        strValues = strValues + ")";

        strQuery = strQuery + strInsInto + strValues;
      }
      else if (crudType == "U")
      {
        // The SET list covers every value column, and the WHERE list below covers every key.
        strQuery = "UPDATE " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "SET " + Environment.NewLine;
        var first = true;
        for (var i = 0; i < matchValue.Item2.GetLength(0); ++i)
        {
          strQuery = strQuery + (first ? "" : ",") + SolverenCore.Columnfixer(table.Columns[matchValue.Item1.Length + i].ColumnName, leftIdentifier, rightIdentifier) 
                              + " = " + GetImportValuesForQuery(matchValue.Item2[i], matchValue.Item3, table.Columns[matchValue.Item1.Length + i].DataType, crudType) + Environment.NewLine;
          first = false;
        }

        strQuery = strQuery + "WHERE" + Environment.NewLine;
        first = true;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
          strQuery = strQuery + (first ? "" : "AND ") + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) 
                              + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          first = false;
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) 
                              + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }
      else if (crudType == "D")
      {
        // A WHERE without 1 = 1 relies on the first key condition to open the clause.
        strQuery = "DELETE FROM  " + SolverenCore.Tablefixer(lstTables[0].Item1, leftIdentifier, rightIdentifier) + Environment.NewLine;
        strQuery = strQuery + "WHERE" + Environment.NewLine;
        var first = true;
        for (var i = 0; i < matchValue.Item1.GetLength(0); ++i)
        {
          var ss = GetImportValuesForQuery(matchValue.Item1[i], false, table.Columns[i].DataType, "I").ToString();
          strQuery = strQuery + (first ? "" : "AND ") + SolverenCore.Columnfixer(table.Columns[i].ColumnName, leftIdentifier, rightIdentifier) 
                              + (ss.Equals("null", StringComparison.OrdinalIgnoreCase) ? " is " : " = ") + ss + Environment.NewLine;
          first = false;
        }

        foreach (var structWhere in lstWhere)
        {
          strQuery = strQuery + "AND " + SolverenCore.Columnfixer(structWhere.ColumnName, leftIdentifier, rightIdentifier) 
                              + " =  " + (structWhere.IsNumericColumn ? structWhere.WhereText1 : "'" + structWhere.WhereText1 + "'") + Environment.NewLine;
        }
      }

      return strQuery;
    }

    /// <summary>
    /// Gives a typed default for a missing value by database type: an empty string for text types,
    /// zero for numeric types, 1900-01-01 for Date, and DBNull for the rest, including DateTime,
    /// Boolean and Guid. Numeric zeros are boxed as Int32 whatever the DbType. Any type not listed
    /// returns an empty string.
    /// </summary>
    private static object GetImportDefaultValue(DbType theType)
    {
      switch (theType)
      {
        case DbType.AnsiString:
          return "";
        case DbType.AnsiStringFixedLength:
          return "";
        case DbType.Binary:
          return DBNull.Value;
        case DbType.Boolean:
          return DBNull.Value;
        case DbType.Byte:
          return 0;
        case DbType.Currency:
          return 0;
        // Only the date-only type gets a real date; every DateTime variant gets DBNull.
        case DbType.Date:
          return new DateTime(1900, 1, 1);
        case DbType.DateTime:
          return DBNull.Value;
        case DbType.DateTime2:
          return DBNull.Value;
        case DbType.DateTimeOffset:
          return DBNull.Value;
        case DbType.Decimal:
          return 0;
        case DbType.Double:
          return 0;
        case DbType.Guid:
          return DBNull.Value;
        case DbType.Int16:
          return 0;
        case DbType.Int32:
          return 0;
        case DbType.Int64:
          return 0;
        case DbType.Object:
          return DBNull.Value;
        case DbType.SByte:
          return 0;
        case DbType.Single:
          return 0;
        case DbType.String:
          return "";
        case DbType.StringFixedLength:
          return "";
        case DbType.Time:
          return DBNull.Value;
        case DbType.UInt16:
          return 0;
        case DbType.UInt32:
          return 0;
        case DbType.UInt64:
          return 0;
        case DbType.VarNumeric:
          return DBNull.Value;
        case DbType.Xml:
          return DBNull.Value;
        default:
          return "";
      }
    }

    /// <summary>
    /// Text written for an empty value in a query. Every insert writes NULL, while update and
    /// delete write '' for string columns and NULL otherwise. Key conditions are built with "I" so
    /// that they can be tested with is NULL.
    /// </summary>
    private static string GetImportDefaultValueAsString(Type theType, string crudType)
    {
      if (crudType == "I")
        return "NULL";

      if (theType == typeof(string))
      {
        return @"''";
      }
      else
      {
        return @"NULL";
      }
    }

    /// <summary>
    /// Replaces a null import value in TheSame's final conversion: "" when the database value is a
    /// string, so Convert.ChangeType has text to convert, and null for other types.
    /// </summary>
    private static string GetMatchDefaultValueAsString(Type theType)
    {
      if (theType == typeof(string))
      {
        return "";
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Prepares a typed value rather than SQL text. Null gets the DbType default from
    /// GetImportDefaultValue, and a numeric value with negate set becomes a negative double.
    /// Everything else goes through GetValueAsDateTime, which converts only serial numbers for date
    /// and time columns. Unlike GetImportValuesForQuery, an empty string is not treated as missing.
    /// For example, null with DbType.Int32 gives 0, and 150 negated gives -150.0.
    /// </summary>
    public static object GetImportValues(object value, bool negate, DbType dBType, Type dataType)
    {
      object ret;
      if (value == null)
      {
        ret = GetImportDefaultValue(dBType);
      }
      else if (negate && SolverenCore.IsNumeric(dataType))
      {
        ret = -Convert.ToDouble(value);
      }
      else
      {
        ret = GetValueAsDateTime(dataType, value);
      }

      return ret;
    }

    /// <summary>
    /// Splits a stored-procedure call into its name followed by its arguments. Lines are split on
    /// CRLF only, and blank lines and lines starting with -- are dropped. The first word of the
    /// first remaining line is the name, and the rest of that line plus all later lines are split
    /// by SolverenCore.SplitStringIgnoreQuotes, keeping non-blank pieces. For "MyProc 1, 2", the
    /// name is "MyProc" and the pieces of "1, 2" follow it.
    /// </summary>
    public static string[] SplitQueryWithProcedure(string query)
    {
      // Text joined with bare line feeds is not split here and stays one line.
      var linesIn = query.Trim().Split(new[] {"\r\n"}, StringSplitOptions.None);
      var procName = "";
      var linesOut = new List<string>();
      var outQuery = new List<string>();
      foreach (var line in linesIn)
      {
        var trimmedLine = line.Trim();
        if (trimmedLine.Length == 0) continue;
        // Two spaces are appended so that a one-character line can still be cut to two characters
        // without throwing.
        if ((trimmedLine + "  ").Substring(0, 2) == "--") continue;
        // Once a name is found, every later line is treated as argument text, even one with no
        // space.
        if (procName != "")
        {
          outQuery.Add(trimmedLine);
          continue;
        }

        var spaceIndex = trimmedLine.IndexOf(" ", StringComparison.Ordinal);
        // A line with no space is the bare name with no arguments on it; later lines may still add
        // some.
        if (spaceIndex != -1 && spaceIndex != (trimmedLine.Length - 1))
        {
          procName = trimmedLine.Substring(0, spaceIndex);
          linesOut.Add(procName);
          outQuery.Add(trimmedLine.Substring(spaceIndex + 1));
        }
        else
        {
          procName = trimmedLine;
          linesOut.Add(procName);
        }
      }

      // Arguments are split only after all lines are collected, so the name comes first in the
      // result. An empty or comment-only query gives an empty array.
      foreach (var outStringLine in outQuery)
      {
        foreach (var s in SolverenCore.SplitStringIgnoreQuotes(outStringLine))
        {
          if (s.Trim() != "")
            linesOut.Add(s);
        }
      }

      return linesOut.ToArray();
    }

    /// <summary>
    /// Decides whether an imported value equals a value read from the database. Emptiness is
    /// checked first: both empty counts as equal. Then trimmed text is compared after
    /// SolverenCore.TrimSpecials, and only one side being empty counts as unequal. Last, the import
    /// value is converted to the database value's type. For example, "5" and int 5 match on text,
    /// while "05" and int 5 differ on text but match after Convert.ChangeType.
    /// </summary>
    public static bool TheSame(object matchValue, object dataBaseVal, bool zeroIsNotEmpty)
    {
      if (ObjectIsEmpty(matchValue, zeroIsNotEmpty) && ObjectIsEmpty(dataBaseVal, zeroIsNotEmpty))
      {
        return true;
      }

      // A null import value compares as empty text.
      var nonNullMatchValue = matchValue != null ? SolverenCore.TrimSpecials(matchValue.ToString()).Trim() : "";

      var nonNullDbVal = SolverenCore.TrimSpecials(dataBaseVal.ToString()).Trim();

      // Equal text wins before the one-empty checks, so values that print the same are equal
      // whatever their types.
      if (nonNullMatchValue == nonNullDbVal) return true;
      if (ObjectIsEmpty(matchValue, zeroIsNotEmpty) && !ObjectIsEmpty(dataBaseVal, zeroIsNotEmpty))
      {
        return false;
      }

      if (!ObjectIsEmpty(matchValue, zeroIsNotEmpty) && ObjectIsEmpty(dataBaseVal, zeroIsNotEmpty))
      {
        return false;
      }

      // For date and time database values, an import value that is not date text is read as a
      // serial number, so 43831 becomes 2020-01-01. For a TimeSpan, only the time of day is kept,
      // and text that is neither a date nor a number throws.
      if (dataBaseVal is DateTime || dataBaseVal is TimeSpan)
      {
        if (matchValue != null && !DateTime.TryParse(matchValue.ToString(), out _))
        {
          if (Double.TryParse(matchValue.ToString(), out _))
          {
            if (dataBaseVal is TimeSpan)
            {
              var dVal = DateTime.FromOADate(Convert.ToDouble(matchValue));
              matchValue = dVal.TimeOfDay;
            }
            else
            {
              matchValue = DateTime.FromOADate(Convert.ToDouble(matchValue));
            }
          }
          else
          {
            throw new Exception("Unknown date format " + matchValue);
          }
        }
        else if (matchValue != null && dataBaseVal is TimeSpan)
        {
          // Date text compared with a TimeSpan is reduced to its time of day, so "2020-01-01
          // 08:30" matches 08:30:00.
          matchValue = DateTime.Parse(matchValue.ToString()).TimeOfDay;
        }
      }

      // The last test converts the import value to the database value's runtime type and uses that
      // type's Equals. A conversion that cannot be made throws instead of returning false.
      if (Convert.ChangeType(matchValue ?? GetMatchDefaultValueAsString(dataBaseVal.GetType()), dataBaseVal.GetType()).Equals(dataBaseVal))
      {
        return true;
      }

      return false;
    }
  }
}
