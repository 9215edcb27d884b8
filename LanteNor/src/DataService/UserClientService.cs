/*
 * Reads and writes a client's users, their group memberships, its groups and per-connection stored
 * credentials through SQL Server stored procedures, using the shared static connstring.
 * DeleteAndAddGroups is the exception: it uses a connection string passed in by the caller. Every
 * database method creates its own connection and command and disposes both in finally. On an
 * exception, each method logs it through TraceInfo.DebugTraceInfo and gives null, 0 or nothing
 * instead of throwing. ReadUsersFromDb folds the per-user-and-group rows of
 * SelectUserWithGroupWhereClient into a dictionary of SolverenUser keyed by UserName.
 * SaveUsersToDb walks such a dictionary back and, by each user's Status letter, deletes, creates
 * or updates the user, then rewrites the user's groups.
 */
using LanteNor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;


namespace LanteNor.DataService
{
   public class UserClientService
    {
        /// <summary>
        /// Shared by every method here except DeleteAndAddGroups, so it must be set before the
        /// first call. A missing or bad value makes each call fail inside its try block. The
        /// failure is then logged, and the method returns null, 0 or nothing, the same as for any
        /// other database error.
        /// </summary>
        public static string connstring;

        

        #region SolveRenOutlook interface

        /// <summary>
        /// Empties dicUsers and refills it from one query. That query returns a row per user and
        /// group, so a user in three groups arrives as three rows. The first row with a given
        /// UserName builds the SolverenUser. Later rows only add their group to MemberOf. Only
        /// groups with GroupType 0 are added; rows of any other type still create the user but add
        /// no membership. If the query fails, the dictionary is left empty.
        /// </summary>
        public static void ReadUsersFromDb(string userName, Dictionary<string, SolverenUser> dicUsers)
        {
            dicUsers.Clear();
            // A failed query gives a null DataSet, which is swapped for an empty table, so the
            // loop runs zero times rather than throwing. A non-null DataSet is assumed to hold at
            // least one table.
            DataTable dtUsers = SelectUserWithGroupWhereClient(userName)?.Tables[0] ?? new DataTable();
            foreach (DataRow dr in dtUsers.Rows)
            {
                SolverenUser user;
                // Example: rows (anna, Sales, 0) and (anna, Admins, 0). The first row misses here
                // and creates anna with Sales. The second row hits and adds Admins to the same
                // object.
                if (dicUsers.TryGetValue(dr["UserName"].ToString(), out user))
                {
                    // Rows whose GroupType converts to anything other than 0 are skipped for
                    // membership. The user object itself is unaffected by them.
                    if (SolverenCommon.ConvertToIntNullAsZero(dr["GroupType"].ToString()) == 0)
                    {
                        user.MemberOf.Add(dr["GroupName"].ToString(), SolverenCommon.ConvertToIntNullAsZero(dr["GroupID"].ToString()));
                    }
                }
                else
                {
                    // These two columns are read only if the result set has them. A missing column
                    // or a NULL value gives "" and -1. -1 is the same marker that AddUserToClient
                    // and UpdateUser turn back into a database NULL.
                    string mySmartScreen = dtUsers.Columns.Contains("MySmartScreen") && dr["MySmartScreen"] != DBNull.Value ? dr["MySmartScreen"].ToString() : "";
                    // The second argument, -1, is the value ConvertToIntNullAsArg is given for a
                    // NULL or unreadable ID.
                    int mySmartScreenId = dtUsers.Columns.Contains("MySmartScreenID") && dr["MySmartScreenID"] != DBNull.Value ? SolverenCommon.ConvertToIntNullAsArg(dr["MySmartScreenID"].ToString(), -1) : -1;


                    // The constructor takes its values by position, so this argument order must
                    // match SolverenUser's parameter order. Integer columns go through
                    // ConvertToIntNullAsZero, so NULL becomes 0.
                    user = new SolverenUser(
                        SolverenCommon.ConvertToIntNullAsZero(dr["ID"].ToString()),
                        dr["UserName"].ToString(),
                        SolverenCommon.ConvertToIntNullAsZero(dr["Active"].ToString()),
                        SolverenCommon.ConvertToIntNullAsZero(dr["RolesID"].ToString()),
                        dr["Name"].ToString(),
                        dr["Email"].ToString(),
                        SolverenCommon.ConvertToIntNullAsZero(dr["IgnoreLock"].ToString()),
                        mySmartScreenId, mySmartScreen
                        , dr["CategoryCompany"].ToString()
                        , dr["CategoryDepartment"].ToString()
                        , dr["CategoryOther"].ToString()
                    );

                    // The first row of a user gets the same GroupType 0 test as the later rows, so
                    // its group is not lost.
                    if (SolverenCommon.ConvertToIntNullAsZero(dr["GroupType"].ToString()) == 0)
                    {
                        user.MemberOf.Add(dr["GroupName"].ToString(), SolverenCommon.ConvertToIntNullAsZero(dr["GroupID"].ToString()));
                    }
                    // Keyed by the object's UserName. Later rows with the same name reach this
                    // entry through TryGetValue above.
                    dicUsers.Add(user.UserName, user);
                }
            }
        }

