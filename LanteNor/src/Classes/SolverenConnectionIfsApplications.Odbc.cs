/*
 * Lets the IFS Applications connection carry out each of its database operations through a freshly
 * built ODBC connection that carries this object's name, query, timeout and default schema. Every
 * override forwards its arguments and returns the ODBC result unchanged. Nothing is cached, so
 * each call parses the connection string again. The two schema loaders are the only members that
 * copy state back, taking DbSchema from the ODBC object after it fills it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace LanteNor.Classes
{
    /// <summary>
    /// IFS Applications is reached over ODBC: each call runs on an ODBC connection built from the
    /// ODBC string with the user and password of this connection.
    /// </summary>
    public partial class SolverenConnectionIfsApplications
    {
        /// <summary>
        /// Trailing semicolons are trimmed before UID and PWD are appended, so "DSN=X;" with user u
        /// and password p becomes "DSN=X;UID=u;PWD=p" instead of holding an empty ";;" segment.
        /// </summary>
        private SolverenConnectionOdbc Odbc()
        {
            var (odbc, username, password) = ParseConnectionString();
            return new SolverenConnectionOdbc
            {
                ConnectionName = ConnectionName,
                Connectionstring = odbc.TrimEnd(';') + ";UID=" + username + ";PWD=" + password,
                Query = Query,
                TimeOut = TimeOut,
                DefaultSchema = DefaultSchema
            };
        }

        public override void ExecuteNonQuery(string query) => Odbc().ExecuteNonQuery(query);

        public override DataTable getDbData(bool log2TraceInfo) => Odbc().getDbData(log2TraceInfo);

        public override DataTable getDbSchema() => Odbc().getDbSchema();

        public override DataTable getDbSchema(bool addExec) => Odbc().getDbSchema(addExec);

        public override DataTable GetColumnsSchema(string schema, string tableOrView) => Odbc().GetColumnsSchema(schema, tableOrView);

        public override DataTable GetSolverenTableSchema(bool showTables) => Odbc().GetSolverenTableSchema(showTables);

        public override DataTable GetSolverenColumnSchema() => Odbc().GetSolverenColumnSchema();

        public override int getTableSize(string schema, string tableName) => Odbc().getTableSize(schema, tableName);

        public override List<Tuple<string, SqlDbType>> getImportProcedureSchema(string procedureName) => Odbc().getImportProcedureSchema(procedureName);

        public override void SetProcedureParameters(List<Tuple<string, SqlDbType>> paramsList, SqlCommand com, string[] paramStrings) =>
            Odbc().SetProcedureParameters(paramsList, com, paramStrings);

        /// <summary>
        /// The schema is loaded into the temporary ODBC object, which is dropped after the call, so
        /// it must be copied into DbSchema here or it would be lost.
        /// </summary>
        public override void GetSimpleTableSchema(bool includeColumns = true)
        {
            var odbc = Odbc();
            odbc.GetSimpleTableSchema(includeColumns);
            DbSchema = odbc.DbSchema;
        }

        public override void GetSimpleViewSchema(bool includeColumns = true)
        {
            var odbc = Odbc();
            odbc.GetSimpleViewSchema(includeColumns);
            DbSchema = odbc.DbSchema;
        }
    }
}
