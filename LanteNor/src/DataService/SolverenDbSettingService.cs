/*
 * Wraps SQL Server stored procedures that read and write per-user settings, fusion links and input
 * tags. Each call opens its own connection from the shared static connstring field. Readers pass
 * their arguments as varchar parameters, fill a DataSet through a SqlDataAdapter and return it, or
 * just its first table; on any failure they trace the error and return null. The four writer
 * overloads send SOLVEREN_uspSetSetting a growing list of parameters, execute it without reading
 * results, and trace and rethrow any failure. In every method the finally block disposes the
 * connection and command, so nothing stays open once the call returns.
 */
using LanteNor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;


namespace LanteNor.DataService
{
    /// <summary>
    /// Holds no instance state: every member is static and reaches the database only through
    /// connstring, so the empty constructor sets nothing up.
    /// </summary>
    public class SolverenDbSettingService
    {
        /// <summary>
        /// Connection string used by every method here. It must be set before the first call,
        /// because each method builds a fresh SqlConnection from whatever value it holds at that
        /// moment. A missing or malformed value shows up only inside the catch blocks, as a null
        /// result or a rethrown exception.
        /// </summary>
        public static string connstring;
        public SolverenDbSettingService()
        {

        }

        /// <summary>
        /// Returns every result set of SOLVEREN_uspGetSetting for the user, or null after logging if
        /// anything fails.
        /// </summary>
        public static DataSet ReadLantaLioDbSettingsFromDB(string userName)
        {
            // Declared outside the try so that the catch can read the connection timeout and the
            // finally can dispose whatever was created. Both stay null if the first constructor
            // throws.
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspGetSetting";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                // The size of 256 makes the parameter cut a longer user name down to 256
                // characters before it is sent.
                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters["@UserName"].Value = userName;
                // No Open call is made here. Fill opens a closed connection itself and closes it
                // again when done, so the connection is held only while the read runs.
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                ds = new DataSet();
                // Each result set the procedure returns becomes one table, named Table, Table1 and
                // so on in order. A procedure that returns no result set leaves a DataSet with
                // zero tables rather than a null.
                adp.Fill(ds);
                return ds;
            }
            catch (Exception oExp)
            {
                // cnn is null here only when the SqlConnection constructor itself threw, for
                // example on a malformed connection string. In that case the timeout part of the
                // message is left empty.
                TraceInfo.DebugTraceInfo("Error in ReadSolverenSystemSettingsFromDB! ConnectionTimeout= " + (cnn != null ? cnn.ConnectionTimeout.ToString() : "") + ". " + oExp);
                // The exception is swallowed, so callers must test the result for null rather than
                // catch anything.
                return null;
            }
            finally
            {
                // Runs after the return as well. The DataSet is already filled and keeps no link
                // to the connection, so disposing here does not affect the data handed back.
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }
        
        /// <summary>
        /// Returns the result sets of SOLVEREN_uspGetFusionLink for one integration id, or null after
        /// logging a failure.
        /// </summary>
        public static DataSet ReadFusionLinkFromDB(string fusionintegrationid)
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspGetFusionLink";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                // Like the user name above, a longer id is cut to 256 characters by the parameter
                // size.
                cmd.Parameters.Add(new SqlParameter("@fusionintegrationid", SqlDbType.VarChar, 256));
                cmd.Parameters["@fusionintegrationid"].Value = fusionintegrationid;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                ds = new DataSet();
                adp.Fill(ds);
                return ds;
            }
            catch (Exception oExp)
            {
                TraceInfo.DebugTraceInfo("Error in ReadFusionLinkFromDB! ConnectionTimeout= " + (cnn != null ? cnn.ConnectionTimeout.ToString() : "") + ". " + oExp);
                return null;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }

