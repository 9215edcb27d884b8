/*
 * Writes the cells of a spreadsheet import area into a database table, one record per row of the
 * area, or per column when the orientation argument is TRUE. Run first loads the target's columns
 * through the configured query and, unless told not to, clears existing data. It then sends each
 * record that has at least one value, either through a LantaLio stored procedure selected by its
 * @Type parameter or, for other MSSQL and ODBC queries, as delete and insert statements built by
 * LantaLioImportHelper. With field names set to MAP, the first record of the area holds column
 * names and later cells are matched to the loaded columns by name; otherwise cells map to columns
 * by position. InputCellsAsString flattens the same area into one string between checksum trace
 * markers, and FunctionIntersects ties the function to its query and import ranges for tracing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Text;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    public class SolverenListImport : AProviderFunction
    {
        /// <summary>
        /// Fixes the positions of the ten arguments in ArgumentList; Run, the range checks and
        /// FunctionIntersects read every argument through these Idx fields, so changing an index
        /// changes which argument each step uses.
        /// </summary>
        public SolverenListImport()
        {
            FunctionName = nameof(SolverenListImport);
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "" };
            FunctionType = "SAVE";
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxImportArea = 3;
            IdxFieldNames = 4;
            IdxOrientation = 5;
            IdxNoInitialReset = 6;
            IdxMarkUpdatedCells = 7;
            IdxTransactionsOff = 8;
            IdxSpecialOptions = 9;
        }

        /// <summary>
        /// Only the query and import areas are validated, and only when CheckOfArguments is set;
        /// both failures raise the same message, which does not say which range was invalid.
        /// </summary>
        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;

            var errorMessage = "(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!";
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false)) throw new ArgumentException(errorMessage);
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxImportArea], false)) throw new ArgumentException(errorMessage);
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");

            // Spaces and quote characters are trimmed so that the comparisons with MAP and TRUE
            // further down also match an argument written as "TRUE" or ' MAP '; the comparisons
            // stay case-sensitive, so true in lower case counts as not TRUE.
            ArgumentList[IdxFieldNames] = ArgumentList[IdxFieldNames].Trim(' ', '"', '\'');
            ArgumentList[IdxNoInitialReset] = ArgumentList[IdxNoInitialReset].Trim(' ', '"', '\'');
            ArgumentList[IdxOrientation] = ArgumentList[IdxOrientation].Trim(' ', '"', '\'');
            GetAndSetConnection();
            // Any connection type other than MSSQL or ODBC stops here, before GetAndSetQuery runs.
            if (ActiveConnection.ConnectionType != "MSSQL" && ActiveConnection.ConnectionType != "ODBC")
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Import functions only work with MSSQL connections!");
            GetAndSetQuery();

            // The stored-procedure path is taken only on MSSQL; an ODBC connection falls through
            // to the generic ODBC branch below.
            if (ActiveConnection.IsLantaLioProcedure() && ActiveConnection.ConnectionType == "MSSQL")
            {
                // Part 0 of the split query is used as the procedure name, and the whole split
                // array is passed on to fill the procedure's parameters.
                var inputQueryParts = LantaLioImportHelper.SplitQueryWithProcedure(ActiveConnection.Query);
                // get procedure schema to proberly import datatypes
                var schema = ActiveConnection.getImportProcedureSchema(inputQueryParts[0]);
                using (SqlConnection cnn = new SqlConnection(ActiveConnection.Connectionstring))
                {
                    using (SqlCommand cmd = new SqlCommand(inputQueryParts[0], cnn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = ActiveConnection.TimeOut;
                        ActiveConnection.SetProcedureParameters(schema, cmd, inputQueryParts);
                        // The @Type 2 call runs first, and a return value of -1 aborts with the
                        // procedure's @Message before any data is read or written.
                        cmd.Parameters["@Type"].Value = 2; // get schema
                        SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                        var data = new DataSet();
                        dataAdapter.Fill(data);
                        ReturnValue = (int)cmd.Parameters["@Return_Value"].Value;
                        if (ReturnValue == -1) throw new Exception((string)cmd.Parameters["@Message"].Value);
                        // The @Type 102 call fills the same DataSet, and its first table supplies
                        // the column names and .NET types used to convert cell values below.
                        cmd.Parameters["@Type"].Value = 102; // get data
                        dataAdapter.Fill(data);
                        var dtt = data.Tables[0];
                        TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Loading data Finished - " + dtt.Rows.Count.ToString() + " rows.");
                        // The area comes back as a two-dimensional array that the loops below
                        // index from 1, through the j + 1 and i + 1 offsets.
                        object[,] dataRange = SolverenSpreadSheet.get_Range(ArgumentList[IdxImportArea]).Value2As2dim(false);
                        // Fill opens and closes the connection on its own, but ExecuteNonQuery
                        // needs an open connection, so it is opened only now.
                        cnn.Open();
                        int columnsCount = dtt.Columns.Count;
                        // Fields run along dimension 0 when orientation is TRUE and along
                        // dimension 1 otherwise. For example, 3 loaded columns against an area 2
                        // cells wide, with orientation not TRUE, throws here; a wider area passes.
                        if (columnsCount > dataRange.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 0 : 1)) throw new ArgumentException("Import area to small!");
                        //primary keys are the first parameters
                        int primaryKeyCount = cmd.Parameters.Count - columnsCount;
                        // Unless NoInitialReset is TRUE, one @Type 203 call runs before any record
                        // is written, with every data parameter set to DBNull; the leading
                        // parameters before primaryKeyCount keep the values SetProcedureParameters
                        // gave them.
                        if (ArgumentList[IdxNoInitialReset] != "TRUE")
                        {
                            cmd.Parameters["@Type"].Value = 203; // delete Data
                            // Data parameters are the last columnsCount parameters of the command:
                            // with 8 parameters and 5 loaded columns, primaryKeyCount is 3 and
                            // positions 3 to 7 are cleared.
                            for (int i = 0; i < columnsCount; i++) cmd.Parameters[primaryKeyCount + i].Value = DBNull.Value;
                            cmd.ExecuteNonQuery();
                        }
                        // @Type stays 202 for every record call in the loop.
                        cmd.Parameters["@Type"].Value = 202;
                        var columns = new List<string>();
                        // Each pass of i is one record: a column of the area when orientation is
                        // TRUE, a row otherwise.
                        for (int i = 0; i < dataRange.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 1 : 0); ++i)
                        {
                            var hasValue = false;
                            // In MAP mode the loop runs over the loaded columns k and, for each
                            // one, scans the record's cells j for a header naming that column,
                            // ignoring case.
                            if (ArgumentList[IdxFieldNames] == "MAP")
                            {
                                for (var k = 0; k < columnsCount; ++k)
                                {
                                    var currentColumn = dtt.Columns[k];
                                    var isValidColumn = false;
                                    for (var j = 0; j < dataRange.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 0 : 1); j++)
                                    {
                                        var valueObject = ArgumentList[IdxOrientation] == "TRUE" ? dataRange[j + 1, i + 1] : dataRange[i + 1, j + 1];
                                        // On the first record every cell is treated as a header.
                                        // Names are collected once, during k == 0, into columns by
                                        // position j, and no parameter is set, so hasValue stays
                                        // false and the header record is never sent.
                                        if (i == 0)
                                        {
                                            isValidColumn = true;
                                            if (k == 0) columns.Add(valueObject?.ToString());
                                        }
                                        else if (currentColumn.ColumnName.Equals(columns[j], StringComparison.OrdinalIgnoreCase))
                                        {
                                            isValidColumn = true;
                                            // Here only null becomes DBNull, while empty or blank
                                            // strings still go through GetImportValues. If a name
                                            // appears in several header cells, the last matching
                                            // cell sets the parameter.
                                            if (valueObject != null)
                                            {
                                                cmd.Parameters[primaryKeyCount + k].Value = LantaLioImportHelper.GetImportValues(valueObject, false, cmd.Parameters[primaryKeyCount + k].DbType, dtt.Columns[k].DataType);
                                                hasValue = true;
                                            }
                                            else cmd.Parameters[primaryKeyCount + k].Value = DBNull.Value;
                                        }
                                    }
                                    // Because the header record marks every column valid, a loaded
                                    // column with no matching header fails on the first data
                                    // record; an area holding only a header never reaches this
                                    // check.
                                    if (!isValidColumn) throw new ArgumentException("Column " + currentColumn.ColumnName + " is missing!");
                                }
                            }
                            else
                            {
                                // Column k takes the k-th cell of the record, and cells beyond the
                                // loaded column count are ignored; null, empty and whitespace-only
                                // cells become DBNull.
                                for (var k = 0; k < columnsCount; ++k)
                                {
                                    var valueObject = ArgumentList[IdxOrientation] == "TRUE" ? dataRange[k + 1, i + 1] : dataRange[i + 1, k + 1];
                                    if (valueObject != null && valueObject.ToString() != "" && valueObject.ToString().Trim() != "")
                                    {
                                        cmd.Parameters[primaryKeyCount + k].Value = LantaLioImportHelper.GetImportValues(valueObject, false, cmd.Parameters[primaryKeyCount + k].DbType, dtt.Columns[k].DataType);
                                        hasValue = true;
                                    }
                                    else cmd.Parameters[primaryKeyCount + k].Value = DBNull.Value;
                                }
                            }
                            // Records without any value are skipped, so blank rows inside the area
                            // produce no call; every sent record is checked and a -1 return value
                            // aborts the rest of the import with the procedure's @Message.
                            if (hasValue)
                            {
                                cmd.ExecuteNonQuery();
                                ReturnValue = (int)cmd.Parameters["@Return_Value"].Value;
                                if (ReturnValue == -1) throw new Exception((string)cmd.Parameters["@Message"].Value);
                            }
                        }
                        cnn.Close();
                    }
                }
            }
            else if (ActiveConnection.ConnectionType == "MSSQL")
            {
                // This branch runs ActiveConnection.Query as plain SQL to load the target columns,
                // then reuses the same command, replacing CommandText for the delete and for each
                // insert.
                using (SqlConnection cnn = new SqlConnection(ActiveConnection.Connectionstring))
                {
                    using (SqlCommand cmd = new SqlCommand(ActiveConnection.Query, cnn))
                    {
                        SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                        var data = new DataSet();
                        dataAdapter.Fill(data);
                        var dtt = data.Tables[0];
                        TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Loading data Finished - " + dtt.Rows.Count.ToString() + " rows.");
                        object[,] rng = SolverenSpreadSheet.get_Range(ArgumentList[IdxImportArea]).Value2As2dim(false);
                        cnn.Open();
                        if (dtt.Columns.Count > rng.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 0 : 1)) throw new ArgumentException("Import area to small!");

                        if (ArgumentList[IdxNoInitialReset] != "TRUE")
                        {
                            // The D statement is generated with an empty value tuple and runs
                            // once, before any insert.
                            cmd.CommandText = LantaLioImportHelper.GenerateQuery(dtt, ActiveConnection.Query, "D", new Tuple<object[], object, bool>(null, null, false), FunctionName, ActiveConnection.LeftIdentifier, ActiveConnection.RightIdentifier);
                            cmd.ExecuteNonQuery();
                        }
                        var columns = new List<string>();
                        for (int i = 0; i < rng.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 1 : 0); ++i)
                        {
                            var hasValue = false;
                            Tuple<Object[], object, bool> importValues;
                            var recordValues = new List<object>();
                            for (var j = 0; j < rng.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 0 : 1); j++)
                            {
                                var valueObject = ArgumentList[IdxOrientation] == "TRUE" ? rng[j + 1, i + 1] : rng[i + 1, j + 1];
                                // In MAP mode the first record only fills columns and leaves
                                // recordValues empty, so the hasValue check below skips it.
                                if (i == 0 && ArgumentList[IdxFieldNames] == "MAP")
                                {
                                    columns.Add(valueObject != null ? valueObject.ToString() : null);
                                    continue;
                                }
                                // Every cell along the field dimension is added, blank ones as
                                // DBNull, so recordValues can hold more entries than there are
                                // loaded columns.
                                if (valueObject != null && valueObject.ToString() != "" && valueObject.ToString().Trim() != "")
                                {
                                    recordValues.Add(valueObject);
                                    hasValue = true;
                                }
                                else recordValues.Add(DBNull.Value);
                            }
                            // A record whose cells are all blank produces no statement.
                            if (!hasValue) continue;
                            importValues = new Tuple<Object[], object, bool>(recordValues.ToArray(), null, false);
                            // MAP passes the collected header names so GenerateQueryWithMap can
                            // pair each value with its column; otherwise GenerateQuery receives
                            // the values in area order.
                            if (ArgumentList[IdxFieldNames] == "MAP") cmd.CommandText = LantaLioImportHelper.GenerateQueryWithMap(dtt, ActiveConnection.Query, "I", importValues, columns, ActiveConnection.LeftIdentifier, ActiveConnection.RightIdentifier);
                            else cmd.CommandText = LantaLioImportHelper.GenerateQuery(dtt, ActiveConnection.Query, "I", importValues, FunctionName, ActiveConnection.LeftIdentifier, ActiveConnection.RightIdentifier);
                            cmd.ExecuteNonQuery();
                        }
                        cnn.Close();
                    }
                }
            }
            else
            {
                // Repeats the MSSQL branch step for step with the Odbc classes, so a change to
                // either branch has to be made in both to keep them consistent.
                using (OdbcConnection cnn = new OdbcConnection(ActiveConnection.Connectionstring))
                {
                    using (OdbcCommand cmd = new OdbcCommand(ActiveConnection.Query, cnn))
                    {
                        OdbcDataAdapter dataAdapter = new OdbcDataAdapter(cmd);
                        var data = new DataSet();
                        dataAdapter.Fill(data);
                        var dtt = data.Tables[0];
                        TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Loading data Finished - " + dtt.Rows.Count.ToString() + " rows.");
                        object[,] rng = SolverenSpreadSheet.get_Range(ArgumentList[IdxImportArea]).Value2As2dim(false);
                        cnn.Open();
                        if (dtt.Columns.Count > rng.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 0 : 1)) throw new ArgumentException("Import area to small!");

                        if (ArgumentList[IdxNoInitialReset] != "TRUE")
                        {
                            cmd.CommandText = LantaLioImportHelper.GenerateQuery(dtt, ActiveConnection.Query, "D", new Tuple<object[], object, bool>(null, null, false), FunctionName, ActiveConnection.LeftIdentifier, ActiveConnection.RightIdentifier);
                            cmd.ExecuteNonQuery();
                        }
                        var columns = new List<string>();
                        for (int i = 0; i < rng.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 1 : 0); ++i)
                        {
                            var hasValue = false;
                            Tuple<Object[], object, bool> importValues;
                            var recordValues = new List<object>();
                            for (var j = 0; j < rng.GetLength(ArgumentList[IdxOrientation] == "TRUE" ? 0 : 1); j++)
                            {
                                var valueObject = ArgumentList[IdxOrientation] == "TRUE" ? rng[j + 1, i + 1] : rng[i + 1, j + 1];
                                if (i == 0 && ArgumentList[IdxFieldNames] == "MAP")
                                {
                                    columns.Add(valueObject != null ? valueObject.ToString() : null);
                                    continue;
                                }
                                if (valueObject != null && valueObject.ToString() != "" && valueObject.ToString().Trim() != "")
                                {
                                    recordValues.Add(valueObject);
                                    hasValue = true;
                                }
                                else recordValues.Add(DBNull.Value);
                            }
                            if (hasValue)
                            {
                                importValues = new Tuple<Object[], object, bool>(recordValues.ToArray(), null, false);
                                if (ArgumentList[IdxFieldNames] == "MAP") cmd.CommandText = LantaLioImportHelper.GenerateQueryWithMap(dtt, ActiveConnection.Query, "I", importValues, columns, ActiveConnection.LeftIdentifier, ActiveConnection.RightIdentifier);
                                else cmd.CommandText = LantaLioImportHelper.GenerateQuery(dtt, ActiveConnection.Query, "I", importValues, FunctionName, ActiveConnection.LeftIdentifier, ActiveConnection.RightIdentifier);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        cnn.Close();
                    }
                }
            }
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        /// <summary>
        /// Walks the whole import area row by row regardless of orientation and appends each cell's
        /// text with no separator; a blank cell adds one space so that its position still shows.
        /// For example, the cells "a", null and "b" give "a b".
        /// </summary>
        public override string InputCellsAsString()
        {
            var ret = new StringBuilder();
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Checksum Start");
            object[,] rng = SolverenSpreadSheet.get_Range(ArgumentList[IdxImportArea]).Value2As2dim(false);
            for (int i = 1; i <= rng.GetLength(0); i++)
                for (int j = 1; j <= rng.GetLength(1); j++)
                {
                    if (rng[i, j] != null && rng[i, j].ToString() != "" && rng[i, j].ToString().Trim() != "") ret.Append(rng[i, j]);
                    else ret.Append(" ");
                }
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Checksum Finished");
            return ret.ToString();
        }

        /// <summary>
        /// Only the Trace type can match; the result is true when the cell intersects the query
        /// area or the import area, and an empty range argument is not tested.
        /// </summary>
        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            if (ArgumentList[IdxQueryArea] != "")
            {
                var rangeString = ArgumentList[IdxQueryArea];
                if (GetFunctionIntersects(cell, rangeString)) return true;
            }
            if (ArgumentList[IdxImportArea] != "")
            {
                var rangeString = ArgumentList[IdxImportArea];
                if (GetFunctionIntersects(cell, rangeString)) return true;
            }
            return false;
        }
    }
}
