/*
 * Reads and writes accounting objects, their dimensions and the groups that may see them, through
 * SQL Server stored procedures. Every method builds its own connection from the static Connstring,
 * so that field must be set before the first call, and each method disposes its connection and
 * command in finally. Each method written out here catches its errors, traces them with
 * TraceInfo.DebugTraceInfo, and returns null for a select or 0 for an int result. Mode letters
 * travel in @CRUDstatus, and group lists are replaced through UserClientService.DeleteAndAddGroups
 * with the same connection string.
 */
using LanteNor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;

namespace LanteNor.DataService
{
    /// <summary>
    /// All members are static, and the only state they share is Connstring.
    /// </summary>
    public class AccountingObjectService
    {
        /// <summary>
        /// Read at call time by every method here and by the group replacement. If it is unset,
        /// each call fails inside its try block, so selects return null and saves return 0.
        /// </summary>
        public static string Connstring;
        /// <summary>
        /// Returns the stored procedure's result sets, or null on any error, so callers must check
        /// for null before reading Tables. The adapter opens and closes the connection itself,
        /// which is why there is no Open call. Tables[0] holds the objects of the dimension that the
        /// user may see (all with seeAllAccObj 1), Tables[1] their groups (AccObjID, GroupID, GroupName).
        /// </summary>
        public static DataSet SelectAccountingObject(string userName, int dimID, int seeAllAccObj)
        {
            // Declared outside the try block so the finally block can dispose whatever was created
            // before a failure.
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            DataSet dataSet = null;

            try
            {
                sqlCon = new SqlConnection(Connstring);
                sqlCmd = new SqlCommand();
                sqlCmd.CommandText = "SOLVEREN_uspSelectAccountingObject";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                // The user name parameter has a size of 256, so SqlParameter truncates a longer
                // input string to its first 256 characters before sending it.
                sqlCmd.Parameters.Add(new SqlParameter("@DimID", SqlDbType.Int));
                sqlCmd.Parameters.Add(new SqlParameter("@SeeAllAccObj", SqlDbType.Int));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@DimID"].Value = dimID;
                sqlCmd.Parameters["@SeeAllAccObj"].Value = seeAllAccObj;

                // Load the output from executing the stored procedure to dataset
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCmd);
                dataSet = new DataSet();
                // Fill adds one DataTable per result set, named Table, Table1 and so on, which is
                // why callers index Tables[0] and Tables[1].
                sqlDataAdapter.Fill(dataSet);

                // The finally block still runs before the caller gets the set. A DataSet is
                // disconnected, so its rows stay readable after the connection is disposed.
                return dataSet;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectAccountingObject! " + ex);
                return null;
            }
            finally
            {
                // Both objects are null-checked because the SqlConnection constructor can throw
                // before sqlCmd is assigned.
                if (sqlCon != null)
                {
                    sqlCon.Dispose();
                }

                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the same parameters and follows the same null-on-error rule as
        /// SelectAccountingObject, but calls a different procedure. Errors are traced with the same
        /// text as SelectAccountingObject.
        /// </summary>
        public static DataSet SelectAccountingObjectWithoutNull(string userName, int dimID, int seeAllAccObj)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            DataSet dataSet = null;

            try
            {
                sqlCon = new SqlConnection(Connstring);
                sqlCmd = new SqlCommand();
                sqlCmd.CommandText = "SOLVEREN_uspSelectAccountingObjectWithoutNull";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@DimID", SqlDbType.Int));
                sqlCmd.Parameters.Add(new SqlParameter("@SeeAllAccObj", SqlDbType.Int));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@DimID"].Value = dimID;
                sqlCmd.Parameters["@SeeAllAccObj"].Value = seeAllAccObj;

                // Load the output from executing the stored procedure to dataset
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCmd);
                dataSet = new DataSet();
                sqlDataAdapter.Fill(dataSet);

                return dataSet;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectAccountingObject! " + ex);
                return null;
            }
            finally
            {
                // The null-conditional calls match the explicit null checks in
                // SelectAccountingObject.
                sqlCon?.Dispose();

                sqlCmd?.Dispose();
            }
        }

        public static int InsertUpdateAccountingObject(string userName, string mode, int id, string description, int selectedParentID, int dimId, string sCode)
        {
            // Keeps 0 if the try block is left early by an exception.
            int returnValue = 0;
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;

            try
            {
                sqlCon = new SqlConnection(Connstring);
                sqlCmd = new SqlCommand();

                sqlCmd.Connection = sqlCon;
                sqlCmd.CommandText = "SOLVEREN_uspAccountingObject";
                sqlCmd.CommandType = CommandType.StoredProcedure;

                // Save the return value (returned from the SP)
                SqlParameter returnParameter = sqlCmd.Parameters.Add("RetVal", SqlDbType.Int);
                // A ReturnValue parameter receives the integer from the procedure's RETURN
                // statement. Its name is not sent to the server.
                returnParameter.Direction = ParameterDirection.ReturnValue;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                // The size of 1 means a longer mode is truncated before sending, for example
                // "update" arrives as "u".
                sqlCmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                sqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@SelectedParentID", SqlDbType.Int));
                sqlCmd.Parameters.Add(new SqlParameter("@DimId", SqlDbType.Int));
                sqlCmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar, 256));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@CRUDstatus"].Value = mode;
                sqlCmd.Parameters["@ID"].Value = id;
                sqlCmd.Parameters["@Description"].Value = description;
                sqlCmd.Parameters["@SelectedParentID"].Value = selectedParentID;
                sqlCmd.Parameters["@DimId"].Value = dimId;
                sqlCmd.Parameters["@Code"].Value = sCode;

