using LanteNor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace LanteNor.DataService
{
    /// <summary>
    /// Static helpers for saved info sets, which are named SQL queries tied to a connection name.
    /// They use the static connectionString, which must be set before any call.
    /// </summary>
    public class InfoSetService
    {
        public static string connectionString;
        /// <summary>
        /// Rebuilds dic from the database and keys it by Name. When two rows have the same Name,
        /// the first one is kept and later ones only add their group. If the select failed and returned
        /// null, dic is left empty.
        /// </summary>
        public static void ReadInfoSetsFromDb(string userName, Dictionary<string, SolverenViewItem> dic, int seeAllInfoSet)
        {
            dic.Clear();

            foreach (DataRow row in (SelectInfoSetWhereClient(userName, seeAllInfoSet)?.Tables[0] ?? new DataTable()).Rows)
            {
                // This TryGetValue check is what keeps a duplicate Name from making Add throw an
                // ArgumentException.
                if (!dic.TryGetValue(row["Name"].ToString(), out var item))
                {
                    // An ID that is null or not numeric becomes 0, according to the helper's name.
                    item = new SolverenViewItem(
                        SolverenCommon.ConvertToIntNullAsZero(row["ID"].ToString()),
                        row["Name"].ToString(),
                        row["Description"].ToString(),
                        row["Sql"].ToString(),
                        row["ConnectionName"].ToString()
                        );
                    dic.Add(item.Name, item);
                }
                // A row per group that may use the info set; none gives a row without a group.
                if (row.Table.Columns.Contains("GroupID") && row["GroupID"] != DBNull.Value)
                {
                    item.Groups[row["GroupName"].ToString()] = SolverenCommon.ConvertToIntNullAsZero(row["GroupID"].ToString());
                }
            }
        }

        /// <summary>
        /// Writes pending changes back by each item's Status, where "d" deletes, "c" creates and
        /// "u" updates, their groups too. Any other status, including null, is skipped. The status is compared
        /// case-sensitively, and the statuses are not reset here.
        /// </summary>
        public static void SaveInfoSetsToDb(string clientUserName, Dictionary<string, SolverenViewItem> dic)
        {
            foreach (var item in dic)
            {
                SolverenViewItem solverenViewItem = item.Value;
                if (solverenViewItem.Status == "d")
                {
                    // A delete sends only the ID, so an item created and then deleted before
                    // saving triggers a delete by whatever ID it holds.
                    DeleteInfoSet(clientUserName, solverenViewItem.ID);
                }
                else if (item.Value.Status == "c")
                {
                    InsertUpdateView(clientUserName, "c",
                    solverenViewItem.ID, solverenViewItem.Name, solverenViewItem.Description, solverenViewItem.Sql, solverenViewItem.ConnectionName);
                    // The create returns no ID: the newest info set of that name is the one made.
                    DataSet made = solverenViewItem.Groups.Count == 0 ? null : SelectInfoSetByName(clientUserName, solverenViewItem.Name);
                    if (made != null && made.Tables[0].Rows.Count > 0)
                    {
                        solverenViewItem.ID = (int)made.Tables[0].Rows[made.Tables[0].Rows.Count - 1]["ID"];
                        DeleteAndAddGroupsForInfoSet(clientUserName, solverenViewItem);
                    }
                }
                else if (item.Value.Status == "u")
                {
                    InsertUpdateView(clientUserName, "u",
                    solverenViewItem.ID, solverenViewItem.Name, solverenViewItem.Description, solverenViewItem.Sql, solverenViewItem.ConnectionName);
                    DeleteAndAddGroupsForInfoSet(clientUserName, solverenViewItem);
                }
            }
        }

        /// <summary>
        /// Replaces the groups that may use the info set with its Groups. Errors are traced and swallowed.
        /// </summary>
        public static void DeleteAndAddGroupsForInfoSet(string userName, SolverenViewItem infoSet) =>
            UserClientService.DeleteAndAddGroups(connectionString, "SOLVEREN_uspDeleteAndAddGroupsForInfoSet", userName, "@InfoSetID", infoSet.ID, infoSet.Groups.Values);

        /// <summary>
        /// Returns null on any error, which ReadInfoSetsFromDb reads as no info sets.
        /// </summary>
        public static DataSet SelectInfoSetWhereClient(string userName, int seeAllInfoSets)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;

            try
            {
                sqlCon = new SqlConnection(connectionString);
                sqlCmd = new SqlCommand();
                sqlCmd.CommandText = "SOLVEREN_uspSelectInfoSetWhereClient";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                // The parameter name @SeeAllViews must match the stored procedure, even though the
                // C# argument is called seeAllInfoSets.
                sqlCmd.Parameters.Add(new SqlParameter("@SeeAllViews", SqlDbType.Int));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@SeeAllViews"].Value = seeAllInfoSets;

                // Load the output from executing the stored procedure to dataset
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCmd);
                DataSet dataSet = new DataSet();
                sqlDataAdapter.Fill(dataSet);

                return dataSet;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectInfoSetWhereClient! " + ex);
                return null;
            }
            finally
            {
                sqlCon?.Dispose();

                sqlCmd?.Dispose();
            }
        }

        /// <summary>
        /// Returns null on any error. The trace text names SelectInfoSetWhereClient.
        /// </summary>
        public static DataSet SelectInfoSetByName(string userName, string viewName)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            DataSet dataSet = null;

            try
            {
                sqlCon = new SqlConnection(connectionString);
                sqlCmd = new SqlCommand();
                sqlCmd.CommandText = "SOLVEREN_uspSelectInfoSetByName";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@ViewName", SqlDbType.VarChar, 256));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@ViewName"].Value = viewName;

                // Load the output from executing the stored procedure to dataset
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCmd);
                dataSet = new DataSet();
                sqlDataAdapter.Fill(dataSet);

                return dataSet;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectInfoSetWhereClient! " + ex);
                return null;
            }
            finally
            {
                sqlCon?.Dispose();

                sqlCmd?.Dispose();
            }
        }

        /// <summary>
        /// Creates or updates one info set through SOLVEREN_uspInfoSet. Errors are traced, with
        /// text that says InsertUpdateGroup, and thrown on to the caller.
        /// </summary>
        public static void InsertUpdateView(string userName, string mode, int id, string name, string description, string sql, string connectionName)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlCon = new SqlConnection(connectionString);
                sqlCmd = new SqlCommand();
                sqlCmd.CommandText = "SOLVEREN_uspInfoSet";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                sqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCmd.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256));
                // Size -1 maps to varchar(max), so long SQL text is not cut off, unlike the
                // 256-character fields.
                sqlCmd.Parameters.Add(new SqlParameter("@Sql", SqlDbType.VarChar, -1));
                sqlCmd.Parameters.Add(new SqlParameter("@ConnectionName", SqlDbType.VarChar, 256));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@CRUDstatus"].Value = mode;
                // The collection lookup ignores case, so "@id" finds the "@ID" parameter added
                // above.
                sqlCmd.Parameters["@id"].Value = id;
                sqlCmd.Parameters["@Name"].Value = name;
                sqlCmd.Parameters["@Description"].Value = description;
                sqlCmd.Parameters["@Sql"].Value = sql;
                sqlCmd.Parameters["@ConnectionName"].Value = connectionName;

                sqlCon.Open();
                sqlCmd.ExecuteNonQuery();
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in InsertUpdateGroup! " + ex);
                throw;
            }
            finally
            {
                sqlCon?.Dispose();

                sqlCmd?.Dispose();
            }
        }

        /// <summary>
        /// Deletes one info set by sending mode "d" with only the user and the ID. Errors are
        /// traced and thrown on to the caller.
        /// </summary>
        public static void DeleteInfoSet(string userName, int id)
        {
            SqlConnection sqlCon = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlCon = new SqlConnection(connectionString);
                sqlCmd = new SqlCommand();
                sqlCmd.CommandText = "SOLVEREN_uspInfoSet";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Connection = sqlCon;

                // Add input and output prameters
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                sqlCmd.Parameters.Add(new SqlParameter("@id", SqlDbType.Int));

                // Set input parameters
                sqlCmd.Parameters["@UserName"].Value = userName;
                sqlCmd.Parameters["@CRUDstatus"].Value = "d";
                sqlCmd.Parameters["@id"].Value = id;

                sqlCon.Open();
                sqlCmd.ExecuteNonQuery();
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in DeleteInfoSet! " + ex);
                throw;
            }
            finally
            {
                sqlCon?.Dispose();

                sqlCmd?.Dispose();
            }
        }

    }
}
