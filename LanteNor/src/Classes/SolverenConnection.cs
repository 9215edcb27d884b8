/*
 * Defines the common base for data-source connections: subclasses supply data retrieval, schema
 * discovery, procedure parameter binding and command execution, while the base holds the settings
 * and builds SQL text. Changing the connection string, type, port, server, status or query clears
 * QueryStateIsValid; a new connection string is also parsed into parameters, and a new query
 * passes through the SetQueryArgs hook before it is stored. getInsertQuery and getUpdateQuery
 * combine column names from getDbSchema with parts of that stored query into statements with ?
 * placeholders. Static helpers decide when identifiers need brackets, build schema-qualified table
 * names and map a table's TABLE_TYPE extended property to a TableType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using NLog;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using LanteNor.Providers.LantaLioSystems;
using System.Data.Odbc;
using System.Web;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace LanteNor.Classes
{
    public abstract class SolverenConnection
    {

        /// <summary>
        /// TABLE_SCHEMA and TABLE_TYPE name ExtendedProperties keys read by GetFullTableName and
        /// GetTableType, and TABLE, BASETABLE, LINK and VIEW are among the values GetTableType
        /// compares against.
        /// </summary>
        public const string BASETABLE = "BASE TABLE";
        public const string COLUMN_NAME = "COLUMN_NAME";
        public const string CONN_TYPE_FORTNOX = "FORTNOX";
        public const string CONN_TYPE_ADOMD = "ADOMD";
        public const string CONN_TYPE_MSSQL = "MSSQL";
        public const string CONN_TYPE_ODBC = "ODBC";
        public const string CONN_TYPE_OLEDB = "OLEDB";
        public const string CONN_TYPE_OXCEED = "OXCEED";
        public const string CONN_TYPE_EXOAPI = "EXOAPI";
        public const string CONN_TYPE_IFS_APPLICATIONS = "IFS_APPLICATIONS";
        public const string DATA_TYPE = "DATA_TYPE";
        public const string FK_COLUMN_NAME = "FK_COLUMN_NAME";
        public const string FK_TABLE_NAME = "FK_TABLE_NAME";
        public const string LINK = "LINK";
        public const string PARAMETER_DEFAULT = "PARAMETER_DEFAULT";
        public const string PARAMETER_NAME = "PARAMETER_NAME";
        public const string PARAMETERS = "PARAMETERS";
        public const string PK_COLUMN_NAME = "PK_COLUMN_NAME";
        public const string PK_TABLE_NAME = "PK_TABLE_NAME";
        public const string PROCEDURE_DEFINITION = "PROCEDURE_DEFINITION";
        public const string PROCEDURE_NAME = "PROCEDURE_NAME";
        public const string PROCEDURE_PARAMETERS = "PROCEDURE_PARAMETERS";
        public const string PROCEDURE_SCHEMA = "PROCEDURE_SCHEMA";
        public const string RETURN_VALUE = "RETURN_VALUE";
        public const string TABLE = "TABLE";
        public const string TABLE_DEFINITION = "TABLE_DEFINITION";
        public const string TABLE_NAME = "TABLE_NAME";
        public const string TABLE_RETURN_VALUE = "TABLE_RETURN_VALUE";
        public const string TABLE_SCHEMA = "TABLE_SCHEMA";
        public const string TABLE_TYPE = "TABLE_TYPE";
        public const string VIEW = "VIEW";
        private int? _connectionId;
        private string _requireUserAuthenticationUsername = "";
        private string _requireUserAuthenticationPassword = "";
        public string connectionName;
        public List<Tuple<string,string>> SelectParts = new List<Tuple<string,string>>();
        private string _leftIdentifier = ""; 
        private string _rightIdentifier = "";
        private string _connectionString;
        public string _storedConnectionstring;
        private int _userCredentials;
        private int _manyTables;
        private string _connectionType;
        public DataSet DbSchema;
        public DataSet DbSchemaTables;
        public DataSet DbSchemaViews;
        public SolverenSchema SolverenSchema;
        private string _defaultschema;
        private string port;
        private string query;
        private string server;
        private string status;
        private int? timeout;
        public IDictionary<string, SolverenConnectionStringParameter> SolverenConnectionStringParameters;

        protected SolverenConnection()
        {
        }

        public abstract DataTable getDbData(bool log2TraceInfo);
        public abstract DataSet getDbData();
        public abstract List<Tuple<string, SqlDbType>> getImportProcedureSchema(string procedureName);
        public string LeftIdentifier {
            get { return _leftIdentifier; }
            set { _leftIdentifier = value; }
        }
        public string RightIdentifier {
            get { return _rightIdentifier; }
            set { _rightIdentifier = value; }
        }
        public abstract DataTable getDbSchema();
        public abstract DataTable getDbSchema(bool addExec);

        public abstract void GetSimpleTableSchema(bool includeColumns = true);
        public abstract void GetSimpleViewSchema(bool includeColumns = true);
        public abstract DataTable GetColumnsSchema(string schema, string tableOrView);
        public abstract bool isValidConnection(bool testForServer, bool testOpenClose);
        public int UserCredentials
        {
            get { return _userCredentials; }
            set { _userCredentials = value; }
        }
        public int ManyTables
        {
            get { return _manyTables; }
            set { _manyTables = value; }
        }
        public int? ConnectionID
        {
            get { return _connectionId; }
            set
            {
                if (value != _connectionId)
                {
                    _connectionId = value;
                }
            }
        }
        public string ConnectionName
        {
            get { return connectionName; }
            set
            {
                if (value != connectionName)
                {
                    connectionName = value;
                }
            }
        }
        public string RequireUserAuthenticationUsername {
            get { return _requireUserAuthenticationUsername; }
            set {
                if (value != _requireUserAuthenticationUsername) {
                    _requireUserAuthenticationUsername = value;
                }
            }
        }
        public string RequireUserAuthenticationPassword {
            get { return _requireUserAuthenticationPassword; }
            set {
                if (value != _requireUserAuthenticationPassword) {
                    _requireUserAuthenticationPassword = value;
                }
            }
        }
        /// <summary>
        /// A new connection string is parsed into SolverenConnectionStringParameters right away. An
        /// unchanged value skips that parsing.
        /// </summary>
        public string Connectionstring {
            get { return _connectionString; }
            set {
                if (value != _connectionString) {
                    _connectionString = value;
                    QueryStateIsValid = false;
                    SolverenConnectionStringParameters = SolverenConnectionStringParameter.ParseFromConnectionString(_connectionString);
                }
            }
        }
        public int TimeOut {
            // An unset timeout reads as 300; unlike the server and port setters, setting it leaves
            // QueryStateIsValid as it is.
            get { return timeout ?? 300; }
            set { timeout = value; }
        }
        public string ConnectionType {
            get { return _connectionType; }
            set {
                if (value != _connectionType) {
                    _connectionType = value;
                    QueryStateIsValid = false;
                }
            }
        }
        public string DefaultSchema {
            // Empty string and null both read as null, so callers need test only for null.
            get { return (_defaultschema != null && _defaultschema != "") ? _defaultschema : null; }
            set {
                if (value != _defaultschema) {
                    _defaultschema = value;
                }
            }
        }
        public string Port {
            get { return port; }
            set {
                if (value != port) {
                    port = value;
                    QueryStateIsValid = false;
                }
            }
        }
        public string Query
        {
            get { return query; }
            set
            {
                if (value != query)
                {
                    query = value;
                    QueryStateIsValid = false;
                    // The stored text is the SetQueryArgs result, and the next assignment is
                    // compared against that stored text; the base hook returns its input
                    // unchanged.
                    query = SetQueryArgs(query);
                }
            }
        }
        /// <summary>
        /// Starts false; the change-detecting setters above clear it, while the name, schema,
        /// timeout and credential setters leave it alone.
        /// </summary>
        public bool QueryStateIsValid
        {
            get;
            set;
        }

        public string Server
        {
            get { return server; }
            set
            {
                if (value != server)
                {
                    server = value;
                    QueryStateIsValid = false;
                }
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                if (value != status)
                {
                    status = value;
                    QueryStateIsValid = false;
                }
            }
        }

        /// <summary>
        /// Matches one of the four keywords as a whole word in any case: "select * from t" is true,
        /// "EXEC GetData" false, and "Update_Items" false because the underscore is a word
        /// character.
        /// </summary>
        public static bool stdSql(string query)
        {
            string pattern = "(SELECT|INSERT|UPDATE|DELETE)";
            Regex RE = new Regex(@"\b" + pattern + @"\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return RE.Match(query).Success;
        }

        /// <summary>
        /// Already-bracketed names come back unchanged. Otherwise a name needs brackets when its
        /// first character is not a letter or a later one is not a letter, digit, underscore or
        /// dot: "Order Date" gives "[Order Date]", "1st" gives "[1st]", "dbo.Sales" stays. Names
        /// containing ( ) , or * count as expressions and are left as they are, unless istable
        /// forces brackets on every name, as in "Sales" to "[Sales]".
        /// </summary>
        public static string BracketName(string name, bool istable)
        {
            if (name.Length > 1 && name[0] == '[' && name[name.Length - 1] == ']')
            {
                return name;
            }
            bool hasSpace = false;
            //name is not expression
            if (!IsExpression(name))
            {
                for (int i = 0; i < name.Length && !hasSpace; ++i)
                {
                    var c = name[i];
                    hasSpace = i == 0 ?
                        !Char.IsLetter(c) :
                        !(Char.IsLetterOrDigit(c) || c == '_' || c == '.');
                }
            }
            hasSpace = istable ? true : hasSpace;
            if (!hasSpace)
                return name;

            return String.Format("[{0}]", name);

        }

        private static readonly char[] _expressionChars = "(),*".ToCharArray();

        private static bool IsExpression(string name)
        {
            return name.IndexOfAny(_expressionChars) > -1;
        }

      
        /// <summary>
        /// The schema is prefixed as it stands and only when the TABLE_SCHEMA extended property
        /// holds a string, while the table name is always bracketed: schema "dbo" with "Sales"
        /// gives "dbo.[Sales]".
        /// </summary>
        public static string GetFullTableName(DataTable table) {
            var sb = new StringBuilder();
            if ((table.ExtendedProperties[TABLE_SCHEMA]) is string schema) {
                sb.AppendFormat("{0}.", schema);
            }
            sb.Append(BracketName(table.TableName, true));
            return sb.ToString();
        }

        /// <summary>
        /// Comparison is case-sensitive, so "ALIAS" and "Alias" are listed separately; a missing
        /// property or any other value, including lower-case "table", falls through to Procedure.
        /// </summary>
        public static TableType GetTableType(DataTable table) {

            switch (table.ExtendedProperties[TABLE_TYPE] as string) {
                case TABLE:
                    return TableType.Table;
                case BASETABLE:
                    return TableType.Table;
                case LINK:
                case VIEW:
                    return TableType.View;
                case "ALIAS":
                    return TableType.Alias;
                case "Alias":
                    return TableType.Alias;
                default:
                    return TableType.Procedure;
            }
        }

        public bool IsLantaLioProcedure() {
            // Reads the Query property, so a null query throws NullReferenceException; an empty or
            // separator-only query has no words and returns false. Only the first word is checked.
            string[] words = Query.Split(new char[] { '\n', '\r', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) {
                return false;
            }
            if (SolverenCore.ContainsCi(words[0], "LantaLio")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a query for the Insert function that calls this connection.
        /// </summary>
        public string getInsertQuery()
        {
            if (isValidInsertProcedure()) {
                return null;
            }
            // The target table name is item 16 of the first schema row, so an empty schema throws
            // IndexOutOfRangeException; item 0 of each row becomes a field with a ? placeholder.
            DataTable schema = getDbSchema();
            string output = "INSERT INTO " + schema.Rows[0].ItemArray[16] + " (";

            string fields = "";
            string values = "";

            foreach (DataRow row in schema.Rows)
            {
                if (fields == "")
                {
                    fields += row.ItemArray[0];
                    values += "?";
                }
                else
                {
                    fields = fields + "," + row.ItemArray[0];
                    values = values + ",?";
                }
            }
            
            // Each tuple from the stored query's where parts adds its Item1 to the field list and
            // its Item2 to the value list as written, after the placeholder columns. Example: rows
            // A and B with one part (C, v) give "INSERT INTO T (A,B,C) VALUES (?,?,v)".
            foreach (Tuple<string,string> t in SolverenCore.GetWhereParts(query)) {
                fields = fields + "," + t.Item1;
                values = values + "," + t.Item2;
            }

            output = output + fields + ") VALUES (" + values + ")";
            return output;
        }

        /// <summary>
        /// Returns a query for the Update function that calls this connection.
        /// </summary>
        public string getUpdateQuery(int ValuePosition)
        {
            // ValuePosition is 1-based: the matching schema row becomes the SET column and every
            // other row an AND test. With rows A, B, C and ValuePosition 2 the text is "UPDATE T
            // SET B = ? ", then the where clause, then "AND A = ? AND C = ? ", so parameters bind
            // as SET value, where-clause values, then the others in row order. A position outside
            // the rows emits no SET.
            DataTable schema = getDbSchema();
            string output = "UPDATE " + schema.Rows[0].ItemArray[16] + " ";
            string wheres = "";
            int i = 0;

            foreach (DataRow row in schema.Rows)
            {
                if (i + 1 == ValuePosition)
                    output = output + "SET " + row.ItemArray[0] + " = ? ";
                else
                    wheres = wheres + "AND " + row.ItemArray[0] + " = ? ";
                i++;
            }
            string whereClause = SolverenCore.StripWhereClause(query);
            // When the stored query has no where clause, "WHERE 1 = 1 " gives the AND terms
            // something to follow.
            if (whereClause == "")
                whereClause = "WHERE 1 = 1 ";
            return output + whereClause + " " + wheres;
        }

        public bool isValidInsertProcedure() {
            return false;
        }

        public abstract void SetProcedureParameters(List<Tuple<string, SqlDbType>> paramsList, SqlCommand com, string[] paramStrings);

        /// <summary>
        /// Called from the Query setter on every change; an override can rewrite the query text,
        /// and its result is what Query returns and what the statement builders read.
        /// </summary>
        protected virtual string SetQueryArgs(string s)
        {
            return s;
        }

        public abstract void ExecuteNonQuery(string query);
        /// <summary>
        /// Opens an IPv4 TCP connection and waits at most 500 ms; the result is true only when the
        /// wait ends in time and the socket reports connected. The port argument is used, not the
        /// Port property. Failures such as an unresolvable address are logged through TraceInfo and
        /// give false, and the using block disposes the socket either way.
        /// </summary>
        protected bool TestForServer(string address, int port)
        {

            int timeOut = 500;
            bool isConnected = false;
      try {
        using (System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
          IAsyncResult result = s.BeginConnect(address, port, null, null);
          isConnected = result.AsyncWaitHandle.WaitOne(timeOut, true) && s.Connected;
          s.Close();
        }
        return isConnected;
      } catch (Exception ex) {
        TraceInfo.DebugTraceInfo($"SolverenConnection.TestForServer: {ex.GetType()}: {ex.Message}");
        return false;
      }
        }

        public abstract DataTable GetSolverenTableSchema(bool showTables);

        public abstract DataTable GetSolverenColumnSchema();

        public abstract int getTableSize(string schema, string tableName);

    }
}
