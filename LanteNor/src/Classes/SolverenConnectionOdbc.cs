/*
 * Wraps an ODBC data source for the shared connection base class. It runs the configured Query
 * into a DataTable or DataSet, reads result-set and catalog metadata, counts rows, runs commands
 * and tests whether the source can be reached. The Tables and Views catalog collections feed the
 * GetSimple*Schema methods, which rebuild the shared DbSchema DataSet as one empty DataTable per
 * table or view, with typed columns or a single "---" placeholder column. Every method opens its
 * own OdbcConnection from Connectionstring, and no connection is kept in a field between calls.
 * Import-procedure members throw NotSupportedException because they rely on SqlClient types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace LanteNor.Classes
{
    /// <summary>
    /// Connectionstring, Query, TimeOut, DefaultSchema, Server, Port, DbSchema and the catalog
    /// column-name constants are inherited, and this class supplies the ODBC calls that fill or use
    /// them.
    /// </summary>
    public class SolverenConnectionOdbc : SolverenConnection
    {
        private OdbcDataAdapter SimpleDataAdapter = new OdbcDataAdapter();
        #region constructor
        /// <summary>
        /// Marks the instance as the ODBC connection type and gives it an empty DbSchema, so the
        /// schema methods can Reset and refill it without a null check. Square brackets are stored
        /// as the identifier quote pair, while getTableSize asks the driver for its own quote
        /// character instead.
        /// </summary>
        public SolverenConnectionOdbc()
            : base()
        {
            ConnectionType = CONN_TYPE_ODBC;

            DbSchema = new DataSet();


            this.LeftIdentifier = "[";
            this.RightIdentifier = "]";
        }
        #endregion

        #region methods private & public
        /// <summary>
        /// Runs Query as text and returns all of its rows in a new DataTable. log2TraceInfo only
        /// controls the begin, end and error trace lines; errors are rethrown either way.
        /// </summary>
        public override DataTable getDbData(bool log2TraceInfo)
        {
            OdbcConnection myConnection = null;
            OdbcCommand myCommand = null;
            DataTable datasource = null;
            // Local time is taken before anything runs, so the Elapsed value in the end trace
            // covers connecting, executing and filling.
            DateTime before = DateTime.Now;

            if (datasource == null)
            {
                try
                {
                    if (log2TraceInfo == true)
                    {
                        TraceInfo.DebugTraceInfo($"SolverenConnectionOdbc.getDbData: Begin. DT={before:O}.");
                    }
                    myConnection = new OdbcConnection(Connectionstring);
                    myCommand = new OdbcCommand();
                    myCommand.Connection = myConnection;
                    // TimeOut becomes CommandTimeout, in seconds, and bounds how long the query
                    // may run inside Fill.
                    myCommand.CommandTimeout = TimeOut;
                    myCommand.CommandType = CommandType.Text;
                    myCommand.CommandText = Query;
                    // The ODBC provider binds parameters by position to ? markers, not by name, so
                    // this value is bound to the first marker in Query.
                    myCommand.Parameters.Add(new OdbcParameter("@EosUserVariable", OdbcType.NVarChar));
                    myCommand.Parameters["@EosUserVariable"].Value = TraceInfo.GetEosUserVariable();
                    // Fill opens the closed connection itself and closes it again when done, so no
                    // explicit Open is needed here.
                    OdbcDataAdapter myAdapter = new OdbcDataAdapter(myCommand);
                    datasource = new DataTable();
                    myAdapter.Fill(datasource);
                }
                catch (OdbcException ex)
                {
                    if (log2TraceInfo == true)
                    {
                        TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                    }
                    // Both catch blocks only log and rethrow with throw, which keeps the original
                    // exception and stack trace for the caller; finally still runs first.
                    throw;
                }
                catch (Exception ex)
                {
                    if (log2TraceInfo == true)
                    {
                        TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                    }
                    throw;
                }
                finally
                {
                    // Runs on success and on failure alike. The null checks cover a failure that
                    // happens before the connection or command was created.
                    if (myConnection != null)
                    {
                        myConnection.Dispose();
                    }
                    if (myCommand != null)
                    {
                        myCommand.Dispose();
                    }
                    if (log2TraceInfo == true)
                    {
                        DateTime after = DateTime.Now;
                        TraceInfo.DebugTraceInfo($"SolverenConnectionOdbc.getDbData: End. DT={after:O}. Elapsed={(after - before):c}.");
                    }
                }
            }
            // Reached only when Fill succeeded; on failure the exception has already left the
            // method.
            return datasource;   
        }

        public override DataSet getDbData()
        {
            OdbcConnection myConnection = null;
            OdbcCommand myCommand = null;
            DataSet datasource = null;

            if (datasource == null)
            {
                try
                {
                    myConnection = new OdbcConnection(Connectionstring);
                    myCommand = new OdbcCommand();
                    myCommand.Connection = myConnection;
                    myCommand.CommandTimeout = TimeOut;
                    myCommand.CommandType = CommandType.Text;
                    myCommand.CommandText = Query;
                    OdbcDataAdapter myAdapter = new OdbcDataAdapter(myCommand);
                    datasource = new DataSet();
                    myAdapter.Fill(datasource);
                }
                catch (OdbcException ex)
                {
                    TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                    throw;
                }
                catch (Exception ex)
                {
                    TraceInfo.DebugTraceInfo("Error in getDbData! " + ex);
                    throw;
                }
                finally
                {
                    if (myConnection != null)
                    {
                        myConnection.Dispose();
                    }
                    if (myCommand != null)
                    {
                        myCommand.Dispose();
                    }
                }
            }
            return datasource;
        }

        /// <summary>
        /// Describes the columns Query would return without fetching any rows. SchemaOnly asks only
        /// for metadata, KeyInfo adds key and base-table details, and GetSchemaTable gives one row
        /// per result column.
        /// </summary>
        public override DataTable getDbSchema()
        {
            using OdbcConnection myConnection = new OdbcConnection();
            myConnection.ConnectionString = Connectionstring;
            // Open must be explicit here because ExecuteReader, unlike the adapter's Fill,
            // requires an already open connection.
            myConnection.Open();

            using OdbcCommand myCommand = myConnection.CreateCommand();
            myCommand.CommandText = Query;

            DataTable schemaTable = myCommand.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo).GetSchemaTable();
            myConnection.Close();

            return schemaTable;
        }

        #region GetSimpleTableSchema
        /// <summary>
        /// Rebuilds DbSchema with one DataTable for each catalog entry of type TABLE and one typed
        /// DataColumn for each column the driver reports. Columns are fetched table by table over
        /// one open connection. When includeColumns is false, the work goes to
        /// GetSimpleTableSchemaNoColumns.
        /// </summary>
        public override void GetSimpleTableSchema(bool includeColumns = true)
        {
            if (!includeColumns)
            {
                // If caller wants table names only -- i.e. no fields in each table -- do this other thing. This is used for performance, because getting column information for thousands of tables with generous data (e.g. Aurora MySQL) is very slow.
                this.GetSimpleTableSchemaNoColumns();
                return;
            }

            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetSimpleTableSchema: Begin");
            DateTime tsBefore = DateTime.UtcNow;

            // Reset drops whatever a previous schema call built, views included, so DbSchema holds
            // only the result of the latest GetSimple* call. Constraints are switched off because
            // these tables only describe structure.
            this.DbSchema.Reset();
            this.DbSchema.EnforceConstraints = false;
            using (OdbcConnection myConnection = new OdbcConnection(this.Connectionstring))
            {
                // An empty DefaultSchema becomes null, which GetTableSchema treats as no
                // restriction, so the tables of every schema are listed.
                string defaultSchemaRestriction = string.IsNullOrEmpty(this.DefaultSchema) ? null : this.DefaultSchema;
                myConnection.Open();
                DataTable tableSchema = this.GetTableSchema(myConnection, defaultSchemaRestriction);

                // This is the table containing list of tables

                foreach (DataRow row in tableSchema.Rows)
                {
                    // Querying columns for one table at a time

                    string tableSchemaName = row["TABLE_SCHEM"] as string;
                    // TABLE_SCHEM may be DBNull for a driver without schemas. The as cast then
                    // yields null, and GetColumnsSchema leaves the schema unrestricted.
                    string tableName = row[TABLE_NAME] as string;

                    DataTable columnSchema;
                    if (includeColumns)
                    {
                        // This is one catalog round trip per table, so run time grows with the
                        // table count; that cost is why the no-columns path exists.
                        columnSchema = this.GetColumnsSchema(myConnection, tableName, tableSchemaName);
                    }
                    else
                    {
                        columnSchema = tableSchema;
                    }

                    // Each row here describes one column of the current table and carries its own
                    // TABLE_SCHEM and TABLE_NAME.
                    foreach (DataRow column in columnSchema.Rows)
                    {
                        // Rows whose table is named trace_xe_action_map or trace_xe_event_map, in
                        // any letter case, are skipped.
                        if (!column[TABLE_NAME].ToString().Equals("trace_xe_action_map", StringComparison.OrdinalIgnoreCase) && !column[TABLE_NAME].ToString().Equals("trace_xe_event_map", StringComparison.OrdinalIgnoreCase))
                        {
                            // Add table name & schema, if it hasn't been added yet
                            string tableIdentifier = (string.IsNullOrEmpty(this.DefaultSchema) ? column["TABLE_SCHEM"]?.ToString() + "." : "") + column[TABLE_NAME]?.ToString();
                            // The key is schema.table when DefaultSchema is empty and the bare
                            // table name otherwise. For example, TABLE_SCHEM dbo and TABLE_NAME
                            // Orders give dbo.Orders, or just Orders once DefaultSchema is set.
                            if (!this.DbSchema.Tables.Contains(tableIdentifier))
                            {
                                string tableType = "";
                                string tableSchemaFromResource = "";
                                // Scans the table list for the entry that produced this
                                // identifier, which supplies its TABLE_TYPE and schema. The scan
                                // runs once per new table, or once per column row when the table
                                // never gets added.
                                foreach (DataRow tableResourceRow in tableSchema.Rows)
                                {
                                    if (tableIdentifier == ((string.IsNullOrEmpty(this.DefaultSchema) ? tableResourceRow["TABLE_SCHEM"]?.ToString() + "." : "") + tableResourceRow[TABLE_NAME].ToString()))
                                    {
                                        tableType = (string)tableResourceRow[TABLE_TYPE];
                                        tableSchemaFromResource = tableResourceRow["TABLE_SCHEM"] as string;
                                        break;
                                    }
                                }
                                // Only entries whose type equals TABLE, ignoring case, become
                                // tables. If no catalog entry matched, tableType stays empty and
                                // the column is dropped the same way.
                                if (tableType.Equals(TABLE, StringComparison.OrdinalIgnoreCase))
                                {
                                    // ExtendedProperties keep the catalog type and schema with the
                                    // table, since the table name alone lacks the schema when
                                    // DefaultSchema is set.
                                    DataTable newTable = new DataTable(tableIdentifier);
                                    newTable.ExtendedProperties[TABLE_TYPE] = tableType;
                                    newTable.ExtendedProperties[TABLE_SCHEMA] = tableSchemaFromResource;
                                    this.DbSchema.Tables.Add(newTable);
                                }
                                else
                                {
                                    // Moves on to the next column row. Because the table is never
                                    // added, every column of a non-TABLE entry is skipped one at a
                                    // time.
                                    continue;
                                }
                            }

                            // Add field name
                            if (includeColumns)
                            {
                                DataColumn dataColumn = new DataColumn(column[COLUMN_NAME].ToString());
                                // The driver's DATA_TYPE value, as text, is mapped to a .NET type
                                // by SqlHelper.GetDotNetType. The DataColumn holds no data, only a
                                // name and a type.
                                Type columnType = SqlHelper.GetDotNetType(column[DATA_TYPE].ToString());
                                dataColumn.DataType = columnType;
                                this.DbSchema.Tables[tableIdentifier].Columns.Add(dataColumn);
                            }
                            else if (!this.DbSchema.Tables[tableIdentifier].Columns.Contains("---"))
                            {
                                DataColumn dataColumn = new DataColumn("---");
                                dataColumn.DataType = typeof(string);
                                this.DbSchema.Tables[tableIdentifier].Columns.Add(dataColumn);
                            }
                        }
                    }
                }

                myConnection.Close();
            }

            DateTime tsAfter = DateTime.UtcNow;
            // Elapsed covers the whole rebuild and is measured in UTC, so local clock changes
            // during the run do not skew it.
            TraceInfo.DebugTraceInfo(string.Format("SolverenConnectionOdbc.GetSimpleTableSchema: Time elapsed: {0:G}", tsAfter - tsBefore));
        }

        /// <summary>
        /// Builds the table listing from a single catalog call. Each row of the Tables collection
        /// becomes one DataTable holding only a string column named ---, so callers get object
        /// names and types without any column metadata.
        /// </summary>
        public void GetSimpleTableSchemaNoColumns()
        {
            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetSimpleTableSchemaNoColumns: Begin");
            DateTime tsBefore = DateTime.UtcNow;

            this.DbSchema.Reset();
            this.DbSchema.EnforceConstraints = false;

            using (OdbcConnection myConnection = new OdbcConnection(Connectionstring))
            {
                string defaultSchemaRestriction = (string.IsNullOrEmpty(this.DefaultSchema) ? null : this.DefaultSchema);
                myConnection.Open();
                DataTable tableSchema = this.GetTableSchema(myConnection, defaultSchemaRestriction);

                // This is the table containing list of tables

                foreach (DataRow row in tableSchema.Rows)
                {
                    if (!row[TABLE_NAME].ToString().Equals("trace_xe_action_map", StringComparison.OrdinalIgnoreCase) && !row[TABLE_NAME].ToString().Equals("trace_xe_event_map", StringComparison.OrdinalIgnoreCase))
                    {
                        // Add table name & schema, if it hasn't been added yet
                        string tableIdentifier = (string.IsNullOrEmpty(this.DefaultSchema) ? row["TABLE_SCHEM"]?.ToString() + (row["TABLE_SCHEM"] == DBNull.Value ? string.Empty : ".") : "") + row[TABLE_NAME]?.ToString();
                        // Here a DBNull TABLE_SCHEM adds no dot. With DefaultSchema empty, a
                        // schema-less driver gives Orders, while dbo and Orders still give
                        // dbo.Orders.
                        if (!this.DbSchema.Tables.Contains(tableIdentifier))
                        {
                            string tableType = "";
                            string tableSchemaFromResource = "";
                            // The comparison rebuilds the key from the same row, so the type and
                            // schema come from this row; a DBNull schema is stored as null.
                            if (tableIdentifier == ((string.IsNullOrEmpty(this.DefaultSchema) ? row["TABLE_SCHEM"]?.ToString() + (row["TABLE_SCHEM"] == DBNull.Value ? string.Empty : ".") : "") + row[TABLE_NAME].ToString()))
                            {
                                tableType = (string)row[TABLE_TYPE];
                                tableSchemaFromResource = (string)(row["TABLE_SCHEM"] == DBNull.Value ? null : row["TABLE_SCHEM"]);
                            }

                            // Every listed entry is added here whatever its TABLE_TYPE, including
                            // any views or system tables the driver lists; the type stays readable
                            // in ExtendedProperties.
                            DataTable newTable = new DataTable(tableIdentifier);
                            newTable.ExtendedProperties[TABLE_TYPE] = tableType;
                            newTable.ExtendedProperties[TABLE_SCHEMA] = tableSchemaFromResource;
                            this.DbSchema.Tables.Add(newTable);
                        }

                        // Add field name -- All hardwired to string type, since we don't have field information here

                        if (!this.DbSchema.Tables[tableIdentifier].Columns.Contains("---"))
                        {
                            // The Contains check above keeps the placeholder to one per table,
                            // even when the same identifier appears in several rows.
                            DataColumn dataColumn = new DataColumn("---");
                            dataColumn.DataType = typeof(string);
                            this.DbSchema.Tables[tableIdentifier].Columns.Add(dataColumn);
                        }
                    }
                }

                myConnection.Close();
            }

            DateTime tsAfter = DateTime.UtcNow;
            TraceInfo.DebugTraceInfo(string.Format("SolverenConnectionOdbc.GetSimpleTableSchemaNoColumns: Time elapsed: {0:G}", tsAfter - tsBefore));
        }
        #endregion GetSimpleTableSchema

        #region GetSimpleViewSchema (and equivalents to GetSimpleTableSchema / GetSimpleViewSchemaNoColumns)
        /// <summary>
        /// View counterpart of GetSimpleTableSchema. It reads the Views collection, fetches each
        /// view's columns and keeps only entries whose TABLE_TYPE equals VIEW. It also resets
        /// DbSchema, so running it after the table method replaces the tables.
        /// </summary>
        public override void GetSimpleViewSchema(bool includeColumns = true)
        {
            if (!includeColumns)
            {
                // If caller wants table names only -- i.e. no fields in each table -- do this other thing. This is used for performance, because getting column information for thousands of tables with generous data (e.g. Aurora MySQL) is very slow.
                this.GetSimpleViewSchemaNoColumns();
                return;
            }

            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetSimpleViewSchema: Begin");
            DateTime tsBefore = DateTime.UtcNow;

            this.DbSchema.Reset();
            this.DbSchema.EnforceConstraints = false;
            DataTable viewSchema;
            string defaultSchemaRestriction = (string.IsNullOrEmpty(this.DefaultSchema) ? null : this.DefaultSchema);

            using (OdbcConnection myConnection = new OdbcConnection(Connectionstring))
            {
                myConnection.Open();
                viewSchema = this.GetViewSchema(myConnection, defaultSchemaRestriction);

                // Add table name & schama, if it hasn't been added yet

                foreach (DataRow row in viewSchema.Rows)
                {
                    string schemaName = row["TABLE_SCHEM"] as string;
                    string tableName = row[TABLE_NAME] as string;

                    DataTable columnSchema;
                    if (includeColumns)
                    {
                        // A view's columns come from the same Columns collection as a table's,
                        // restricted to this view name and schema.
                        columnSchema = this.GetColumnsSchema(myConnection, tableName, schemaName);
                    }
                    else
                    {
                        columnSchema = viewSchema;
                    }
                    foreach (DataRow column in columnSchema.Rows)
                    {
                        if (!column[TABLE_NAME].ToString().Equals("trace_xe_action_map", StringComparison.OrdinalIgnoreCase) && !column[TABLE_NAME].ToString().Equals("trace_xe_event_map", StringComparison.OrdinalIgnoreCase))
                        {
                            // A DBNull schema adds no dot here. With DefaultSchema empty, dbo and
                            // V1 give dbo.V1, and a schema-less driver gives V1.
                            string tableIdentifier = (string.IsNullOrEmpty(this.DefaultSchema) ? column["TABLE_SCHEM"]?.ToString() + (column["TABLE_SCHEM"] == DBNull.Value ? string.Empty : ".") : "") + column[TABLE_NAME]?.ToString();
                            if (!this.DbSchema.Tables.Contains(tableIdentifier))
                            {
                                string tableType = "";
                                string tableSchemaFromResource = "";
                                // Scans the view list for the matching entry, applying the same
                                // dot rule so the comparison lines up with the identifier built
                                // above.
                                foreach (DataRow tableResourceRow in viewSchema.Rows)
                                {
                                    if (tableIdentifier == ((string.IsNullOrEmpty(this.DefaultSchema) ? tableResourceRow["TABLE_SCHEM"]?.ToString() + (tableResourceRow["TABLE_SCHEM"] == DBNull.Value ? string.Empty : ".") : "") + tableResourceRow[TABLE_NAME].ToString()))
                                    {
                                        tableType = (string)tableResourceRow[TABLE_TYPE];
                                        tableSchemaFromResource = (string)(tableResourceRow["TABLE_SCHEM"] == DBNull.Value ? null : tableResourceRow["TABLE_SCHEM"]);
                                        break;
                                    }
                                }
                                // Keeps only entries typed VIEW, ignoring case. Anything else,
                                // including a view with no matching catalog entry, causes the
                                // column to be skipped.
                                if (tableType.Equals(VIEW, StringComparison.OrdinalIgnoreCase))
                                {
                                    DataTable newTable = new DataTable(tableIdentifier);
                                    newTable.ExtendedProperties[TABLE_TYPE] = tableType;
                                    newTable.ExtendedProperties[TABLE_SCHEMA] = tableSchemaFromResource;
                                    this.DbSchema.Tables.Add(newTable);
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            if (includeColumns)
                            {
                                // Adds one typed column per driver column, in the order the
                                // Columns collection returns them.
                                DataColumn dataColumn = new DataColumn(column[COLUMN_NAME].ToString());
                                Type columnType = SqlHelper.GetDotNetType(column[DATA_TYPE].ToString());
                                dataColumn.DataType = columnType;
                                this.DbSchema.Tables[tableIdentifier].Columns.Add(dataColumn);
                            }
                            else if (!this.DbSchema.Tables[tableIdentifier].Columns.Contains("---"))
                            {
                                DataColumn dataColumn = new DataColumn("---");
                                dataColumn.DataType = typeof(string);
                                this.DbSchema.Tables[tableIdentifier].Columns.Add(dataColumn);
                            }
                        }
                    }
                }

                myConnection.Close();
            }

            DateTime tsAfter = DateTime.UtcNow;
            TraceInfo.DebugTraceInfo(string.Format("SolverenConnectionOdbc.GetSimpleViewSchema: Time elapsed: {0:G}", tsAfter - tsBefore));
        }

        /// <summary>
        /// Names-only view listing from one catalog call, in the same way as
        /// GetSimpleTableSchemaNoColumns; each view gets the string placeholder column ---.
        /// </summary>
        public void GetSimpleViewSchemaNoColumns()
        {
            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetSimpleViewSchemaNoColumns: Begin");
            DateTime tsBefore = DateTime.UtcNow;

            this.DbSchema.Reset();
            this.DbSchema.EnforceConstraints = false;
            string defaultSchemaRestriction = (string.IsNullOrEmpty(this.DefaultSchema) ? null : this.DefaultSchema);

            using (OdbcConnection myConnection = new OdbcConnection(Connectionstring))
            {
                myConnection.Open();
                DataTable viewSchema = this.GetViewSchema(myConnection, defaultSchemaRestriction);

                // This is the table that contains list of views

                foreach (DataRow row in viewSchema.Rows)
                {
                    if (!row[TABLE_NAME].ToString().Equals("trace_xe_action_map", StringComparison.OrdinalIgnoreCase) && !row[TABLE_NAME].ToString().Equals("trace_xe_event_map", StringComparison.OrdinalIgnoreCase))
                    {
                        // Add table name & schema, if it hasn't been added yet

                        string tableIdentifier = (string.IsNullOrEmpty(this.DefaultSchema) ? row["TABLE_SCHEM"]?.ToString() + "." : "") + row[TABLE_NAME]?.ToString();
                        // With DefaultSchema empty, dbo and V1 give dbo.V1. The dot is added
                        // whatever TABLE_SCHEM holds, because DBNull converts to an empty string.
                        if (!this.DbSchema.Tables.Contains(tableIdentifier))
                        {
                            string tableType = "";
                            string tableSchemaFromResource = "";
                            if (tableIdentifier == ((string.IsNullOrEmpty(this.DefaultSchema) ? row["TABLE_SCHEM"]?.ToString() + "." : "") + row[TABLE_NAME].ToString()))
                            {
                                tableType = (string)row[TABLE_TYPE];
                                tableSchemaFromResource = (string)(row["TABLE_SCHEM"] == DBNull.Value ? null : row["TABLE_SCHEM"]);
                            }

                            // Added regardless of the entry's type; the type string is kept in
                            // ExtendedProperties.
                            DataTable newTable = new DataTable(tableIdentifier);
                            newTable.ExtendedProperties[TABLE_TYPE] = tableType;
                            newTable.ExtendedProperties[TABLE_SCHEMA] = tableSchemaFromResource;
                            this.DbSchema.Tables.Add(newTable);
                        }

                        // Add field name -- All hardwired to string type, since we don't have field information here

                        if (!this.DbSchema.Tables[tableIdentifier].Columns.Contains("---"))
                        {
                            DataColumn dataColumn = new DataColumn("---");
                            dataColumn.DataType = typeof(string);
                            this.DbSchema.Tables[tableIdentifier].Columns.Add(dataColumn);
                        }
                    }
                }

                myConnection.Close();
            }

            DateTime tsAfter = DateTime.UtcNow;
            TraceInfo.DebugTraceInfo(string.Format("SolverenConnectionOdbc.GetSimpleViewSchemaNoColumns: Time elapsed: {0:G}", tsAfter - tsBefore));
        }
        #endregion GetSimpleViewSchema

        /// <summary>
        /// Returns the Tables catalog collection, filtered to one schema when restrictSchema is
        /// non-empty. Its rows carry the schema, name and type fields the GetSimple*Schema callers
        /// read.
        /// </summary>
        private DataTable GetTableSchema(OdbcConnection conn, string restrictSchema = null)
        {
            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetTableSchema(" + restrictSchema + "): Begin");
            DateTime tsBefore = DateTime.UtcNow;

            DataTable schema;
            if (string.IsNullOrEmpty(restrictSchema))
            {
                schema = conn.GetSchema("Tables");
            }
            else
            {
                // Parameter for GetSchema() of collection "Tables": TABLE_CAT, TABLE_SCHEM, TABLE_NAME, TABLE_TYPE
                string[] parameters = new string[] { null, restrictSchema, null };
                // Null entries leave the catalog and table name unrestricted. The array stops
                // before TABLE_TYPE, so tables of every type in the schema are returned.
                schema = conn.GetSchema("Tables", parameters);
            }
            DateTime tsAfter = DateTime.UtcNow;
            // Logs the row count and elapsed time, which shows how costly the catalog call is on
            // large databases.
            TraceInfo.DebugTraceInfo($"SolverenConnectionOdbc.GetTableSchema({restrictSchema}): {schema.Rows.Count} entries. Time elapsed: {tsAfter - tsBefore:G}");
            return schema;
        }

        /// <summary>
        /// Same as GetTableSchema but for the Views collection; an empty or null restrictSchema
        /// lists the views of all schemas.
        /// </summary>
        private DataTable GetViewSchema(OdbcConnection conn, string restrictSchema = null)
        {
            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetViewSchema(" + restrictSchema + "): Begin");
            DateTime tsBefore = DateTime.UtcNow;

            DataTable schema;
            if (string.IsNullOrEmpty(restrictSchema))
            {
                schema = conn.GetSchema("Views");
            }
            else
            {
                // Parameter for GetSchema() of collection "Views": TABLE_CAT, TABLE_SCHEM, TABLE_NAME
                string[] parameters = new string[] { null, restrictSchema, null };
                schema = conn.GetSchema("Views", parameters);
            }
            DateTime tsAfter = DateTime.UtcNow;
            TraceInfo.DebugTraceInfo($"SolverenConnectionOdbc.GetViewSchema({restrictSchema}): {schema.Rows.Count} entries. Time elapsed: {tsAfter - tsBefore:G}");
            return schema;
        }
        
        public override DataTable GetColumnsSchema(string schema, string tableOrView)
        {
            // Public "wrapper" around the private method of the same name. This is required by the Import and Applications User Interface, which doesn't have an override of this method

            using (OdbcConnection conn = new OdbcConnection(Connectionstring))
            {
                conn.Open();
                // The argument order differs: the public method takes schema then name, and the
                // private one takes table then schema, so the values are swapped here. The
                // connection is disposed once the table has been returned.
                return this.GetColumnsSchema(conn, tableOrView, schema);
            }
        }

        /// <summary>
        /// Returns the Columns catalog collection. With both restrictions empty, it lists every
        /// column of the database in one call; otherwise it filters by schema and/or table, where a
        /// null entry means no filter.
        /// </summary>
        private DataTable GetColumnsSchema(OdbcConnection conn, string restrictTable = null, string restrictSchema = null)
        {
            TraceInfo.DebugTraceInfo("SolverenConnectionOdbc.GetColumnsSchema(" + restrictTable + ", " + restrictSchema + "): Begin");
            DateTime tsBefore = DateTime.UtcNow;

            DataTable schema;
            if (string.IsNullOrEmpty(restrictSchema) && string.IsNullOrEmpty(restrictTable))
            {
                schema = conn.GetSchema("Columns");
            }
            else
            {
                // Parameter for GetSchema() of collection "Columns": RESTRICTION_CATALOG, RESTRICTION_SCHEMA, RESTRICTION_TABLE, TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME
                string[] parameters = new string[] { null, restrictSchema, restrictTable};
                // Passing only restrictTable with a null schema matches that table name in every
                // schema, so same-named tables from several schemas all come back unless the
                // schema is given.
                schema = conn.GetSchema("Columns", parameters);
            }
            DateTime tsAfter = DateTime.UtcNow;
            TraceInfo.DebugTraceInfo($"SolverenConnectionOdbc.GetColumnsSchema({restrictTable}, {restrictSchema})): {schema.Rows.Count} entries. Time elapsed: {tsAfter - tsBefore:G}");
            return schema;
        }

        /// <summary>
        /// Lists the restriction names, and their order, for each catalog collection of this
        /// driver; the positional restriction arrays above must follow that order.
        /// </summary>
        public DataTable GetRestrictionsSchema()
        {
            using (OdbcConnection conn = new OdbcConnection(Connectionstring))
            {
                conn.Open();
                return conn.GetSchema("Restrictions");
            }
        }

        /// <summary>
        /// Returns false as soon as a requested check fails, and true otherwise, including when no
        /// check is requested. For example, testForServer true with Server set but Port empty skips
        /// TestForServer and forces the open/close test.
        /// </summary>
        public override bool isValidConnection(bool testForServer, bool testOpenClose)
        {
            if (testForServer == true)
            {
                // A TCP check is made only when both Server and Port are filled in; an empty or
                // missing Port becomes an open/close test instead.
                if (!string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Port))
                {
                    // A false from TestForServer ends the method at once, so the open/close test
                    // is not run even if it was requested.
                    if(TestForServer(Server, SolverenCommon.ConvertToIntNullAsZero(Port))== false)
                    {
                        return false;
                    }
                }
                else
                {
                    // If no Port is available, do default test Open/Close
                    // Note Port number will often not be available (0), e.g. when schema objects are not available (yet), and we are doing a full database load.
                    testOpenClose = true;
                }
            }

            // Opening and closing a fresh connection shows that the connection string, driver and
            // credentials work. Any exception is logged by type and message and turned into false
            // instead of being rethrown.
            if (testOpenClose == true)
            {
                OdbcConnection myConnection = null;
                try
                {
                    myConnection = new OdbcConnection(Connectionstring);
                    myConnection.Open();
                    myConnection.Close();
                }
                catch (Exception ex)
                {
                    TraceInfo.DebugTraceInfo($"SolverenConnectionOdbc.isValidConnection: Exception during testOpenClose: {ex.GetType()}: {ex.Message}");
                    return false;
                }
                finally
                {
                    if (myConnection != null)
                    {
                        myConnection.Dispose();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the whole Tables or Views catalog collection, chosen by showTables, with no
        /// schema restriction; DbSchema is not touched.
        /// </summary>
        public override DataTable GetSolverenTableSchema(bool showTables)
        {
            OdbcConnection myConnection = new OdbcConnection();
            myConnection.ConnectionString = Connectionstring;
            myConnection.Open();

            DataTable restrictionSchema = myConnection.GetSchema(showTables? "Tables" : "Views");

            myConnection.Close();

            return restrictionSchema;
        }


        /// <summary>
        /// Counts the rows of one table with SELECT Count(*) and returns the count parsed from the
        /// text of the first cell.
        /// </summary>
        public override int getTableSize(string tableSchema, string tableName)
        {
            using OdbcConnection myConnection = new OdbcConnection(Connectionstring);
            using OdbcCommand myCommand = new OdbcCommand();
            myCommand.Connection = myConnection;
            myCommand.CommandTimeout = TimeOut;
            myCommand.CommandType = CommandType.Text;
            myConnection.Open();
            using (OdbcCommandBuilder builder = new OdbcCommandBuilder())
            {
                // The schema prefix is used only when no default schema is set and tableSchema is
                // not empty (a driver without schemas gives none). QuoteIdentifier
                // needs the open connection to learn the driver's quote character, so Open must
                // come first. For example, "sales" and "Orders" with a driver that quotes with
                // double quotes give SELECT Count(*) FROM "sales"."Orders".
                string schemaPrefix = string.IsNullOrEmpty(DefaultSchema)
                    ? (string.IsNullOrEmpty(tableSchema) ? "" : builder.QuoteIdentifier(tableSchema, myConnection) + ".")
                    : "";
                myCommand.CommandText = $"SELECT Count(*) FROM {schemaPrefix}{builder.QuoteIdentifier(tableName, myConnection)}";
            }
            using OdbcDataAdapter myAdapter = new OdbcDataAdapter(myCommand);
            DataTable targetSystemTableData = new DataTable();
            myAdapter.Fill(targetSystemTableData);
            myConnection.Close();
            // Count(*) without grouping yields exactly one row, even for an empty table, so
            // Rows[0] is present. A count above Int32.MaxValue makes int.Parse throw
            // OverflowException.
            return int.Parse(targetSystemTableData.Rows[0][0].ToString());
        }

        /// <summary>
        /// Returns the unfiltered Columns collection for every table and view the driver exposes,
        /// using a short-lived connection.
        /// </summary>
        public override DataTable GetSolverenColumnSchema()
        {
            OdbcConnection myConnection = new OdbcConnection();
            myConnection.ConnectionString = Connectionstring;
            myConnection.Open();

            DataTable restrictionSchema = myConnection.GetSchema("Columns");

            myConnection.Close();

            return restrictionSchema;
        }

        /// <summary>
        /// Returns the same metadata table as the parameterless getDbSchema: one row per column
        /// Query would return, with no data read.
        /// </summary>
        public override DataTable getDbSchema(bool addExec)
        {
            using OdbcConnection myConnection = new OdbcConnection();
            myConnection.ConnectionString = Connectionstring;
            myConnection.Open();

            using OdbcCommand myCommand = myConnection.CreateCommand();
            myCommand.CommandText = Query;

            DataTable schemaTable = myCommand.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo).GetSchemaTable();
            myConnection.Close();

            return schemaTable;
        }

        /// <summary>
        /// Runs a statement on its own connection under the TimeOut limit. The affected-row count
        /// is discarded, and errors propagate after the using block disposes the connection.
        /// </summary>
        public override void ExecuteNonQuery(string query)
        {
            using (OdbcConnection myConnection = new OdbcConnection(Connectionstring))
            {
                myConnection.Open();
                new OdbcCommand(query, myConnection) { CommandTimeout = TimeOut }.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Import procedures are called through SqlClient, so only MSSQL connections have them.
        /// </summary>
        public override List<Tuple<string, SqlDbType>> getImportProcedureSchema(string procedureName)
        {
            throw new NotSupportedException("Import procedures only work with MSSQL connections!");
        }

        /// <summary>
        /// Throws the same NotSupportedException as getImportProcedureSchema, so no procedure
        /// parameters are ever set through an ODBC connection.
        /// </summary>
        public override void SetProcedureParameters(List<Tuple<string, SqlDbType>> paramsList, SqlCommand com, string[] paramStrings)
        {
            throw new NotSupportedException("Import procedures only work with MSSQL connections!");
        }
        #endregion methods private & public
    }
}
