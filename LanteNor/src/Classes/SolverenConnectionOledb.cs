/*
 * Serves a SolverenConnection over OLE DB: it checks that the database can be reached, runs the
 * configured Query into a DataTable or DataSet, reads result-set and catalog schema, counts rows
 * and executes statements. The methods that reach the database open their own OleDbConnection from
 * Connectionstring and dispose it before returning, so no connection stays open between calls. The
 * state they share is DbSchema, which GetSimpleTableSchema and GetSimpleViewSchema both reset and
 * refill, so only the latest call's result remains. The square brackets set in the constructor
 * quote names in getTableSize, and the import-procedure members throw NotSupportedException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace LanteNor.Classes
{
    public class SolverenConnectionOledb : SolverenConnection
    {
        private OleDbDataAdapter SimpleDataAdapter = new OleDbDataAdapter();

        public SolverenConnectionOledb()
        {
            // Tags the instance as OLE DB, gives it an empty DataSet for the schema methods to
            // fill, and sets the bracket quoting that count queries wrap around schema and table
            // names.
            this.ConnectionType = SolverenConnection.CONN_TYPE_OLEDB;
            this.DbSchema = new DataSet();

            this.LeftIdentifier = "[";
            this.RightIdentifier = "]";
        }

        /// <summary>
        /// Runs up to two checks in order: a server probe, then a real open and close. It returns
        /// true when neither check is asked for, or when the probe passes and no open test follows.
        /// </summary>
        public override bool isValidConnection(bool testForServer, bool testOpenClose)
        {
            if (testForServer)
            {
                if (!string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Port))
                {
                    // A probe that fails ends the check before any connection is opened.
                    if (!TestForServer(Server, SolverenCommon.ConvertToIntNullAsZero(Port)))
                    {
                        return false;
                    }
                }
                else
                {
                    // Without both a host and a port there is nothing to probe, so the real
                    // open/close test is forced instead. For example, testForServer true with
                    // Server "db1" and an empty Port skips the probe and still opens a connection.
                    testOpenClose = true;
                }
            }

            if (testOpenClose)
            {
                OleDbConnection Conn = null;
                // Any failure to build, open or close the connection is logged with its type and
                // message and turned into false rather than thrown.
                try
                {

                    Conn = new OleDbConnection(this.Connectionstring);
                    Conn.Open();
                    Conn.Close();
                }
                catch (Exception ex)
                {
                    TraceInfo.DebugTraceInfo(String.Format("SolverenConnectionOledb.isValidConnection: Exception during testOpenClose: {0}: {1}", ex.GetType(), ex.Message));

                    return false;
                }
                finally
                {
                    // Conn stays null when the constructor itself throws, for example on a
                    // malformed connection string, so disposal is skipped in that case.
                    if (Conn != null)
                    {
                        Conn.Dispose();
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Fills a single DataTable from Query. With log2TraceInfo set, it writes begin, error and
        /// end entries to the trace. Errors are rethrown to the caller, unlike the DataSet
        /// overload, which swallows them.
        /// </summary>
        public override DataTable getDbData(bool log2TraceInfo)
        {
            OleDbConnection Conn = null;
            OleDbCommand Cmd = null;
            DataTable DbData = null;
            DateTime begin = DateTime.Now;

            if (DbData == null)
            {
                try
                {
                    if (log2TraceInfo)
                    {
                        TraceInfo.DebugTraceInfo(String.Format("SolverenConnectionOledb.getDbData: Begin. DT={0:O}.", begin));
                    }


                    Conn = new OleDbConnection(this.Connectionstring);
                    Cmd = new OleDbCommand();
                    Cmd.Connection = Conn;
                    Cmd.CommandTimeout = this.TimeOut;

                    Cmd.CommandType = CommandType.Text;
                    Cmd.CommandText = this.Query;

                    // OLE DB binds text-command parameters by position, not by name, so this value
                    // goes to the first placeholder in Query whatever name it is given here.
                    Cmd.Parameters.Add(new OleDbParameter("@EosUserVariable", System.Data.OleDb.OleDbType.VarWChar));
                    Cmd.Parameters["@EosUserVariable"].Value = TraceInfo.GetEosUserVariable();

                    OleDbDataAdapter SQLDA = new OleDbDataAdapter(Cmd);
                    DbData = new DataTable();
                    // Fill opens the closed connection itself and closes it again when it is done,
                    // so no explicit Open is needed.
                    SQLDA.Fill(DbData);
                }
                catch (OleDbException ex)
                {
                    if (log2TraceInfo)
                    {
                        TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                    }
                    // The bare throw keeps the original exception and stack trace; the finally
                    // block still disposes and logs the end entry first.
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
                    if (Conn != null)
                    {
                        Conn.Dispose();
                    }
                    if (Cmd != null)
                    {
                        Cmd.Dispose();
                    }

                    if (log2TraceInfo)
                    {
                        DateTime end = DateTime.Now;
                        // The "c" format prints the elapsed TimeSpan as, for example,
                        // 00:00:01.2500000 for one and a quarter seconds.
                        TraceInfo.DebugTraceInfo(String.Format("SolverenConnectionOledb.getDbData: End. DT={0:O}. Elapsed={1:c}.", end, end - begin));

                    }
                }
            }
            return DbData;
        }

        /// <summary>
        /// Fills a DataSet from Query, one table per result set the provider returns, and binds no
        /// parameter. Exceptions are always logged and then swallowed, so a caller can't tell
        /// failure from success by exception alone.
        /// </summary>
        public override DataSet getDbData()
        {
            OleDbConnection Conn = null;
            OleDbCommand Cmd = null;
            DataSet DbData = null;

            if (DbData == null)
            {
                try
                {

                    Conn = new OleDbConnection(this.Connectionstring);
                    Cmd = new OleDbCommand();
                    Cmd.Connection = Conn;
                    Cmd.CommandTimeout = this.TimeOut;

                    Cmd.CommandType = System.Data.CommandType.Text;
                    Cmd.CommandText = this.Query;

                    OleDbDataAdapter SQLDA = new OleDbDataAdapter(Cmd);
                    DbData = new DataSet();
                    // If Fill throws, the DataSet created just above is still returned; only a
                    // failure before that line leaves the result null.
                    SQLDA.Fill(DbData);
                }
                catch (System.Data.OleDb.OleDbException ex)
                {

                    TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                }
                catch (Exception ex)
                {

                    TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                }
                finally
                {
                    if (Conn != null)
                    {
                        Conn.Dispose();
                    }
                    if (Cmd != null)
                    {
                        Cmd.Dispose();
                    }
                }
            }
            return DbData;
        }

        /// <summary>
        /// gibt das DB-Schema aus
        /// </summary>
        public override DataTable getDbSchema()
        {
            using OleDbConnection oleConnection = new OleDbConnection();

            // The connection has to be open for ExecuteReader to run.
            oleConnection.ConnectionString = this.Connectionstring;
            oleConnection.Open();

            OleDbCommand oleCmd = oleConnection.CreateCommand();

            oleCmd.CommandText = this.Query;

            // SchemaOnly asks the provider for column metadata without returning rows, and KeyInfo
            // adds key and base-table details. The table returned has one row per result column of
            // Query.
            DataTable schemaTable = oleCmd
                    .ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)
                    .GetSchemaTable();

            oleConnection.Close();
            return schemaTable;
        }

        /// <summary>
        /// Rebuilds DbSchema as one empty DataTable per base table, with one typed DataColumn per
        /// catalog column.
        /// </summary>
        public override void GetSimpleTableSchema(bool includeColumns = true)
        {
            this.DbSchema.Reset();
            this.DbSchema.EnforceConstraints = false;

            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                oleConnection.Open();

                DataTable schemaTableList;
                DataTable schemaColumnList;

                // Without DefaultSchema every schema is read and tables are named "schema.table",
                // so equal names in different schemas stay apart. With it, the schema restriction
                // narrows both lists and names are bare, for example "dbo.Orders" against
                // "Orders".
                if (string.IsNullOrEmpty(DefaultSchema))
                {
                    schemaTableList = oleConnection.GetSchema("Tables");
                    schemaColumnList = oleConnection.GetSchema("Columns");
                }
                else
                {
                    string[] restrictions =
                    {
                        null, DefaultSchema,
                        null, null
                    };
                    schemaTableList = oleConnection.GetSchema("Tables", restrictions);
                    schemaColumnList = oleConnection.GetSchema("Columns", restrictions);
                }

                // Each row here is one column. Its table is created the first time it is seen, and
                // later rows only append columns, in the order the catalog lists them.
                foreach (DataRow table in schemaColumnList.Rows)
                {
                    var parentName = (string.IsNullOrEmpty(DefaultSchema) ? table[TABLE_SCHEMA]?.ToString() + "." : "") + table[TABLE_NAME]?.ToString();
                    if (!this.DbSchema.Tables.Contains(parentName))
                    {
                        string type = "";
                        string schema = "";
                        // A linear search of the table list finds the matching entry. When none
                        // matches, type stays empty and the column row is skipped by the type
                        // check below.
                        foreach (DataRow parent in schemaTableList.Rows)
                        {
                            if (parentName == (string.IsNullOrEmpty(DefaultSchema) ? parent[TABLE_SCHEMA]?.ToString() + "." : "") + parent[TABLE_NAME]?.ToString())
                            {
                                type = (string)parent[TABLE_TYPE];
                                schema = parent[TABLE_SCHEMA] as string;
                                break;
                            }
                        }

                        // Views and other object types are dropped here. Since they are never
                        // added to DbSchema, each of their column rows repeats this lookup.
                        if (!type.Equals(TABLE, StringComparison.OrdinalIgnoreCase))
                            continue;

                        DataTable tableSchema = new DataTable(parentName);
                        // Type and schema are kept as extended properties because with
                        // DefaultSchema set the table name alone doesn't carry the schema.
                        tableSchema.ExtendedProperties[TABLE_TYPE] = type;
                        tableSchema.ExtendedProperties[TABLE_SCHEMA] = schema;
                        this.DbSchema.Tables.Add(tableSchema);
                    }
                    DataColumn tableColumn = new DataColumn(table[COLUMN_NAME].ToString());
                    // The catalog's DATA_TYPE value, as text, is mapped by SqlHelper.GetDotNetType
                    // to the CLR type that the column gets.
                    Type dotNetDataType = SqlHelper.GetDotNetType(table[DATA_TYPE].ToString());
                    tableColumn.DataType = dotNetDataType;

                    this.DbSchema.Tables[parentName].Columns.Add(tableColumn);
                }

                oleConnection.Close();
            }
        }

        /// <summary>
        /// Does the same work as GetSimpleTableSchema, but keeps objects whose type matches VIEW.
        /// Because both reset DbSchema, calling one discards the other's result.
        /// </summary>
        public override void GetSimpleViewSchema(bool includeColumns = true)
        {
            this.DbSchema.Reset();
            this.DbSchema.EnforceConstraints = false;

            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                oleConnection.Open();

                DataTable schemaTableList;
                DataTable schemaColumnList;

                if (string.IsNullOrEmpty(DefaultSchema))
                {
                    schemaTableList = oleConnection.GetSchema("Tables");
                    schemaColumnList = oleConnection.GetSchema("Columns");
                }
                else
                {
                    string[] restrictions =
                    {
                        null, DefaultSchema,
                        null, null
                    };
                    schemaTableList = oleConnection.GetSchema("Tables", restrictions);
                    schemaColumnList = oleConnection.GetSchema("Columns", restrictions);
                }

                foreach (DataRow table in schemaColumnList.Rows)
                {
                    var parentName = (string.IsNullOrEmpty(DefaultSchema) ? table[TABLE_SCHEMA]?.ToString() + "." : "") + table[TABLE_NAME]?.ToString();
                    if (!this.DbSchema.Tables.Contains(parentName))
                    {
                        string type = "";
                        string schema = "";
                        foreach (DataRow parent in schemaTableList.Rows)
                        {
                            if (parentName == (string.IsNullOrEmpty(DefaultSchema) ? parent[TABLE_SCHEMA]?.ToString() + "." : "") + parent[TABLE_NAME]?.ToString())
                            {
                                type = (string)parent[TABLE_TYPE];
                                schema = parent[TABLE_SCHEMA] as string;
                                break;
                            }
                        }

                        if (!type.Equals(VIEW, StringComparison.OrdinalIgnoreCase))
                            continue;

                        DataTable tableSchema = new DataTable(parentName);
                        tableSchema.ExtendedProperties[TABLE_TYPE] = type;
                        tableSchema.ExtendedProperties[TABLE_SCHEMA] = schema;
                        this.DbSchema.Tables.Add(tableSchema);
                    }
                    DataColumn tableColumn = new DataColumn(table[COLUMN_NAME].ToString());
                    Type dotNetDataType = SqlHelper.GetDotNetType(table[DATA_TYPE].ToString());
                    tableColumn.DataType = dotNetDataType;

                    this.DbSchema.Tables[parentName].Columns.Add(tableColumn);
                }

                oleConnection.Close();
            }
        }

        /// <summary>
        /// Returns the same result-column schema table as the parameterless overload, read with
        /// SchemaOnly and KeyInfo so that no rows are fetched.
        /// </summary>
        public override DataTable getDbSchema(bool addExec)
        {         
            using OleDbConnection oleConnection = new OleDbConnection();
            oleConnection.ConnectionString = this.Connectionstring;
            oleConnection.Open();
            OleDbCommand oleCmd = oleConnection.CreateCommand();
            oleCmd.CommandText = this.Query;
            DataTable schemaTable = oleCmd
                    .ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)
                    .GetSchemaTable();
            oleConnection.Close();
            return schemaTable;
        }

        /// <summary>
        /// Runs the given text unchanged with TimeOut as its limit. The affected-row count is
        /// discarded, and any exception reaches the caller.
        /// </summary>
        public override void ExecuteNonQuery(string query)
        {
            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                oleConnection.Open();
                new OleDbCommand(query, oleConnection) { CommandTimeout = this.TimeOut }.ExecuteNonQuery();
                oleConnection.Close();
            }
        }

        /// <summary>
        /// The restriction order is catalog, schema, table; an empty argument leaves that level
        /// open.
        /// </summary>
        public override DataTable GetColumnsSchema(string schema, string tableOrView)
        {
            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                oleConnection.Open();
                string[] restrictions = { null, string.IsNullOrEmpty(schema) ? null : schema, string.IsNullOrEmpty(tableOrView) ? null : tableOrView };
                // The returned DataTable holds no link to the connection, so it stays usable after
                // the using block disposes it.
                return oleConnection.GetSchema("Columns", restrictions);
            }
        }

        /// <summary>
        /// Lists every column of every table and view, and unlike GetSolverenTableSchema it is not
        /// narrowed by DefaultSchema.
        /// </summary>
        public override DataTable GetSolverenColumnSchema()
        {
            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                oleConnection.Open();
                return oleConnection.GetSchema("Columns");
            }
        }

        /// <summary>
        /// The whole list of tables or of views, narrowed to DefaultSchema when one is set.
        /// </summary>
        public override DataTable GetSolverenTableSchema(bool showTables)
        {
            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                oleConnection.Open();
                // The fourth restriction is the table type, so one call returns either the tables
                // or the views, never both.
                string[] restrictions = { null, DefaultSchema, null, showTables ? TABLE : VIEW };
                return oleConnection.GetSchema("Tables", restrictions);
            }
        }

        /// <summary>
        /// Counts the rows with a scalar query. The schema prefix is added only when DefaultSchema
        /// is empty and a schema is given, which matches the naming used by GetSimpleTableSchema.
        /// </summary>
        public override int getTableSize(string schema, string tableName)
        {
            using (OleDbConnection oleConnection = new OleDbConnection(this.Connectionstring))
            {
                // With DefaultSchema empty, schema "dbo" and table "Orders", this builds SELECT
                // Count(*) FROM [dbo].[Orders]. With DefaultSchema set, it builds FROM [Orders].
                var countQuery = "SELECT Count(*) FROM " +
                    (string.IsNullOrEmpty(DefaultSchema) && !string.IsNullOrEmpty(schema) ? LeftIdentifier + schema + RightIdentifier + "." : "") +
                    LeftIdentifier + tableName + RightIdentifier;
                oleConnection.Open();
                var oleCmd = new OleDbCommand(countQuery, oleConnection) { CommandTimeout = this.TimeOut };
                return Convert.ToInt32(oleCmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Import procedures are called through SqlClient, so only MSSQL connections have them.
        /// </summary>
        public override System.Collections.Generic.List<Tuple<string, SqlDbType>> getImportProcedureSchema(string procedureName)
        {
            throw new NotSupportedException("Import procedures only work with MSSQL connections!");
        }

        public override void SetProcedureParameters(System.Collections.Generic.List<Tuple<string, SqlDbType>> paramsList, SqlCommand com, string[] paramStrings)
        {
            // Throws the same exception as getImportProcedureSchema, whatever arguments it is
            // given.
            throw new NotSupportedException("Import procedures only work with MSSQL connections!");
        }
    }
}
