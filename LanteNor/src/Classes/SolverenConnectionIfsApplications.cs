/*
 * Connection subtype that quotes identifiers with square brackets, wraps the table from
 * getDbData(true) in a new DataSet, and reports every connection as invalid.
 */
using System;
using System.Data;

namespace LanteNor.Classes
{
    public partial class SolverenConnectionIfsApplications : SolverenConnection
    {
        public SolverenConnectionIfsApplications() : base()
        {
            ConnectionType = CONN_TYPE_IFS_APPLICATIONS;
            DbSchema = new DataSet();
            LeftIdentifier = "[";
            RightIdentifier = "]";
        }

        /// <summary>
        /// Needs at least three line-break-separated parts (ODBC name, username, password); with
        /// fewer parts the indexing throws.
        /// </summary>
        private (string Odbc, string Username, string Password) ParseConnectionString()
        {
            var connParts = Connectionstring.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            return (connParts[0], connParts[1], connParts[2]);
        }

        public override System.Data.DataSet getDbData()
        {
            var ds = new System.Data.DataSet();
            var dt = getDbData(true);
            ds.Tables.Add(dt);
            return ds;
        }

        public override bool isValidConnection(bool testForServer, bool testOpenClose) => false;
    }
}