        /// <summary>
        /// Builds dicUsers exactly as the two-argument overload does, using the grouped rows held
        /// in listUsers. It then makes a second database call and hands the caller that per-user
        /// table through the ref parameter. The dictionary and the returned table therefore come
        /// from two separate queries.
        /// </summary>
        public static void ReadUsersFromDb(string userName, Dictionary<string, SolverenUser> dicUsers, ref DataTable listUsers)
        {
            // to get full datatable with all users regardless group 
            dicUsers.Clear();

            // listUsers holds the grouped rows only while the loop runs. The Columns.Contains
            // checks below read this table.
            listUsers = SelectUserWithGroupWhereClient(userName)?.Tables[0] ?? new DataTable();
            foreach (DataRow dr in listUsers.Rows)
            {
                SolverenUser user;
                if (dicUsers.TryGetValue(dr["UserName"].ToString(), out user))
                {
                    if (SolverenCommon.ConvertToIntNullAsZero(dr["GroupType"].ToString()) == 0)
                    {
                        user.MemberOf.Add(dr["GroupName"].ToString(), SolverenCommon.ConvertToIntNullAsZero(dr["GroupID"].ToString()));
                    }
                }
                else
                {
                    string mySmartScreen = listUsers.Columns.Contains("MySmartScreen") && dr["MySmartScreen"] != DBNull.Value ? dr["MySmartScreen"].ToString() : "";
                    int mySmartScreenId = listUsers.Columns.Contains("MySmartScreenID") && dr["MySmartScreenID"] != DBNull.Value ? SolverenCommon.ConvertToIntNullAsArg(dr["MySmartScreenID"].ToString(), -1) : -1;


                    // Built the same way as in the two-argument overload. Both places must change
                    // together if SolverenUser's constructor changes.
                    user = new SolverenUser(
                        SolverenCommon.ConvertToIntNullAsZero(dr["ID"].ToString()),
                        dr["UserName"].ToString(),
                        SolverenCommon.ConvertToIntNullAsZero(dr["Active"].ToString()),
                        SolverenCommon.ConvertToIntNullAsZero(dr["RolesID"].ToString()),
                        dr["Name"].ToString(),
                        dr["Email"].ToString(),
                        SolverenCommon.ConvertToIntNullAsZero(dr["IgnoreLock"].ToString()),
                        mySmartScreenId, mySmartScreen
                        , dr["CategoryCompany"].ToString()
                        , dr["CategoryDepartment"].ToString()
                        , dr["CategoryOther"].ToString()
                        );

                    if (SolverenCommon.ConvertToIntNullAsZero(dr["GroupType"].ToString()) == 0)
                    {
                        user.MemberOf.Add(dr["GroupName"].ToString(), SolverenCommon.ConvertToIntNullAsZero(dr["GroupID"].ToString()));
                    }
                    dicUsers.Add(user.UserName, user);
                }
            }

            // listUsers is then replaced with one row per user, whatever their groups. If this
            // query fails, listUsers is left as null.
            listUsers = SelectUserWhereClient(userName)?.Tables[0];
        }

