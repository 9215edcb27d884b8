/*
 * Runs SQL Server queries and stored procedures through ADO.NET SqlClient and returns DataTables
 * or DataSets. It also reads result and procedure metadata and fills the inherited DbSchema
 * DataSet with the column layouts of tables or views. Each operation builds its own SqlConnection
 * from Connectionstring and disposes it, so calls share no connection. The state that does outlive
 * a call is DbSchema, which the schema loaders reset and refill, and realerror, which
 * Con_InfoMessage writes while getDbData(bool) runs. getDbData(bool) picks its path from the Query
 * text: a plain SQL command, a LantaLio procedure built from derived metadata, or another
 * procedure whose arguments are either "@name=value" pairs or positional values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace LanteNor.Classes
{
    public class SolverenConnectionMssql : SolverenConnection
    {

        readonly SqlDataAdapter SimpleDataAdapter = new SqlDataAdapter();

        /// <summary>
        /// Sets the bracket quote characters the inherited name-building code uses and gives
        /// DbSchema an empty DataSet, so the schema loaders can call Reset on it without a null
        /// check.
        /// </summary>
        public SolverenConnectionMssql()
        {
            ConnectionType = CONN_TYPE_MSSQL;
            DbSchema = new DataSet();
            LeftIdentifier = "[";
            RightIdentifier = "]";
        }

        /// <summary>
        /// The WHERE clause is always false, so a Fill with this text returns no rows but still
        /// gives the adapter the full column layout; GetTables relies on this to give each
        /// DataTable its columns.
        /// </summary>
        public static string GetSelectStatement(DataTable table)
        {
            return "SELECT * from " + GetFullTableName(table) + " where 1=0";
        }

        /// <summary>
        /// The using block disposes the connection even when the statement throws; the affected-row
        /// count from ExecuteNonQuery is discarded.
        /// </summary>
        public override void ExecuteNonQuery(string query)
        {
            using (SqlConnection conn = new SqlConnection(Connectionstring))
            {
                conn.Open();
                new SqlCommand(query, conn).ExecuteNonQuery();
                conn.Close();
            }
        }
        /// <summary>
        /// Holds the last error-level server message that Con_InfoMessage captured during
        /// getDbData(bool). It is cleared before each database call and raised as a plain Exception
        /// from that method's finally block when it is non-empty.
        /// </summary>
        string realerror = string.Empty;
        public override DataTable getDbData(bool log2TraceInfo)
        {
            SqlConnection conn = null;
            SqlCommand com = null;
            DataTable out_dt;
            var beginTime = DateTime.Now;
            // In test-no-data mode the method returns an empty table with nine int columns and
            // never opens a connection. The return comes before the try block, so no trace lines
            // are written and realerror is left as it was.
            if (TraceInfo.TestNoData())
            {
                out_dt = new DataTable("TestTable")
                {
                    Columns =
                    {
                        {"TestColum1", typeof(int)},
                        {"TestColum2", typeof(int)},
                        {"TestColum3", typeof(int)},
                        {"TestColum4", typeof(int)},
                        {"TestColum5", typeof(int)},
                        {"TestColum6", typeof(int)},
                        {"TestColum7", typeof(int)},
                        {"TestColum8", typeof(int)},
                        {"TestColum9", typeof(int)}
                    }
                };
                return out_dt;
            }

            realerror = string.Empty;
            try
            {
                if (log2TraceInfo)
                {
                    TraceInfo.DebugTraceInfo($"{nameof(SolverenConnectionMssql)}.{nameof(getDbData)}: Begin. DT={beginTime:O}.");
                }
                conn = new SqlConnection(Connectionstring);
                // With FireInfoMessageEventOnUserErrors set, SQL errors of severity 16 or lower
                // arrive through InfoMessage instead of as a SqlException, so the batch keeps
                // running and Con_InfoMessage stores the text in realerror for the finally block
                // to throw.
                conn.InfoMessage += Con_InfoMessage;
                conn.FireInfoMessageEventOnUserErrors = true;
                conn.Open();

                if (stdSql(Query))
                {
                    com = new SqlCommand
                    {
                        Connection = conn,
                        CommandTimeout = TimeOut,
                        CommandType = CommandType.Text,
                        CommandText = Query
                    };
                    // The text command always carries @EosUserVariable, valued from TraceInfo, so
                    // a query can refer to the current user without the caller binding anything.
                    com.Parameters.Add(new SqlParameter("@EosUserVariable", SqlDbType.NVarChar));
                    com.Parameters["@EosUserVariable"].Value = TraceInfo.GetEosUserVariable();
                    SqlDataAdapter tadapter = new SqlDataAdapter(com);
                    out_dt = new DataTable();
                    tadapter.Fill(out_dt);
                }
                else
                {
                    if (IsLantaLioProcedure())
                    {
                        // Element 0 of the split is the procedure name and the remaining elements
                        // are argument strings; SetProcedureParameters reads them from index 1 on.
                        var query = LantaLioImportHelper.SplitQueryWithProcedure(Query);
                        // The parameter list is derived on a separate connection before this
                        // command is built, so the server's metadata decides the names and types
                        // that are bound.
                        var schema = getImportProcedureSchema(query[0]);
                        using (com = new SqlCommand(query[0], conn))
                        {
                            com.CommandType = CommandType.StoredProcedure;
                            com.CommandTimeout = TimeOut;
                            // add EosUserVariable
                            SetProcedureParameters(schema, com, query);
                            // @Type is assigned after SetProcedureParameters, so it overrides any
                            // positional value bound to that name; the name indexer throws if the
                            // procedure has no @Type parameter.
                            com.Parameters["@Type"].Value = 101;
                            SqlDataAdapter tadapter = new SqlDataAdapter(com);
                            out_dt = new DataTable();
                            tadapter.Fill(out_dt);
                        }
                    }
                    else
                    {
                        var procedureParams = LantaLioImportHelper.SplitQueryWithProcedure(Query);
                        var procedureName = procedureParams[0];
                        procedureParams = procedureParams.Skip(1).ToArray();
                        using (com = new SqlCommand(procedureName, conn))
                        {
                            com.CommandTimeout = TimeOut;
                            com.CommandType = CommandType.StoredProcedure;
                            // The first pass stores every non-blank piece, split at its first '='
                            // only, so "@f=a=b" becomes ["@f", "a=b"]. A single piece without '@'
                            // switches the whole call to positional binding: "@a=1, @b='x'" stays
                            // named, while "1, 'x'" or "@a=1, 2" becomes positional.
                            var sqlStyleParameters = true;
                            var paramInParam = new List<string[]>();
                            foreach (var param in procedureParams)
                            {
                                foreach (var parameter in SolverenCore.SplitStringIgnoreQuotes(param))
                                {
                                    if (parameter.Trim() != "")
                                    {
                                        paramInParam.Add(parameter.Split(new[] { '=' }, 2));
                                        if (parameter.IndexOf("@") == -1)
                                        {
                                            sqlStyleParameters = false;
                                        }
                                    }
                                }
                            }
                            if (sqlStyleParameters)
                            {
                                // In named mode the return value parameter is added explicitly,
                                // because the collection is built by hand here rather than derived
                                // from the server.
                                var sp = new SqlParameter("@ReturnValue", SqlDbType.Int);
                                sp.Direction = ParameterDirection.ReturnValue;
                                com.Parameters.Add(sp);
                                foreach (var param in procedureParams)
                                {
                                    foreach (var parameter in SolverenCore.SplitStringIgnoreQuotes(param))
                                    {
                                        // Pieces that have an '@' but no '=' are skipped in named
                                        // mode, so they bind nothing.
                                        if (parameter.IndexOf("@") != -1 && parameter.IndexOf("=") != -1)
                                        {
                                            var column = parameter.Split(new[] { '=' }, 2);
                                            // The two special names get the current user variable
                                            // and a comma separator whatever value the query
                                            // supplied for them.
                                            if (column[0].Trim().ToUpper() == "@EOSUSERVARIABLE")
                                            {
                                                com.Parameters.Add(new SqlParameter("@EosUserVariable", SqlDbType.NVarChar));
                                                com.Parameters["@EosUserVariable"].Value = TraceInfo.GetEosUserVariable();
                                            }
                                            else if (column[0].Trim().ToUpper() == "@EOSFS")
                                            {
                                                com.Parameters.Add(new SqlParameter("@EosFs", SqlDbType.NVarChar));
                                                com.Parameters["@EosFs"].Value = ",";
                                            }
                                            else
                                            {
                                                // The value is trimmed and has its outer single
                                                // quotes stripped, then it is passed as a string, so
                                                // SqlClient infers an NVarChar parameter and the
                                                // server converts it to the declared type.
                                                com.Parameters.Add(new SqlParameter(column[0].Trim(), column[1].Trim().Trim('\'')));
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // DeriveParameters fills the collection from server metadata with
                                // the return value at index 0, so the loop starts at 1 and pairs
                                // parameter i with supplied piece i-1. For a procedure (@x int, @y
                                // varchar) and the text "5, 'a'", @x gets "5" converted for Int
                                // and @y gets the second piece. Special parameters still take up a
                                // position, and a shorter supplied list makes paramInParam[i-1]
                                // throw.
                                SqlCommandBuilder.DeriveParameters(com);
                                for (int i = 1; i < com.Parameters.Count; i++)
                                {
                                    if (com.Parameters[i].ParameterName.ToUpper() == "@EOSUSERVARIABLE")
                                    {
                                        com.Parameters["@EosUserVariable"].Value = TraceInfo.GetEosUserVariable();
                                    }
                                    else if (com.Parameters[i].ParameterName.ToUpper() == "@EOSFS")
                                    {
                                        com.Parameters[i].Value = ",";
                                    }
                                    else
                                    {
                                        // The last element of the split is used, so a piece like
                                        // "@x=5" and a bare "5" both give "5".
                                        var parameter = paramInParam[i - 1];
                                        com.Parameters[i].Value = SqlHelper.ReturnCorrectedSqlValue(
                                            parameter[parameter.Count() - 1], com.Parameters[i].SqlDbType);
                                    }
                                }
                            }
                            var tadapter = new SqlDataAdapter(com);
                            out_dt = new DataTable();
                            tadapter.Fill(out_dt);
                        }
                    }
                }
                conn.Close();
                return out_dt;
            }
            catch (SqlException sqlEx)
            {
                // Both catch blocks only trace when asked to and then rethrow with the original
                // stack; the finally block still disposes and may raise realerror.
                if (log2TraceInfo)
                {
                    TraceInfo.DebugTraceInfo("Error in getDbData! " + sqlEx);
                }
                throw;
            }
            catch (Exception ex)
            {
                if (log2TraceInfo)
                {
                    TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                }
                throw;
            }
            finally
            {
                // The connection and command are disposed here on every path, including the early
                // exceptions thrown before the command exists.
                conn?.Dispose();
                com?.Dispose();
                if (log2TraceInfo)
                {
                    var endTime = DateTime.Now;
                    TraceInfo.DebugTraceInfo($"{nameof(SolverenConnectionMssql)}.{nameof(getDbData)}: End. DT={endTime:O}. Elapsed={endTime - beginTime:c}.");
                }

                // A captured server error is thrown even after a successful fill, which discards
                // the table about to be returned. It also replaces any exception that is already
                // propagating out of the try block.
                if (realerror != "")
                {
                    throw (new Exception(realerror));
                }

            }
        }

        

        /// <summary>
        /// Scans each message in the event. Once a message above class 10 has been seen,
        /// isErrorMessage stays true, so that message and every later one in the same event go to
        /// realerror instead of the trace. For classes 0, 16, 0 the first is traced, and realerror
        /// ends up holding the third message.
        /// </summary>
        private void Con_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            bool isErrorMessage = false;
            byte severity = 0;
            foreach (SqlError err in e.Errors)
            {

                isErrorMessage = isErrorMessage || (err.Class > 10);
                severity = Math.Max(severity,err.Class);
                
                if (isErrorMessage)
                {
                    realerror = err.Message;
                }
                else
                {
                    TraceInfo.DebugTraceInfo(err.Message);
                }
            }

        }

        /// <summary>
        /// Fill opens and closes the still-closed connection itself, and each result set of a
        /// multi-statement query becomes its own table. Unlike the DataTable overload, this one
        /// binds no user variable, registers no info-message handler and always traces errors.
        /// </summary>
        public override DataSet getDbData()
        {
            SqlConnection conn = null;
            SqlCommand com = null;
            DataSet outDS = null;
            try
            {
                conn = new SqlConnection(Connectionstring);
                com = new SqlCommand
                {
                    Connection = conn,
                    CommandTimeout = TimeOut,
                    CommandType = CommandType.Text,
                    CommandText = Query
                };
                SqlDataAdapter tadapter = new SqlDataAdapter(com);
                outDS = new DataSet();
                tadapter.Fill(outDS);
            }
            catch (SqlException sqlEx)
            {
                TraceInfo.DebugTraceInfo("Error in getDbData! " + sqlEx);
                throw;
            }
            catch (Exception ex)
            {
                TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                throw;
            }
            finally
            {
                conn?.Dispose();
                com?.Dispose();
            }
            return outDS;
        }

        /// <summary>
        /// SchemaOnly with KeyInfo returns column metadata, including key columns, without reading
        /// any rows of Query's result.
        /// </summary>
        public override DataTable getDbSchema()
        {
            using var connection = new SqlConnection();
            connection.ConnectionString = Connectionstring;
            connection.Open();
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandText = Query;
            var result = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo).GetSchemaTable();
            connection.Close();
            return result;
        }


        public override List<Tuple<string, SqlDbType>> getImportProcedureSchema(string procedureName)
        {
            var out_list = new List<Tuple<string, SqlDbType>>();
            using var conn = new SqlConnection(Connectionstring);
            using var com = new SqlCommand(procedureName, conn) { CommandType = CommandType.StoredProcedure }; ;
            conn.Open();
            SqlCommandBuilder.DeriveParameters(com);
            foreach (SqlParameter val in com.Parameters)
            {
                out_list.Add(new Tuple<string, SqlDbType>(val.ParameterName, val.SqlDbType));
            }
            return out_list;
        }


        /// <summary>
        /// includeColumns is not used; this always loads base tables with their columns into
        /// DbSchema.
        /// </summary>
        public override void GetSimpleTableSchema(bool includeColumns = true)
        {
            GetSimpleSchema();
        }

        /// <summary>
        /// Rebuilds DbSchema from the Columns collection, keeping only columns that belong to base
        /// tables. Constraints are turned off before the tables are added.
        /// </summary>
        private void GetSimpleSchema()
        {
            DbSchema.Reset();
            DbSchema.EnforceConstraints = false;
            using (SqlConnection connection = new SqlConnection(Connectionstring))
            {
                connection.Open();
                // In the restriction array the first slot is the catalog, and null means no
                // restriction there, so only the schema filter applies.
                var tables = string.IsNullOrEmpty(DefaultSchema) ? connection.GetSchema("Tables") : connection.GetSchema("Tables", new[] { null, DefaultSchema });
                var columns = string.IsNullOrEmpty(DefaultSchema) ? connection.GetSchema("Columns") : connection.GetSchema("Columns", new[] { null, DefaultSchema });
                foreach (DataRow row in columns.Rows)
                {
                    // The key is "schema.table" when no DefaultSchema is set, so same-named tables
                    // in different schemas stay apart; otherwise it is the bare name. For example,
                    // dbo.Orders gives "dbo.Orders" or "Orders".
                    var table = (string.IsNullOrEmpty(DefaultSchema) ? row[TABLE_SCHEMA]?.ToString() + "." : "") + row[TABLE_NAME]?.ToString();
                    if (!DbSchema.Tables.Contains(table))
                    {
                        var tableType = "";
                        var tableSchema = "";
                        // This is a linear search of the table rows. Because non-base tables are
                        // never added, every column row of a view repeats this search before it is
                        // skipped.
                        foreach (DataRow tbl in tables.Rows)
                        {
                            if (table == (string.IsNullOrEmpty(DefaultSchema) ? tbl[TABLE_SCHEMA]?.ToString() + "." : "") + tbl[TABLE_NAME]?.ToString())
                            {
                                tableType = (string)tbl[TABLE_TYPE];
                                tableSchema = (string)tbl[TABLE_SCHEMA];
                                break;
                            }
                        }
                        if (tableType != BASETABLE)
                        {
                            continue;
                        }
                        var t = new DataTable(table);
                        t.ExtendedProperties[TABLE_TYPE] = tableType;
                        t.ExtendedProperties[TABLE_SCHEMA] = tableSchema;
                        DbSchema.Tables.Add(t);
                    }
                    // Columns are appended in the order the Columns collection returns them, with
                    // the server type name mapped to a .NET type by SqlHelper.
                    var column = new DataColumn(row[COLUMN_NAME].ToString());
                    Type type = SqlHelper.GetDotNetType(row[DATA_TYPE].ToString());
                    column.DataType = type;
                    DbSchema.Tables[table].Columns.Add(column);
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Mirrors GetSimpleSchema but keeps only views, using the same key naming; includeColumns
        /// is likewise not used.
        /// </summary>
        public override void GetSimpleViewSchema(bool includeColumns = true)
        {
            DbSchema.Reset();
            DbSchema.EnforceConstraints = false;
            using (SqlConnection connection = new SqlConnection(Connectionstring))
            {
                connection.Open();
                var tables = string.IsNullOrEmpty(DefaultSchema) ? connection.GetSchema("Tables") : connection.GetSchema("Tables", new[] { null, DefaultSchema });
                var columns = string.IsNullOrEmpty(DefaultSchema) ? connection.GetSchema("Columns") : connection.GetSchema("Columns", new[] { null, DefaultSchema });
                foreach (DataRow row in columns.Rows)
                {
                    var view = (string.IsNullOrEmpty(DefaultSchema) ? row[TABLE_SCHEMA]?.ToString() + "." : "") + row[TABLE_NAME]?.ToString();
                    if (!DbSchema.Tables.Contains(view))
                    {
                        var viewType = "";
                        var viewSchema = "";
                        foreach (DataRow tbl in tables.Rows)
                        {
                            if (view == (string.IsNullOrEmpty(DefaultSchema) ? tbl[TABLE_SCHEMA]?.ToString() + "." : "") + tbl[TABLE_NAME]?.ToString())
                            {
                                viewType = (string)tbl[TABLE_TYPE];
                                viewSchema = (string)tbl[TABLE_SCHEMA];
                                break;
                            }
                        }
                        if (viewType != VIEW)
                        {
                            continue;
                        }
                        var t = new DataTable(view);
                        t.ExtendedProperties[TABLE_TYPE] = viewType;
                        t.ExtendedProperties[TABLE_SCHEMA] = viewSchema;
                        DbSchema.Tables.Add(t);
                    }
                    var column = new DataColumn(row[COLUMN_NAME].ToString());
                    Type type = SqlHelper.GetDotNetType(row[DATA_TYPE].ToString());
                    column.DataType = type;
                    DbSchema.Tables[view].Columns.Add(column);
                }
                connection.Close();
            }
        }

        /// <summary>
        /// The public signature takes the schema first, while the private overload takes the table
        /// first, so the arguments are swapped on this call.
        /// </summary>
        public override DataTable GetColumnsSchema(string schema, string tableOrView)
        {
            using (SqlConnection connection = new SqlConnection(Connectionstring))
            {
                connection.Open();
                return GetColumnsSchema(connection, tableOrView, schema);
            }
        }

        /// <summary>
        /// Restriction slots are catalog, owner and table, and a null slot does not filter. Leaving
        /// only the table empty therefore returns every column of the given schema.
        /// </summary>
        private DataTable GetColumnsSchema(SqlConnection conn, string restrictTable = null, string restrictSchema = null)
        {
            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetColumnsSchema(" + restrictTable + ", " + restrictSchema + "): Begin");
            var tsBefore = System.DateTime.UtcNow;
            DataTable ret;
            if (string.IsNullOrEmpty(restrictSchema) && string.IsNullOrEmpty(restrictTable))
            {
                ret = conn.GetSchema("Columns");
            }
            else
            {
                string[] restrictions = { null, restrictSchema, restrictTable };
                ret = conn.GetSchema("Columns", restrictions);
            }

            var tsAfter = System.DateTime.UtcNow;
            TraceInfo.DebugTraceInfo( $"SolverenConnectionMsSql.GetColumnsSchema({restrictTable}, {restrictSchema})): {ret.Rows.Count} entries. Time elapsed: {(tsAfter-tsBefore):G}");
            return ret;
        }

        public override bool isValidConnection(bool testForServer, bool testOpenClose)
        {
            if (testForServer)
            {
                // A probe needs both a server and a port. If either is missing, the open/close
                // test is forced on, so a blank Port never counts as valid untested.
                if (!string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Port))
                {
                    if (!TestForServer(Server, SolverenCommon.ConvertToIntNullAsZero(Port)))
                    {
                        return false;
                    }
                }
                else
                {
                    testOpenClose = true;
                }
            }
            if (testOpenClose)
            {
                SqlConnection conn = null;
                try
                {
                    conn = new SqlConnection(Connectionstring);
                    conn.Open();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    // Any failure to open is traced and reported as false, not thrown, so callers
                    // get a plain validity flag.
                    TraceInfo.DebugTraceInfo($"{nameof(SolverenConnectionMssql)}.{nameof(isValidConnection)}: Exception during testOpenClose: {ex.GetType()}: {ex.Message}");
                    return false;
                } finally
                {
                    if (conn != null) conn.Dispose();
                }
            }
            return true;
        }

        public override void SetProcedureParameters(List<Tuple<string, SqlDbType>> paramsList, SqlCommand com, string[] paramStrings)
        {
            int i = 1;
            List<string> names = new List<string>();
            foreach (Tuple<string, SqlDbType> val in paramsList)
            {
                switch (val.Item1.ToUpper())
                {
                    case "@RETURN_VALUE":
                        SqlParameter sqlPrm = new SqlParameter(val.Item1, val.Item2)
                        {
                            Direction = ParameterDirection.ReturnValue
                        };
                        com.Parameters.Add(sqlPrm);
                        break;
                    case "@MESSAGE":
                        SqlParameter normalParam = new SqlParameter(val.Item1, "")
                        {
                            Direction = ParameterDirection.Output
                        };
                        // An output parameter of variable-length string type needs an explicit
                        // size; 500 caps the length of the message the procedure can return.
                        normalParam.Size = 500;
                        com.Parameters.Add(normalParam);
                        break;
                    case "@USERID":
                        com.Parameters.Add(new SqlParameter(val.Item1, TraceInfo.GetEosUserVariable()));
                        break;
                    default:
                        SqlParameter prm = new SqlParameter(val.Item1, val.Item2);
                        // Values keep their declared SqlDbType but are given as trimmed, unquoted
                        // strings; procedure parameters with no matching string get DBNull.
                        prm.Value = (i < paramStrings.Length) ? paramStrings[i].Trim().Trim('\'') : (object)DBNull.Value;
                        com.Parameters.Add(prm);
                        names.Add(val.Item1);
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds every base table and view of DefaultSchema to DbSchema, filling each with the
        /// no-row select so that only its columns are loaded. Two specific objects are skipped by
        /// name, and any object whose select fails is left out entirely.
        /// </summary>
        private void GetTables(SqlConnection conn)
        {
            var restrictions = new[] { null, DefaultSchema };
            var dataTable = conn.GetSchema("Tables", restrictions);
            foreach (DataRow row in dataTable.Rows)
            {
                var tableType = (string)row[TABLE_TYPE];
                if (tableType != BASETABLE && tableType != VIEW)
                {
                    continue;
                }
                var tableName = (string)row[TABLE_NAME];
                if (tableName == "trace_xe_action_map" || tableName == "trace_xe_event_map")
                {
                    continue;
                }
                var t = new DataTable(tableName);
                t.ExtendedProperties[TABLE_TYPE] = tableType;
                t.ExtendedProperties[TABLE_SCHEMA] = row[TABLE_SCHEMA];
                try
                {
                    var sel = GetSelectStatement(t);
                    var adapter = new SqlDataAdapter(sel, conn);
                    adapter.Fill(t);
                    DbSchema.Tables.Add(t);
                } catch
                {
                    // do not insert dummy objects
                    continue;
                }
            }
        }
        /// <summary>
        /// Returns the Tables collection filtered by type: showTables removes views, and false
        /// removes base tables. Rows are deleted from the end so the indices still to be visited do
        /// not shift, and AcceptChanges then removes the deleted rows for good.
        /// </summary>
        public override DataTable GetSolverenTableSchema(bool showTables)
        {
            using (SqlConnection connection = new SqlConnection(Connectionstring))
            {
                connection.Open();
                var tables = string.IsNullOrEmpty(DefaultSchema) ? connection.GetSchema("Tables") : connection.GetSchema("Tables", new[] { null, DefaultSchema });
                connection.Close();
                for (int i = tables.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow tbl = tables.Rows[i];
                    if (((tbl[TABLE_TYPE].ToString() == BASETABLE) && (!showTables)) || (showTables && (tbl[TABLE_TYPE].ToString() == VIEW)))
                    {
                        tbl.Delete();
                    }
                }
                tables.AcceptChanges();
                return tables;
            }
        }

        /// <summary>
        /// The schema prefix is added only when no DefaultSchema is set, which matches the key
        /// naming used by the schema loaders. The adapter opens the connection itself, and the
        /// count is parsed from its text form.
        /// </summary>
        public override int getTableSize(string schema, string tableName)
        {
            using (SqlConnection connection = new SqlConnection(Connectionstring))
            {
                var countQuery = "Select count(*) " +
                                "FROM " +
                                    (string.IsNullOrEmpty(DefaultSchema) ? QuoteName(schema) + "." : "") +
                                    QuoteName(tableName);

                var adapter = new SqlDataAdapter(new SqlCommand
                {
                    Connection = connection,
                    CommandTimeout = TimeOut,
                    CommandType = CommandType.Text,
                    CommandText = countQuery
                });

                DataTable dtCount = new DataTable();
                adapter.Fill(dtCount);
                return int.Parse(dtCount.Rows[0][0].ToString());
            }
        }

        /// <summary>
        /// Doubles any closing bracket so the name cannot end the quoted identifier early: "a]b"
        /// becomes "[a]]b]", and null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns every column visible to the connection, with no DefaultSchema restriction.
        /// </summary>
        public override DataTable GetSolverenColumnSchema()
        {
            using (SqlConnection connection = new SqlConnection(Connectionstring))
            {
                connection.Open();
                var columns = connection.GetSchema("Columns");
                connection.Close();
                return columns;
            }
        }

        public override DataTable getDbSchema(bool addExec)
        {
            using var connection = new SqlConnection();
            connection.ConnectionString = Connectionstring;
            connection.Open();
            SqlCommand cmd = connection.CreateCommand();
            // Query must be at least three characters long, or Substring throws. Text that already
            // starts with EXE, such as "exec" or "EXECUTE", is used unchanged; otherwise "myProc
            // @a=1" with addExec becomes "EXEC myProc @a=1".
            if (Query.Substring(0, 3).ToUpper() != "EXE")
            {
                cmd.CommandText = (addExec ? "EXEC " : "") + Query;
            }
            else
            {
                cmd.CommandText = Query;
            }
            var result = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo).GetSchemaTable();
            connection.Close();
            return result;
        }
    }
}
