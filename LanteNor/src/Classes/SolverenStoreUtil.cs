using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using LanteNor.Providers.LantaLioSystems;

namespace LanteNor.Classes
{
    /// <summary>
    /// Store functions send their rows to SQL Server as a table-valued parameter of the given user
    /// defined table type.
    /// </summary>
    public static class SolverenStoreUtil
    {
        /// <summary>
        /// Runs the connection's statement with the rows as @t and the user as @EosUserVariable.
        /// </summary>
        public static void ExecuteNonQueryForSolverenStoreStdSql(SolverenConnection connection, DataTable data, string udt)
        {
            using (var conn = new SqlConnection(connection.Connectionstring))
            using (var com = new SqlCommand(connection.Query, conn) { CommandTimeout = connection.TimeOut })
            {
                com.Parameters.Add(new SqlParameter("@t", SqlDbType.Structured) { TypeName = udt, Value = data });
                com.Parameters.Add(new SqlParameter("@EosUserVariable", SqlDbType.NVarChar) { Value = TraceInfo.GetEosUserVariable() });
                conn.Open();
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Calls the procedure with the values of the query and the rows in its table-valued
        /// parameter, and returns its return value; -1 fails with the procedure's @Message.
        /// </summary>
        public static int ExecuteNonQueryForSolverenStoreStoredProcedure(SolverenConnection connection, DataTable data, string udt,
            Inspect inspector, string sheetName, string functionName, string functionAddress)
        {
            var query = LantaLioImportHelper.SplitQueryWithProcedure(connection.Query);
            var schema = connection.getImportProcedureSchema(query[0]);
            using (var conn = new SqlConnection(connection.Connectionstring))
            using (var com = new SqlCommand(query[0], conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = connection.TimeOut })
            {
                connection.SetProcedureParameters(schema, com, query);
                foreach (SqlParameter parameter in com.Parameters)
                {
                    if (parameter.SqlDbType == SqlDbType.Structured)
                    {
                        parameter.TypeName = udt;
                        parameter.Value = data;
                    }
                }
                conn.Open();
                com.ExecuteNonQuery();
                var returnValue = (int)com.Parameters["@Return_Value"].Value;
                if (returnValue == -1)
                {
                    throw new Exception("(" + sheetName + "!" + functionAddress + ") " + functionName + ": " + com.Parameters["@Message"].Value);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Writes the records that readRecords makes for the rows of the connection's query (key values first, then
        /// the other values, in the order of the query's columns): a record whose key matches no row is inserted, one
        /// whose values differ from its row's updates the row, one with an empty key cell is skipped. updateMode may
        /// hold DELETEIFEMPTY (a record without values deletes its row), UPDATEONLY (nothing is inserted) and
        /// ZERONOTEMPTY (zero is a value). A query writes through the statements LantaLioImportHelper generates from
        /// it, in one transaction unless transactionsOff; a Lantalio procedure on MSSQL gets each record in its
        /// column parameters, with @Type 202 to write it and 203 to delete it. Returns the indices of the records
        /// written.
        /// </summary>
        public static List<int> ImportRecords(SolverenConnection connection, string functionName,
            Func<DataTable, List<Tuple<object[], object[], bool>>> readRecords, string updateMode, bool transactionsOff)
        {
            var procedure = connection.IsLantaLioProcedure() && connection.ConnectionType == SolverenConnection.CONN_TYPE_MSSQL;
            var query = procedure ? LantaLioImportHelper.SplitQueryWithProcedure(connection.Query) : new[] { connection.Query };
            using (DbConnection conn = connection.ConnectionType == SolverenConnection.CONN_TYPE_MSSQL
                ? (DbConnection)new SqlConnection(connection.Connectionstring) : new OdbcConnection(connection.Connectionstring))
            using (var com = conn.CreateCommand())
            {
                com.CommandText = query[0];
                com.CommandTimeout = connection.TimeOut;
                var adapter = com is SqlCommand sqlCommand ? (DbDataAdapter)new SqlDataAdapter(sqlCommand) : new OdbcDataAdapter((OdbcCommand)com);
                var table = new DataTable();
                conn.Open();
                if (procedure)
                {
                    com.CommandType = CommandType.StoredProcedure;
                    connection.SetProcedureParameters(connection.getImportProcedureSchema(query[0]), (SqlCommand)com, query);
                    com.Parameters["@Type"].Value = 2; // get schema
                    adapter.Fill(table);
                    CheckReturnValue(com);
                    com.Parameters["@Type"].Value = 102; // get data
                }
                adapter.Fill(table);
                var records = readRecords(table);
                // As in ListImport, the key parameters from the query come first and the column parameters last.
                var keyParameters = com.Parameters.Count - table.Columns.Count;
                var written = new List<int>();
                using (var transaction = transactionsOff ? null : conn.BeginTransaction())
                {
                    com.Transaction = transaction;
                    for (var i = 0; i < records.Count; i++)
                    {
                        var crudType = GetCrudType(table, records[i], updateMode);
                        if (crudType == null) continue;
                        if (procedure)
                        {
                            com.Parameters["@Type"].Value = crudType == "D" ? 203 : 202;
                            var values = records[i].Item1.Concat(records[i].Item2).ToArray();
                            for (var k = 0; k < table.Columns.Count; k++)
                            {
                                var parameter = com.Parameters[keyParameters + k];
                                parameter.Value = k < values.Length && values[k] != null
                                    ? LantaLioImportHelper.GetImportValues(values[k], false, parameter.DbType, table.Columns[k].DataType) : DBNull.Value;
                            }
                        }
                        else if (functionName == AProviderFunction.SolverenMatrixImport)
                        {
                            com.CommandText = LantaLioImportHelper.GenerateQuery(table, query[0], crudType, new Tuple<object[], object, bool>(records[i].Item1,
                                records[i].Item2[0], records[i].Item3), functionName, connection.LeftIdentifier, connection.RightIdentifier);
                        }
                        else
                        {
                            com.CommandText = LantaLioImportHelper.GenerateQuery(table, query[0], crudType, records[i], connection.LeftIdentifier, connection.RightIdentifier);
                        }
                        com.ExecuteNonQuery();
                        if (procedure) CheckReturnValue(com);
                        written.Add(i);
                    }
                    transaction?.Commit();
                }
                return written;
            }
        }

        /// <summary>
        /// "I", "U", "D", or null where the record leaves the rows of table as they are.
        /// </summary>
        private static string GetCrudType(DataTable table, Tuple<object[], object[], bool> record, string updateMode)
        {
            var keys = record.Item1;
            var values = record.Item2;
            if (keys.Length + values.Length > table.Columns.Count) throw new ArgumentException("The query has fewer columns than the function writes!");
            if (keys.Any(key => LantaLioImportHelper.ObjectIsEmpty(key, true))) return null;

            var zeroNotEmpty = updateMode.ContainsCi(AProviderFunction.ZeroNotEmpty);
            var empty = LantaLioImportHelper.ObjectArrayIsEmpty(values, zeroNotEmpty);
            var row = table.Rows.Cast<DataRow>().FirstOrDefault(r => keys.Select((key, k) => LantaLioImportHelper.TheSame(key, r[k], true)).All(same => same));
            if (row == null) return empty || updateMode.ContainsCi(AProviderFunction.UpdateOnly) ? null : "I";
            if (empty && updateMode.ContainsCi(AProviderFunction.DeleteIfEmpty)) return "D";
            return values.Where((value, j) => !LantaLioImportHelper.TheSame(value, row[keys.Length + j], zeroNotEmpty)).Any() ? "U" : null;
        }

        /// <summary>
        /// A Lantalio procedure returns -1 and its reason in @Message when it fails.
        /// </summary>
        private static void CheckReturnValue(DbCommand com)
        {
            if ((int)com.Parameters["@Return_Value"].Value == -1) throw new Exception((string)com.Parameters["@Message"].Value);
        }
    }
}