        /// <summary>
        /// Writes back every user in dicUsers according to its Status: "d" deletes, "c" creates and
        /// then fetches the new ID, and "u" updates. Any other value writes nothing for the user
        /// itself. Groups are rewritten afterwards when StatusGroups is "u", the user is not being
        /// deleted and has a usable ID. The methods called here swallow their own errors, so one
        /// failed user does not stop the loop. Status flags are not reset here.
        /// </summary>
        public static void SaveUsersToDb(string clientUserName, Dictionary<string, SolverenUser> dicUsers)
        {
            // One table is reused for every user. Its single int column ID is the shape sent as
            // the structured @GroupList parameter.
            DataTable dtGroups = new DataTable("GroupList");
            dtGroups.Columns.Add("ID", typeof(int));

            foreach (KeyValuePair<string, SolverenUser> kvp in dicUsers)
            {
                SolverenUser user = kvp.Value;
                if (user.Status == "d")
                {
                    // The deletion is sent with the client's name, not the deleted user's own
                    // UserName.
                    DeleteUser(clientUserName, user.ID, user.RoleID);
                }
                else if (user.Status == "c")
                {
                    // An empty string goes in as the AspNetUserID. The password hash comes from
                    // user.passwordHash().
                    AddUserToClient(clientUserName, user.UserName, "", user.Name, user.RoleID, user.Email, user.Active, user.passwordHash(), user.IgnoreLock, user.MySmartScreenID, user.CategoryCompany, user.CategoryDepartment, user.CategoryOther);

                    // Because AddUserToClient logs and swallows its errors, a failed insert only
                    // shows up here. In that case the lookup by UserName does not return exactly
                    // one row.
                    DataSet ds = GetUserData(user.UserName);
                    if (ds != null && ds.Tables[0].Rows.Count == 1)
                    {
                        // The ID column must hold an int. Any other type throws
                        // InvalidCastException here, and this method does not catch it.
                        user.ID = (int)ds.Tables[0].Rows[0]["ID"];
                    }
                    else
                    {
                        // -1 marks a user whose new ID could not be found. The group step below is
                        // skipped for that user.
                        user.ID = -1;
                    }
                }
                else if (user.Status == "u")
                {
                    // Unlike the delete and create calls, the update passes the user's own
                    // UserName, not clientUserName.
                    UpdateUser(user.UserName, user.ID, user.Name, user.RoleID, user.Email, user.Active, user.passwordHash(), user.IgnoreLock, user.MySmartScreenID, user.CategoryCompany, user.CategoryDepartment, user.CategoryOther);
                }
                // Example: a new user whose ID lookup gave -1, or a user marked "d", is skipped
                // even when StatusGroups is "u".
                if (user.StatusGroups == "u" && user.Status != "d" && user.ID != -1)
                {
                    // The table is shared across iterations. Without this Clear, the previous
                    // user's group IDs would be sent along with this user's.
                    dtGroups.Rows.Clear();
                    // Only the group IDs are sent; the group names in MemberOf are not. An empty
                    // MemberOf sends an empty table.
                    foreach (int groupId in user.MemberOf.Values)
                    {
                        DataRow dr = dtGroups.NewRow();
                        dr["ID"] = groupId;
                        dtGroups.Rows.Add(dr);
                    }
                    // The client's name goes in as @UserName, and the user's ID goes in as
                    // @UserClientID.
                    DeleteAndAddGroupsForUser(clientUserName, dtGroups, user.ID);
                }
            }
        }

