using System;
using System.Data;
using System.Data.SqlClient;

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
    }
}
