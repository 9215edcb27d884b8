/*
 * Reads and writes licence data kept in a SQL Server database. GetRepoSpreadsheetSetting and
 * SaveSpreadsheetSettingsToDB open their own connections from a connection string and call the
 * stored procedures SOLVEREN_uspGetLicense and SOLVEREN_uspSetLicense. Both trace and swallow
 * errors. GetServerName and GetLicenseVersion instead reuse the shared admin connection in
 * Globals.PelbeRo.AdminConnection, overwriting its Query before each fetch.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LanteNor.Classes;
using PelbeRo.Classes;

namespace PelbeRo.DataService
{
    public class SolverenSpreadsheetSettingService
    {
        public static SolverenSpreadsheetSetting GetRepoSpreadsheetSetting(string connstring)
        {
            DataSet dataset = ReadSpreadsheetSettingsFromDb(connstring);
            // A setting is built only when the first result table has exactly one row; zero rows,
            // several rows or a failed read give null.
            if (dataset != null && dataset.Tables[0].Rows.Count == 1)
            {
                return new SolverenSpreadsheetSetting(dataset);
            }
            else
            {
                return null;
            }
        }
        public static string GetServerName()
        {
            string server = "";
            // Sets Query on the shared connection object, so any query it held before is replaced
            // for later callers too.
            Globals.PelbeRo.AdminConnection.Connection.Query = "select @@SERVERNAME";
            DataSet dataset = Globals.PelbeRo.AdminConnection.Connection.getDbData();
            // @@SERVERNAME yields one row with the SQL Server instance name; any other result
            // leaves the empty string to be returned.
            if (dataset != null && dataset.Tables[0].Rows.Count == 1)
            {
                server = dataset.Tables[0].Rows[0][0].ToString();
            }
            return server;
        }

        public static string GetLicenseVersion()
        {
            string license = "";
            // Expects a single row in SOLVEREN_Version; anything else returns the empty string.
            Globals.PelbeRo.AdminConnection.Connection.Query = "select VersionId from SOLVEREN_Version";
            DataSet dataset = Globals.PelbeRo.AdminConnection.Connection.getDbData();
            if (dataset != null && dataset.Tables[0].Rows.Count == 1)
            {
                license = dataset.Tables[0].Rows[0][0].ToString();
            }
            return license;
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection itself and closes it after filling, so no
        /// Open call is needed. On error the trace includes the connection timeout and the method
        /// returns null, which GetRepoSpreadsheetSetting treats as no setting.
        /// </summary>
        private static DataSet ReadSpreadsheetSettingsFromDb(string connstring)
        {
            
            SqlConnection conn = null;
            SqlCommand cmd= null;
            DataSet dataset = null;
            try
            {
                conn = new SqlConnection(connstring);

                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspGetLicense";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = conn;

                SqlDataAdapter sqlda = new SqlDataAdapter(cmd);
                dataset = new DataSet();

                sqlda.Fill(dataset);

                // The finally block still runs after this return and disposes the connection and
                // command.
                return dataset;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in ReadSpreadsheetSettingsFromDB! ConnectionTimeout= " + (conn != null ? conn.ConnectionTimeout.ToString() : "") + ". " + ex);
                return null;
            }
            finally
            {
                if (conn != null) { conn.Dispose(); }
                if (cmd != null) { cmd.Dispose(); }
            }
        }

        /// <summary>
        /// Sends the four settings values as VarChar(256) parameters and runs the procedure.
        /// Failures are traced and swallowed, so callers get no sign of whether the save took
        /// place.
        /// </summary>
        public static void SaveSpreadsheetSettingsToDB(SolverenSpreadsheetSetting settings, string connstring)
        {
   
            SqlConnection conn = null;
            SqlCommand cmd = null;
            try
            {
                conn = new SqlConnection(connstring);

                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSetLicense";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = conn;

                cmd.Parameters.Add(new SqlParameter("@ComputerName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@CustomerNumber", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@CustomerPin", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@Key", SqlDbType.VarChar, 256));

                cmd.Parameters["@ComputerName"].Value = settings.ComputerName;
                cmd.Parameters["@CustomerNumber"].Value = settings.CustomerNumber;
                cmd.Parameters["@CustomerPin"].Value = settings.CustomerPin;
                cmd.Parameters["@Key"].Value = settings.Key;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();


            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SaveSpreadsheetSettingsToDB! " + ex);
                return;
            }
            finally
            {
                // Dispose also closes the connection when an exception skipped the Close call
                // above.
                if (conn != null) { conn.Dispose(); }
                if (cmd != null) { cmd.Dispose(); }
            }
        }

    }
}