        /// <summary>
        /// Returns the raw result of SOLVEREN_uspGetUser. Any failure is logged and gives null, so
        /// callers must check for null before reading Tables[0].
        /// </summary>
        public static DataSet GetUserData(string userName)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspGetUser",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                // The parameter is declared as VarChar(256), matching the other user-name
                // parameters in this class.
                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters["@UserName"].Value = userName;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // Fill opens the closed connection and closes it again after reading, so no
                // explicit Open is needed here.
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                // The null-conditional guards the case where the exception came from the
                // SqlConnection constructor itself, before the variable was assigned.
                TraceInfo.DebugTraceInfo("Error in getUser! ConnectionTimeout= " + sqlConnection?.ConnectionTimeout + ". " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Returns a SolverenDbUser only when the lookup gives exactly one row and the user counts
        /// as active. A failed query, no row, or more than one row all give null.
        /// </summary>
        public static SolverenDbUser GetUser(string userName)
        {
            DataSet ds = GetUserData(userName);
            if (ds != null && ds.Tables[0].Rows.Count == 1)
            {
                // A NULL Active becomes 0. 0 is not 1 and cannot be read as a date in the branch
                // below, so such a user gets null. A non-NULL value must be an int, or the cast
                // throws.
                int active = ds.Tables[0].Rows[0]["Active"] == DBNull.Value ? 0 : (int)ds.Tables[0].Rows[0]["Active"];
                if (active == 1)
                {
                    return new SolverenDbUser(ds);
                }
                else
                {
                    // A value other than 1 is read as an end date written as digits in
                    // SolverenUser.ActiveEndDateFormat. The user stays valid through that whole
                    // day, since the comparison is with Today and uses <=. A value that does not
                    // parse in that format gives null.
                    if (DateTime.TryParseExact(active.ToString(), SolverenUser.ActiveEndDateFormat, CultureInfo.InvariantCulture,
                              DateTimeStyles.None, out DateTime dt) && DateTime.Today <= dt)
                    {
                        return new SolverenDbUser(ds);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the raw DataSet, or null after a logged failure. ReadUsersFromDb's ref overload
        /// takes its per-user table from the first table of this result.
        /// </summary>
        public static DataSet SelectUserWhereClient(string userName)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            DataSet ds = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSelectUserWhereClient",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters["@UserName"].Value = userName;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                ds = new DataSet();
                // Fill manages opening and closing the connection. The finally block only
                // disposes.
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectUserWhereClient! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Use this method (instead of SelectUserWhereClient) if you
        /// need users to be present in case the smartscreen is set to not show
        /// inactive users. (Example: Web > Rules > Connections)
        /// </summary>
        public static DataSet SelectUserWhereClientForWeb(string userName)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            DataSet ds = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSelectUserWhereClientForWeb",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters["@UserName"].Value = userName;
                // Built and filled the same way as SelectUserWhereClient; only the procedure name
                // differs.
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectUserWhereClient! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }


        /// <summary>
        /// This result feeds ReadUsersFromDb. Its first table must have UserName, GroupType,
        /// GroupName, GroupID, ID, Active, RolesID, Name, Email, IgnoreLock and the three Category
        /// columns. MySmartScreen and MySmartScreenID are optional. Indexing a missing required
        /// column throws ArgumentException in the reader.
        /// </summary>
        public static DataSet SelectUserWithGroupWhereClient(string userName)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            DataSet ds = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSelectUserWithGroupWhereClient",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters["@UserName"].Value = userName;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectUserWithGroupWhereClient! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Both the client's user name and the group ID are passed to the procedure. Returns null
        /// after a logged failure.
        /// </summary>
        public static DataSet SelectUserWhereClientAndInGroup(string userName, int groupId)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            DataSet ds = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSelectUserWhereClientAndInGroup",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.Int));
                sqlCommand.Parameters["@UserName"].Value = userName;
                // The group ID is sent as given. No check is made here that it belongs to the
                // client.
                sqlCommand.Parameters["@GroupID"].Value = groupId;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectUserWhereClientAndInGroup! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Same shape as SelectUserWhereClientAndInGroup, calling
        /// SOLVEREN_uspSelectUserWhereClientAndNotInGroup instead.
        /// </summary>
        public static DataSet SelectUserWhereClientAndNotInGroup(string userName, int groupId)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            DataSet ds = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSelectUserWhereClientAndNotInGroup",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.Int));
                sqlCommand.Parameters["@UserName"].Value = userName;
                sqlCommand.Parameters["@GroupID"].Value = groupId;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectUserWhereClientAndInGroup! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Inserts one user for the client through SOLVEREN_uspAddUserToClient. It returns nothing,
        /// and errors are only logged. A caller that needs the new ID must query for it afterwards,
        /// as SaveUsersToDb does through GetUserData.
        /// </summary>
        public static void AddUserToClient(string clientUserName, string userName, string aspNetUserID, string name,
            int rolesID, string email, int Active, string passwordHash, int iIgnoreLock, int mySmartScreenID, string CategoryCompany = null,
            string CategoryDepartment = null, string CategoryOther = null)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspAddUserToClient",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@ClientUserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@AspNetUserID", SqlDbType.VarChar, 128));
                sqlCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@RolesID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@Email", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@Active", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@PasswordHash", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@IgnoreLock", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@MySmartScreenID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@CategoryCompany", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@CategoryDepartment", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@CategoryOther", SqlDbType.VarChar, 256));

                sqlCommand.Parameters["@ClientUserName"].Value = clientUserName;
                sqlCommand.Parameters["@UserName"].Value = userName;
                sqlCommand.Parameters["@AspNetUserID"].Value = aspNetUserID;
                sqlCommand.Parameters["@Name"].Value = name;
                sqlCommand.Parameters["@RolesID"].Value = rolesID;
                sqlCommand.Parameters["@Email"].Value = email;
                sqlCommand.Parameters["@Active"].Value = Active;
                sqlCommand.Parameters["@PasswordHash"].Value = passwordHash;
                sqlCommand.Parameters["@IgnoreLock"].Value = iIgnoreLock;
                // -1 is the "no smart screen" value produced by ReadUsersFromDb. It is sent as a
                // database NULL, so it is never stored as -1.
                if (mySmartScreenID == -1)
                {
                    sqlCommand.Parameters["@MySmartScreenID"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@MySmartScreenID"].Value = mySmartScreenID;
                }
                // A null category is sent as a database NULL. The other string arguments are sent
                // as given, without this conversion.
                if (CategoryCompany == null)
                {
                    sqlCommand.Parameters["@CategoryCompany"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@CategoryCompany"].Value = CategoryCompany;
                }
                if (CategoryDepartment == null)
                {
                    sqlCommand.Parameters["@CategoryDepartment"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@CategoryDepartment"].Value = CategoryDepartment;
                }
                if (CategoryOther == null)
                {
                    sqlCommand.Parameters["@CategoryOther"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@CategoryOther"].Value = CategoryOther;
                }
                // ExecuteNonQuery needs an open connection, unlike Fill. If it throws, Close is
                // skipped, and the Dispose in finally releases the connection.
                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller gets no signal that the insert
                // failed.
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in AddUserToClient! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Updates one user by ID through SOLVEREN_uspUserClient, the same procedure DeleteUser
        /// calls. It sends the full set of user fields. Errors are logged and swallowed.
        /// </summary>
        public static void UpdateUser(string userName, int id, string name, int rolesID, string email, int Active, string passwordHash, int iIgnoreLock, int mySmartScreenID, string CategoryCompany = null,
            string CategoryDepartment = null, string CategoryOther = null)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspUserClient",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                sqlCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@RolesID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@Email", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@Active", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@PasswordHash", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@IgnoreLock", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@MySmartScreenID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@CategoryCompany", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@CategoryDepartment", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@CategoryOther", SqlDbType.VarChar, 256));

                sqlCommand.Parameters["@UserName"].Value = userName;
                // The value is fixed at "u" here, while DeleteUser sends "d" to the same
                // procedure.
                sqlCommand.Parameters["@CRUDstatus"].Value = "u";
                sqlCommand.Parameters["@ID"].Value = id;
                sqlCommand.Parameters["@Name"].Value = name;
                sqlCommand.Parameters["@RolesID"].Value = rolesID;
                sqlCommand.Parameters["@Email"].Value = email;
                sqlCommand.Parameters["@Active"].Value = Active;
                sqlCommand.Parameters["@PasswordHash"].Value = passwordHash;
                sqlCommand.Parameters["@IgnoreLock"].Value = iIgnoreLock;
                // The -1 and null-category handling below matches AddUserToClient, so a user read
                // and saved unchanged keeps its NULLs.
                if (mySmartScreenID == -1)
                {
                    sqlCommand.Parameters["@MySmartScreenID"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@MySmartScreenID"].Value = mySmartScreenID;
                }
                if (CategoryCompany == null)
                {
                    sqlCommand.Parameters["@CategoryCompany"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@CategoryCompany"].Value = CategoryCompany;
                }
                if (CategoryDepartment == null)
                {
                    sqlCommand.Parameters["@CategoryDepartment"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@CategoryDepartment"].Value = CategoryDepartment;
                }
                if (CategoryOther == null)
                {
                    sqlCommand.Parameters["@CategoryOther"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@CategoryOther"].Value = CategoryOther;
                }

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in UpdateUser! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Sends only the user name, ID and hash to SOLVEREN_uspUserClientUpdatePassword. The hash
        /// is passed exactly as received; nothing is hashed in this method. Failures are logged,
        /// and the caller gets no result.
        /// </summary>
        public static void UpdateUserPassword(string userName, int id, string passwordHash)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspUserClientUpdatePassword",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@PasswordHash", SqlDbType.VarChar, 256));

                sqlCommand.Parameters["@UserName"].Value = userName;
                sqlCommand.Parameters["@ID"].Value = id;
                sqlCommand.Parameters["@PasswordHash"].Value = passwordHash;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in UpdateUser! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Calls SOLVEREN_uspUserClient with only four parameters. The name, email, flags and
        /// categories that UpdateUser sends are left out.
        /// </summary>
        public static void DeleteUser(string userName, int id, int rolesId)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspUserClient",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                sqlCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCommand.Parameters.Add(new SqlParameter("@RolesID", SqlDbType.Int));


                sqlCommand.Parameters["@UserName"].Value = userName;
                // "d" selects the delete branch of SOLVEREN_uspUserClient.
                sqlCommand.Parameters["@CRUDstatus"].Value = "d";
                sqlCommand.Parameters["@ID"].Value = id;
                // The role ID is sent along with the user ID.
                sqlCommand.Parameters["@RolesID"].Value = rolesId;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in DeleteUser! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Sends the user's complete group list in one structured parameter to
        /// SOLVEREN_uspDeleteAndAddGroupsForUser. dtGroups needs a single int column named ID,
        /// which is how SaveUsersToDb builds it.
        /// </summary>
        public static void DeleteAndAddGroupsForUser(string userName, DataTable dtGroups, int userClientId)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspDeleteAndAddGroupsForUser",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@GroupList", SqlDbType.Structured));
                sqlCommand.Parameters.Add(new SqlParameter("@UserClientID", SqlDbType.Int));

                sqlCommand.Parameters["@UserName"].Value = userName;
                // A DataTable given to a Structured parameter is sent as a table-valued parameter,
                // one row per group ID.
                sqlCommand.Parameters["@GroupList"].Value = dtGroups;
                sqlCommand.Parameters["@UserClientID"].Value = userClientId;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in DeleteAndAddGroupsForUser! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Replaces the groups of one document, object or info set (the procedure's idParameter) with the groups given, in
        /// one table-valued parameter, over the connection string given. Errors are logged and swallowed.
        /// </summary>
        public static void DeleteAndAddGroups(string connectionString, string procedure, string userName, string idParameter, int id, IEnumerable<int> groupIds)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                // The caller's connection string is used, not connstring. This works even if
                // connstring has not been set.
                sqlConnection = new SqlConnection(connectionString);
                // The procedure name comes from the caller. It must accept @UserName, @GroupList
                // and the parameter named by idParameter.
                sqlCommand = new SqlCommand(procedure, sqlConnection) { CommandType = CommandType.StoredProcedure };

                DataTable groups = new DataTable("GroupList");
                groups.Columns.Add("ID", typeof(int));
                foreach (int groupId in groupIds)
                {
                    // Rows.Add with one value fills the single ID column. Duplicate IDs in
                    // groupIds are sent twice, and an empty sequence sends an empty table.
                    groups.Rows.Add(groupId);
                }
                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256)).Value = userName;
                sqlCommand.Parameters.Add(new SqlParameter("@GroupList", SqlDbType.Structured)).Value = groups;
                // idParameter is used as the full parameter name, so the caller must include the
                // leading "@".
                sqlCommand.Parameters.Add(new SqlParameter(idParameter, SqlDbType.Int)).Value = id;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                // The procedure name is part of the log text, because this one method serves
                // several procedures.
                TraceInfo.DebugTraceInfo("Error in " + procedure + "! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// The client's groups (ID, Name, Description, GroupType). Errors are logged and give null.
        /// </summary>
        public static DataSet SelectGroupWhereClient(string userName)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSelectGroupWhereClient",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters["@UserName"].Value = userName;
                DataSet ds = new DataSet();
                // The adapter is used only for this one Fill, which opens and closes the
                // connection itself.
                new SqlDataAdapter(sqlCommand).Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SelectGroupWhereClient! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Creates ("c"), renames ("u") or deletes ("d", with its memberships and permissions) one group of the client
        /// through SOLVEREN_uspGroup. Returns the group's ID, or 0 on any error, which is logged.
        /// </summary>
        public static int SaveGroup(string userName, string mode, int id, string name, string description)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspGroup",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                // A parameter with Direction ReturnValue receives the procedure's RETURN value.
                // Its name here does not need to match anything in the procedure.
                SqlParameter returnParameter = sqlCommand.Parameters.Add("RetVal", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;
                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256)).Value = userName;
                sqlCommand.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1)).Value = mode;
                sqlCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)).Value = id;
                // A null name or description is sent as a database NULL. This lets a delete call
                // pass null for both.
                sqlCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 256)).Value = (object)name ?? DBNull.Value;
                sqlCommand.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256)).Value = (object)description ?? DBNull.Value;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
                // The return value is only filled in after ExecuteNonQuery has finished. Example:
                // a "c" call that raises an error goes to the catch block and returns 0 instead.
                return (int)returnParameter.Value;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in SaveGroup! " + ex);
                return 0;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Stores one user-name and password pair for a named connection and user through
        /// SOLVEREN_uspSetConnectionUserCredentials. Both values are sent exactly as received.
        /// Errors are logged and swallowed, so the caller cannot tell if the store failed.
        /// </summary>
        public static void SetConnectionUserCredentials(string userName, string connectionName,
                                                        string usernameCredential, string passwordCredential)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspSetConnectionUserCredentials",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@ConnectionName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@UserNameCredential", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@PasswordCredential", SqlDbType.VarChar, 256));

                sqlCommand.Parameters["@UserName"].Value = userName;
                sqlCommand.Parameters["@ConnectionName"].Value = connectionName;
                sqlCommand.Parameters["@UserNameCredential"].Value = usernameCredential;
                sqlCommand.Parameters["@PasswordCredential"].Value = passwordCredential;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in DeleteAndAddGroupsForUser! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// Returns the raw result of SOLVEREN_uspGetUsersForConnection for one connection name and
        /// user ID, or null after a logged failure.
        /// </summary>
        public static DataSet GetUsersWithStoredPassword(string connectionName, int userClientId)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspGetUsersForConnection",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@ConnectionName", SqlDbType.VarChar, 256));
                sqlCommand.Parameters.Add(new SqlParameter("@UserClientID", SqlDbType.Int));

                sqlCommand.Parameters["@ConnectionName"].Value = connectionName;
                sqlCommand.Parameters["@UserClientID"].Value = userClientId;

                // The connection is opened before Fill. Fill leaves an already-open connection
                // open, so it is closed explicitly afterwards. If Fill throws, Dispose in finally
                // closes it.
                sqlConnection.Open();
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);
                sqlConnection.Close();

                return ds;
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in DeleteAndAddGroupsForUser! " + ex);
                return null;
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }

        /// <summary>
        /// The ID arrives as a string and is sent as VarChar(256), not as an int like the user IDs
        /// elsewhere in this class. Errors are logged and swallowed.
        /// </summary>
        public static void DeleteUserPassword(string id)
        {
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            try
            {
                sqlConnection = new SqlConnection(connstring);
                sqlCommand = new SqlCommand
                {
                    CommandText = "SOLVEREN_uspDeleteUserPassword",
                    CommandType = CommandType.StoredProcedure,
                    Connection = sqlConnection
                };

                sqlCommand.Parameters.Add(new SqlParameter("@Id", SqlDbType.VarChar, 256));
                sqlCommand.Parameters["@Id"].Value = id;

                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LanteNor.Classes.TraceInfo.DebugTraceInfo("Error in DeleteUserPassword! " + ex);
            }
            finally
            {
                sqlConnection?.Dispose();
                sqlCommand?.Dispose();
            }
        }
        #endregion
    }
}