                // Execute stored procedure and save returned value
                sqlCon.Open();
                sqlCmd.ExecuteNonQuery();
                // The return value is set only after ExecuteNonQuery completes. A value that is
                // not an int makes the cast throw, and the catch block then leaves 0.
                returnValue = (int)returnParameter.Value;
                // If Open or ExecuteNonQuery throws, Close is skipped, and the Dispose call in
                // finally closes the connection instead.
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, and the caller sees only the 0 in returnValue.
                TraceInfo.DebugTraceInfo("Error in InsertUpdateAccountingObject! " + ex);
            }
            finally
            {
                if (sqlCon != null)
                {
                    sqlCon.Dispose();
                }

                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Sends only the user, the letter "d" and the ID to the procedure that also serves creates
        /// and updates. Returns its return value, or 0 on error.
        /// </summary>
        public static int DeleteAccountingObject(string userName, int id)
        {
            int returnValue = 0;
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;

            try
            {
                sqlCon = new SqlConnection(Connstring);
                sqlCmd = new SqlCommand();

                sqlCmd.CommandText = "SOLVEREN_uspAccountingObject";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Save the return value (returned from the SP)
                SqlParameter returnParameter = sqlCmd.Parameters.Add("RetVal", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                sqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                // Lowercase "d", the same one-character form that InsertUpdateAccountingObject
                // passes through as mode.
                sqlCmd.Parameters["@CRUDstatus"].Value = "d";
                sqlCmd.Parameters["@ID"].Value = id;

                // Execute stored procedure and save returned value
                sqlCon.Open();
                sqlCmd.ExecuteNonQuery();
                // Read only after the call finishes, as in InsertUpdateAccountingObject.
                returnValue = (int)returnParameter.Value;
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in DeleteAccountingObject! " + ex);
            }
            finally
            {
                if (sqlCon != null)
                {
                    sqlCon.Dispose();
                }

                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces the groups that may see the object with its Groups. Errors are traced and swallowed.
        /// </summary>
        public static void DeleteAndAddGroupsForAccountingObject(string userName, SolverenAccObj accObj) =>
            UserClientService.DeleteAndAddGroups(Connstring, "SOLVEREN_uspDeleteAndAddGroupsForAccountingObject", userName, "@AccObjID", accObj.ID, accObj.Groups.Values);

        /// <summary>
        /// The client's dimensions (ID, Name), the dimID the objects hang on; null on any error, which is traced.
        /// </summary>
        public static DataSet SelectDimensions(string userName)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlCon = new SqlConnection(Connstring);
                // The constructor that takes the command text and connection replaces the three
                // separate property assignments used in the older methods.
                sqlCmd = new SqlCommand("SOLVEREN_uspSelectDimension", sqlCon) { CommandType = CommandType.StoredProcedure };
                // Parameters.Add returns the added parameter, so its Value can be set in the same
                // statement.
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256)).Value = userName;

                DataSet dataSet = new DataSet();
                // The adapter opens and closes the connection itself here too, so there is no Open
                // call.
                new SqlDataAdapter(sqlCmd).Fill(dataSet);
                return dataSet;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectDimensions! " + ex);
                return null;
            }
            finally
            {
                // Disposes the connection before the command, in the same order as the other
                // methods.
                sqlCon?.Dispose();
                sqlCmd?.Dispose();
            }
        }

        /// <summary>
        /// Creates ("c"), renames ("u") or deletes ("d", with its objects) one dimension through SOLVEREN_uspDimension.
        /// Returns the dimension's ID, or 0 on any error, which is traced.
        /// </summary>
        public static int SaveDimension(string userName, string mode, int id, string name)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlCon = new SqlConnection(Connstring);
                sqlCmd = new SqlCommand("SOLVEREN_uspDimension", sqlCon) { CommandType = CommandType.StoredProcedure };

                SqlParameter returnParameter = sqlCmd.Parameters.Add("RetVal", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256)).Value = userName;
                sqlCmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1)).Value = mode;
                sqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)).Value = id;
                // A parameter whose Value is null is not sent at all, so a null name is turned
                // into DBNull to send SQL NULL instead. For example, a "d" call with no name still
                // passes @Name.
                sqlCmd.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 256)).Value = (object)name ?? DBNull.Value;

                sqlCon.Open();
                sqlCmd.ExecuteNonQuery();
                // Closing before reading the return value works because ExecuteNonQuery has
                // already filled it in.
                sqlCon.Close();
                return (int)returnParameter.Value;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SaveDimension! " + ex);
                // Here 0 also marks failure, so callers cannot tell a failed save from a procedure
                // that returned 0.
                return 0;
            }
            finally
            {
                // Disposal runs after either return statement, in the same order as the other
                // methods.
                sqlCon?.Dispose();
                sqlCmd?.Dispose();
            }
        }
    }
}
