/*
 * Writes and reads trace log rows in a SQL Server database named by the static connstring. Rows
 * can be gathered in a DataTable built by CreateDtBulk, filled with AddRowsToDtBulk and sent in
 * one bulk copy. A single entry can instead be written through a stored procedure. Selecting and
 * deleting call a caller-named procedure with the same filter parameters, told apart by a
 * one-letter status. Every method but BulkCopyDt catches its database errors and logs them through
 * NLog instead of passing them on.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using NLog;

namespace PelbeRo.DataService
{
    public class TraceLogService
    {
        /// <summary>
        /// Used when writing to the database fails, so those failures are still recorded without
        /// going back to the database.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public static string connstring;
        /// <summary>
        /// The table name becomes the bulk copy's destination table, and each column name must
        /// match a column there, since BulkCopyDt maps columns by name.
        /// </summary>
        public static DataTable CreateDtBulk(string tableName)
        {
            DataTable dt = new DataTable(tableName);
            DataColumn c1 = new DataColumn();
            c1.DataType = System.Type.GetType("System.String");
            c1.ColumnName = "UserName";

            DataColumn c2 = new DataColumn();
            c2.DataType = System.Type.GetType("System.String");
            c2.ColumnName = "Description";

            DataColumn c3 = new DataColumn();
            c3.DataType = System.Type.GetType("System.DateTime");
            c3.ColumnName = "LogDate";

            DataColumn c4 = new DataColumn();
            c4.DataType = System.Type.GetType("System.String");
            c4.ColumnName = "Source";

            DataColumn c5 = new DataColumn();
            c5.DataType = System.Type.GetType("System.Int32");
            c5.ColumnName = "Severity";

            dt.Columns.Add(c1);
            dt.Columns.Add(c2);
            dt.Columns.Add(c3);
            dt.Columns.Add(c4);
            dt.Columns.Add(c5);

            return dt;
        }
        /// <summary>
        /// Rows are added to the caller's table only; nothing reaches the database until BulkCopyDt
        /// runs on it.
        /// </summary>
        public static void AddRowsToDtBulk(DataTable dt, string userName, string description, string source, int  severity)
        {
            DataRow dr = dt.NewRow();
            dr["UserName"] = userName;
            dr["Description"] = description;
            // Stamped with local time when the row is added, not when it is copied to the server.
            dr["LogDate"] = System.DateTime.Now;
            dr["Source"] = source;
            dr["Severity"] = severity;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Opens its own connection and sends every row of dt in one operation; unlike the other
        /// methods it catches nothing, so a missing table or column reaches the caller as an
        /// exception.
        /// </summary>
        public static void BulkCopyDt(DataTable dt)
        {
            using (SqlConnection con = new SqlConnection(connstring))
            {
                con.Open();
                using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                {
                    objbulk.DestinationTableName = dt.TableName;
                    foreach (System.Data.DataColumn c in dt.Columns)
                   {
                        // Maps each column to the destination column of the same name, so column
                        // order in the DataTable need not match the server table.
                        objbulk.ColumnMappings.Add(c.ToString(), c.ToString());

                    }
                    objbulk.WriteToServer(dt);
                }
                con.Close();

            }
        }
        public static void SetTraceLog(string sUspName, string userName, string description)
        {
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;
            try
            {
                myConnection = new SqlConnection(connstring);
                myCommand = new SqlCommand();
                myCommand.Connection = myConnection;

                myCommand.CommandText = sUspName;
                myCommand.CommandType = CommandType.StoredProcedure;
               myCommand.Parameters.Add(new SqlParameter("@UserName", System.Data.SqlDbType.VarChar, 256));
                // Declared without a size, so the length of the assigned description sets it.
                myCommand.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@Source", System.Data.SqlDbType.VarChar, 256));

                myCommand.Parameters["@UserName"].Value = userName;
                myCommand.Parameters["@Description"].Value = description;
                // Source is fixed to "EOR" for every entry written here, whatever the caller.
                myCommand.Parameters["@Source"].Value = "EOR";

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                // Swallowed after logging, so a failed log write never interrupts the caller.
                Log.Log(LogLevel.Error, $"Exception when attempting to log to database:\r\n{ex}");
            }
            finally
            {
                myConnection?.Dispose();
                myCommand?.Dispose();
            }
        }
        
        public static DataSet SelectTraceLog(string uspName, string userName, string source, DateTime dtFrom, DateTime dtTom, int top, string userNameFilter)
        {
        SqlConnection myConnection = null;
        SqlCommand myCommand = null;
        DataSet dataSet = null;

        try
        {
            myConnection = new SqlConnection(connstring);

            myCommand = new SqlCommand();
            myCommand.CommandText = uspName;
            myCommand.CommandType = System.Data.CommandType.StoredProcedure;
            myCommand.Connection = myConnection;

            myCommand.Parameters.Add(new SqlParameter("@UserName", System.Data.SqlDbType.VarChar, 256));
            myCommand.Parameters.Add(new SqlParameter("@CRUDstatus", System.Data.SqlDbType.VarChar, 1));
            myCommand.Parameters.Add(new SqlParameter("@Source", System.Data.SqlDbType.VarChar, 256));
            // The Date type sends only the date part, so times in dtFrom and dtTom are dropped.
            myCommand.Parameters.Add(new SqlParameter("@DateFrom", System.Data.SqlDbType.Date));
            myCommand.Parameters.Add(new SqlParameter("@DateTom", System.Data.SqlDbType.Date));
            myCommand.Parameters.Add(new SqlParameter("@Top", System.Data.SqlDbType.Int));
            myCommand.Parameters.Add(new SqlParameter("@UserNameFilter", System.Data.SqlDbType.VarChar, 256));

            myCommand.Parameters["@UserName"].Value = userName;
            // "r" marks a select; DeleteTraceLog passes the same parameters with "d", so both can
            // call one procedure.
            myCommand.Parameters["@CRUDstatus"].Value = "r";
            myCommand.Parameters["@Source"].Value = source;
            myCommand.Parameters["@DateFrom"].Value = dtFrom;
            myCommand.Parameters["@DateTom"].Value = dtTom;
            myCommand.Parameters["@Top"].Value = top;
            myCommand.Parameters["@UserNameFilter"].Value = userNameFilter;


            SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
            dataSet = new DataSet();
            myDataAdapter.Fill(dataSet);


            // The whole DataSet is returned, one table for each result set; null means the call
            // failed and the error was logged.
            return dataSet;
        }
        catch (Exception ex)
        {
         Log.Log(LogLevel.Error, $"Exception when attempting to select logs from database:\r\n{ex}");
         return null;
        }
        finally
        {
            myConnection?.Dispose();
            myCommand?.Dispose();
        }
    }
        
        /// <summary>
        /// Takes the same filters as SelectTraceLog and returns no count; a failure is logged and
        /// swallowed, so the caller cannot tell whether rows were removed.
        /// </summary>
        public static void DeleteTraceLog(string uspName, string userName, string source, DateTime dtFrom, DateTime dtTom, int top, string userNameFilter)
        {
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;

            try
            {
                myConnection = new SqlConnection(connstring);
                myCommand = new SqlCommand();
                myCommand.CommandText = uspName;
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add(new SqlParameter("@UserName", System.Data.SqlDbType.VarChar, 256));
                myCommand.Parameters.Add(new SqlParameter("@CRUDstatus", System.Data.SqlDbType.VarChar, 1));
                myCommand.Parameters.Add(new SqlParameter("@Source", System.Data.SqlDbType.VarChar, 256));
                myCommand.Parameters.Add(new SqlParameter("@DateFrom", System.Data.SqlDbType.Date));
                myCommand.Parameters.Add(new SqlParameter("@DateTom", System.Data.SqlDbType.Date));
                myCommand.Parameters.Add(new SqlParameter("@Top", System.Data.SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@UserNameFilter", System.Data.SqlDbType.VarChar, 256));
                

                myCommand.Parameters["@UserName"].Value = userName;
                myCommand.Parameters["@CRUDstatus"].Value = "d";
                myCommand.Parameters["@Source"].Value = source;
                myCommand.Parameters["@DateFrom"].Value = dtFrom;
                myCommand.Parameters["@DateTom"].Value = dtTom;
                myCommand.Parameters["@Top"].Value = top;
                myCommand.Parameters["@UserNameFilter"].Value = userNameFilter;                

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();

            }
            catch (Exception ex)
            {
                Log.Log(LogLevel.Error, $"Exception when attempting to delete logs from database:\r\n{ex}");
            }
            finally
            {
                myConnection?.Dispose();
                myCommand?.Dispose();
            }
        }
        

    }
}
