/*
 * Runs two stored procedures against the database named by the static connstring, which must be
 * set before either call. One reads a user's input tags into a DataTable, and the other sends a
 * whole table of them back in one call as a table-valued parameter. Each call builds and disposes
 * its own connection and command. Reading reports failure by returning null, while writing traces
 * the error and rethrows it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LanteNor.Classes;

namespace PelbeRo.DataService
{
    class InputTagService
    {
        /// <summary>
        /// Shared by every call; an unset or invalid value makes the call fail, which
        /// SelectInputTag turns into a null result.
        /// </summary>
        public static string connstring;

        public static DataTable SelectInputTag(string userName)
        {
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;
            DataSet dataSet = null;

            try
            {
                myConnection = new SqlConnection(connstring);

                myCommand = new SqlCommand();
                myCommand.CommandText = "SOLVEREN_uspSelectInputTag";
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                myCommand.Parameters["@UserName"].Value = userName;

                SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
                dataSet = new DataSet();
                // Fill opens and closes the connection itself, so no Open is needed here; if the
                // procedure returns no result set, Tables[0] throws and the caller gets null.
                myDataAdapter.Fill(dataSet);
                
                return dataSet.Tables[0];

            }
            catch(Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectInputTag! " + ex.ToString());
                return null;
            }
            finally
            {
                myConnection?.Dispose();
                myCommand?.Dispose();
            }
        }

        public static void InsertUpdateInputTag(string userName, DataTable dtInputTag)
        {
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;

            try
            {
                myConnection = new SqlConnection(connstring);

                myCommand = new SqlCommand();
                myCommand.Connection = myConnection;
                myCommand.CommandText = "SOLVEREN_uspInsertUpdateInputTag";
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                // Structured sends dtInputTag as a table-valued parameter, so its columns must
                // match, in order and type, the table type the procedure declares.
                myCommand.Parameters.Add(new SqlParameter("@TableVariable", SqlDbType.Structured));

                myCommand.Parameters["@UserName"].Value = userName;
                myCommand.Parameters["@TableVariable"].Value = dtInputTag;

                myConnection.Open();

                myCommand.ExecuteNonQuery();

                myConnection.Close();

            }
            catch(Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in InsertUpdateInputTag! " + ex.ToString());
                throw;
            }
            finally
            {
                myConnection?.Dispose();
                myCommand?.Dispose();
            }
        }
    }
}
