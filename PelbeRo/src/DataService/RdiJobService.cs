using System;
using System.Data;
using System.Data.SqlClient;
using NLog;

namespace PelbeRo.DataService
{
    /// <summary>
    /// The RDI jobs of the client in SolverenSystem: a job runs a published report (a document) when its
    /// schedule says, while it is active. Every method reads the static connstring.
    /// </summary>
    public class RdiJobService
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public static string connstring;

        /// <summary>
        /// The client's jobs (ID, Name, DocumentID, Report, Schedule, Active); null on any error, after logging it.
        /// </summary>
        public static DataSet SelectJobs(string userName)
        {
            try
            {
                DataSet dataSet = new DataSet();
                new SqlDataAdapter(Command(userName, "r", 0, null, null, null, 0)).Fill(dataSet);
                return dataSet;
            }
            catch (Exception ex)
            {
                Log.Log(LogLevel.Error, $"Exception when attempting to select RDI jobs:\r\n{ex}");
                return null;
            }
        }

        /// <summary>
        /// Creates ("c"), updates ("u") or deletes ("d", by id only) a job. Errors are logged and swallowed.
        /// </summary>
        public static void SaveJob(string userName, string mode, int id, string name, int? documentId, string schedule, int active)
        {
            SqlCommand command = Command(userName, mode, id, name, documentId, schedule, active);
            try
            {
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Log(LogLevel.Error, $"Exception when attempting to save an RDI job:\r\n{ex}");
            }
            finally
            {
                command.Connection.Dispose();
                command.Dispose();
            }
        }

        private static SqlCommand Command(string userName, string mode, int id, string name, int? documentId, string schedule, int active)
        {
            SqlCommand command = new SqlCommand("SOLVEREN_uspRdiJob", new SqlConnection(connstring));
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256)).Value = userName;
            command.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1)).Value = mode;
            command.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)).Value = id;
            command.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 256)).Value = (object)name ?? DBNull.Value;
            command.Parameters.Add(new SqlParameter("@DocumentID", SqlDbType.Int)).Value = (object)documentId ?? DBNull.Value;
            command.Parameters.Add(new SqlParameter("@Schedule", SqlDbType.VarChar, 256)).Value = (object)schedule ?? DBNull.Value;
            command.Parameters.Add(new SqlParameter("@Active", SqlDbType.Int)).Value = active;
            return command;
        }
    }
}