        public static DataSet ReadFusionLinkFromDB(string fusionintegrationid, string fusionimage,string[] fusionimageparams)
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspGetFusionLink";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                cmd.Parameters.Add(new SqlParameter("@fusionintegrationid", SqlDbType.VarChar, 256));
                cmd.Parameters["@fusionintegrationid"].Value = fusionintegrationid;
                cmd.Parameters.Add(new SqlParameter("@fusionimage", SqlDbType.VarChar, 256));
                cmd.Parameters["@fusionimage"].Value = fusionimage;
                // Parameter names follow array positions: for { "a", "b" } the call sends @param0
                // = "a" and @param1 = "b". An empty array adds none. A null array throws at
                // Length, and the catch turns that into a null result.
                for(int i=0;i<fusionimageparams.Length;i++)
                {
                    cmd.Parameters.Add(new SqlParameter("@param"+ i, SqlDbType.VarChar, 256));
                    // A null entry leaves Value null, which omits that argument so the procedure's
                    // default applies instead of a database null.
                    cmd.Parameters["@param" + i].Value = fusionimageparams[i];
                }
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                ds = new DataSet();
                adp.Fill(ds);
                return ds;
            }
            catch (Exception oExp)
            {
                TraceInfo.DebugTraceInfo("Error in ReadFusionLinkFromDB! ConnectionTimeout= " + (cnn != null ? cnn.ConnectionTimeout.ToString() : "") + ". " + oExp);
                return null;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// Writes the base settings through SOLVEREN_uspSetSetting. The longer overloads call the same
        /// procedure with more parameters, so its extra parameters must be optional for this one to
        /// work.
        /// </summary>
        public static void SaveLantaLioDbSettingsToDb(string userName, int defaultSmartScreenId, int iLantaLioDbLevel, int? iDefaultConnectionId)
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSetSetting";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                cmd.Parameters.Add(new SqlParameter("@userName", SqlDbType.VarChar, 256));
                // The smart screen id and level are plain ints, so they are always sent with a
                // value. Only the connection id can become a database null.
                cmd.Parameters.Add(new SqlParameter("@DefaultSmartScreenID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LantaLioDbLevel", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DefaultConnectionId", SqlDbType.Int));
                cmd.Parameters["@userName"].Value = userName;
                cmd.Parameters["@DefaultSmartScreenID"].Value = defaultSmartScreenId;
                cmd.Parameters["@LantaLioDbLevel"].Value = iLantaLioDbLevel;
                // No connection id is sent as database null; a null Value would ask for the
                // procedure's default instead.
                cmd.Parameters["@DefaultConnectionId"].Value = (object)iDefaultConnectionId ?? DBNull.Value;
                // The connection is opened explicitly because ExecuteNonQuery, unlike Fill, needs
                // an already open connection.
                cnn.Open();
                cmd.ExecuteNonQuery();
                // If ExecuteNonQuery throws, this Close is skipped and the Dispose in finally
                // closes the connection instead.
                cnn.Close();
                // Errors are logged and thrown on, so the caller learns that the save failed.
                return;
            }
            catch (Exception oExp)
            {
                TraceInfo.DebugTraceInfo("Error in SaveSolverenSystemSettingsToDB! " + oExp);
                // Throw without an operand keeps the original stack trace for the caller after the
                // trace entry is written.
                throw;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }
        /// <summary>
        /// Adds the three cloud-image strings to the base save. They are sent as varchar with no
        /// size, so each length is taken from its value. A null string is not mapped to DBNull the
        /// way the connection id is, so it drops that argument and the procedure default applies.
        /// </summary>
        public static void SaveLantaLioDbSettingsToDb(string userName, int defaultSmartScreenId, int iLantaLioDbLevel, int? iDefaultConnectionId,string SolverenCloudImageURI, string SolverenCloudImageQS, string SolverenCloudImageContentType)
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSetSetting";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                cmd.Parameters.Add(new SqlParameter("@userName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@DefaultSmartScreenID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LantaLioDbLevel", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DefaultConnectionId", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageURI", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageQS", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageContentType", SqlDbType.VarChar));
                cmd.Parameters["@userName"].Value = userName;
                cmd.Parameters["@DefaultSmartScreenID"].Value = defaultSmartScreenId;
                cmd.Parameters["@LantaLioDbLevel"].Value = iLantaLioDbLevel;
                cmd.Parameters["@DefaultConnectionId"].Value = (object)iDefaultConnectionId ?? DBNull.Value;
                cmd.Parameters["@SolverenCloudImageURI"].Value = SolverenCloudImageURI;
                cmd.Parameters["@SolverenCloudImageQS"].Value = SolverenCloudImageQS;
                cmd.Parameters["@SolverenCloudImageContentType"].Value = SolverenCloudImageContentType;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
                return;
            }
            catch (Exception oExp)
            {
                TraceInfo.DebugTraceInfo("Error in SaveSolverenSystemSettingsToDB! " + oExp);
                throw;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }

        public static void SaveLantaLioDbSettingsToDb(string userName, int defaultSmartScreenId, int iLantaLioDbLevel, int? iDefaultConnectionId, string SolverenCloudImageURI, string SolverenCloudImageQS, string SolverenCloudImageContentType,int MinPasswordLength)
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSetSetting";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                cmd.Parameters.Add(new SqlParameter("@userName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@DefaultSmartScreenID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LantaLioDbLevel", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DefaultConnectionId", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageURI", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageQS", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageContentType", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@MinPasswordLength", SqlDbType.Int));
                cmd.Parameters["@userName"].Value = userName;
                cmd.Parameters["@DefaultSmartScreenID"].Value = defaultSmartScreenId;
                cmd.Parameters["@LantaLioDbLevel"].Value = iLantaLioDbLevel;
                cmd.Parameters["@DefaultConnectionId"].Value = (object)iDefaultConnectionId ?? DBNull.Value;
                cmd.Parameters["@SolverenCloudImageURI"].Value = SolverenCloudImageURI;
                cmd.Parameters["@SolverenCloudImageQS"].Value = SolverenCloudImageQS;
                cmd.Parameters["@SolverenCloudImageContentType"].Value = SolverenCloudImageContentType;
                cmd.Parameters["@MinPasswordLength"].Value = MinPasswordLength;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
                return;
            }
            catch (Exception oExp)
            {
                TraceInfo.DebugTraceInfo("Error in SaveSolverenSystemSettingsToDB! " + oExp);
                throw;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }

        public static void SaveLantaLioDbSettingsToDb(string userName, int defaultSmartScreenId, int iLantaLioDbLevel, int? iDefaultConnectionId, string SolverenCloudImageURI, string SolverenCloudImageQS, string SolverenCloudImageContentType, int MinPasswordLength,string FusionApiKey)
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSetSetting";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                cmd.Parameters.Add(new SqlParameter("@userName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@DefaultSmartScreenID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LantaLioDbLevel", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DefaultConnectionId", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageURI", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageQS", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@SolverenCloudImageContentType", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@MinPasswordLength", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@FusionApiKey", SqlDbType.VarChar));

                cmd.Parameters["@userName"].Value = userName;
                cmd.Parameters["@DefaultSmartScreenID"].Value = defaultSmartScreenId;
                cmd.Parameters["@LantaLioDbLevel"].Value = iLantaLioDbLevel;
                cmd.Parameters["@DefaultConnectionId"].Value = (object)iDefaultConnectionId ?? DBNull.Value;
                cmd.Parameters["@SolverenCloudImageURI"].Value = SolverenCloudImageURI;
                cmd.Parameters["@SolverenCloudImageQS"].Value = SolverenCloudImageQS;
                cmd.Parameters["@SolverenCloudImageContentType"].Value = SolverenCloudImageContentType;
                cmd.Parameters["@MinPasswordLength"].Value = MinPasswordLength;
                cmd.Parameters["@FusionApiKey"].Value = FusionApiKey;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
                return;
            }
            catch (Exception oExp)
            {
                TraceInfo.DebugTraceInfo("Error in SaveSolverenSystemSettingsToDB! " + oExp);
                throw;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns the first table from SOLVEREN_uspGetInputTags, or null after logging a failure.
        /// </summary>
        public static DataTable GetInPutTagList()
        {
            SqlConnection cnn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cnn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspGetInputTags";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cnn;
                // Here the connection is opened before Fill, so Fill leaves it open afterwards. It
                // is closed only by the Dispose in finally.
                cnn.Open();
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                ds = new DataSet();
                adp.Fill(ds);
                // Only the first result set is returned and any others are dropped. If the
                // procedure yields none, indexing Tables throws and the catch returns null.
                return ds.Tables[0];
            }
            catch (Exception oExp)
            {
                // Failures are traced and swallowed here, as in the other readers, so a null
                // return covers both a database error and an empty reply.
                TraceInfo.DebugTraceInfo("Error in SaveSolverenSystemSettingsToDB! " + oExp);
                return null;
            }
            finally
            {
                if (cnn != null) cnn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
        }
    }
}
