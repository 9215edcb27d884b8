/*
 * Builds connection objects from stored settings and defines what a connection store must provide.
 * The abstract members leave reading, saving and name lookup to subclasses. The static
 * GetSolverenConnection overloads map a type string to one of four concrete connection classes and
 * then copy the given fields onto the new object. Every overload repeats the same type chain, so a
 * new connection type has to be added to all six; any overload left out would quietly build an
 * ODBC connection for that type. Nothing here opens a connection or checks that the copied values
 * are valid.
 */
using System;
using System.Xml.Serialization;
using LanteNor.Classes;

namespace LanteNor.DataService
{
    /// <summary>
    /// Base for connection stores. Subclasses supply the file handling and lookup. The static
    /// GetSolverenConnection overloads build a concrete connection from stored fields, and each longer
    /// overload sets more fields on top of the ones the shorter overloads set.
    /// </summary>
    public abstract class SolverenConnectionService
    {
        /// <summary>
        /// The abstract members are not called from this class. Each subclass decides where its
        /// file lives and how connections are loaded, saved and found by name.
        /// </summary>
        public abstract string FileName();
        public abstract void ReadConnectionsFromFile();
        public abstract SolverenConnection GetConnectionByName(string connectionName);
        public abstract SolverenConnection GetNewConnectionByName(string connectionName);
        public abstract void SaveConnectionsToFile();

        /// <summary>
        /// The type match ignores case, and any value not listed falls back to ODBC. ConnectionType
        /// is always stored in the canonical upper-case form. A null connectionType throws a
        /// NullReferenceException at the Equals call.
        /// </summary>
        public static SolverenConnection GetSolverenConnection(
                        string connectionName,
                        string connectionstring,
                        string connectionType,
                        string server,
                        string port,
                        string defaultschema
                     )
        {
            // Every branch of the if chain below assigns this variable, so the compiler treats it
            // as definitely assigned before the shared field copies.
            SolverenConnection solverenConnection;
            // An OrdinalIgnoreCase match does not depend on culture, so "mssql", "MsSql" and
            // "MSSQL" all take this branch.
            if (connectionType.Equals("MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionMssql();
                // The canonical text is stored rather than the caller's text. An input of "mssql"
                // ends up as "MSSQL" on the object.
                solverenConnection.ConnectionType = "MSSQL";
            }
            else if (connectionType.Equals("OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                // For example, "oledb" produces a SolverenConnectionOledb whose ConnectionType is
                // "OLEDB".
                solverenConnection = new SolverenConnectionOledb();
                solverenConnection.ConnectionType = "OLEDB";
            }
            else if (connectionType.Equals("IFS_APPLICATIONS", StringComparison.OrdinalIgnoreCase))
            {
                // The whole string must match, underscore included, so "IFS APPLICATIONS" with a
                // space falls through to ODBC.
                solverenConnection = new SolverenConnectionIfsApplications();
                solverenConnection.ConnectionType = "IFS_APPLICATIONS";
            }
            else
            {
                // Unknown or misspelled types are not rejected. They silently become ODBC
                // connections.
                solverenConnection = new SolverenConnectionOdbc();
                solverenConnection.ConnectionType = "ODBC";
            }
            // The remaining fields are copied exactly as given. A null server, port or schema
            // stays null on the object.
            solverenConnection.ConnectionName = connectionName;
            solverenConnection.Connectionstring = connectionstring;
            solverenConnection.Server = server;
            // Port is stored as a string and is not parsed here, so a non-numeric value is
            // accepted as it is.
            solverenConnection.Port = port;
            solverenConnection.DefaultSchema = defaultschema;
            return solverenConnection;
        }

        /// <summary>
        /// Same as the shorter overload, but also sets ConnectionID.
        /// </summary>
        public static SolverenConnection GetSolverenConnection(
                                    string connectionName,
                                    string connectionstring,
                                    string connectionType,
                                    string server,
                                    string port,
                                    string defaultschema,
                                   int connectionID
                                 )
        {
            // This chain must stay identical to the other overloads. The same type string should
            // give the same concrete class whichever overload a caller uses.
            SolverenConnection solverenConnection;
            if (connectionType.Equals("MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionMssql();
                solverenConnection.ConnectionType = "MSSQL";
            }
            else if (connectionType.Equals("OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionOledb();
                solverenConnection.ConnectionType = "OLEDB";
            }
            else if (connectionType.Equals("IFS_APPLICATIONS", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionIfsApplications();
                solverenConnection.ConnectionType = "IFS_APPLICATIONS";
            }
            else
            {
                solverenConnection = new SolverenConnectionOdbc();
                solverenConnection.ConnectionType = "ODBC";
            }
            // These copies match the shorter overload line for line. The only extra step in this
            // overload is the ConnectionID assignment below.
            solverenConnection.ConnectionName = connectionName;
            solverenConnection.Connectionstring = connectionstring;
            solverenConnection.Server = server;
            solverenConnection.Port = port;
            solverenConnection.DefaultSchema = defaultschema;
            // The non-nullable argument is widened into ConnectionID, which must be nullable
            // because the longer overloads assign an int? to it. Only this overload is sure to set
            // a value.
            solverenConnection.ConnectionID = connectionID;
            return solverenConnection;
        }

        /// <summary>
        /// Adds the timeout. A null timeout becomes 300.
        /// </summary>
        public static SolverenConnection GetSolverenConnection(
                                    string connectionName,
                                    string connectionstring,
                                    string connectionType,
                                    string server,
                                    string port,
                                    string defaultschema,
                                   int? connectionID,
                                   int? timeout
                                 )
        {
            // From this overload on, connectionID is nullable and is assigned without a default. A
            // null ID therefore stays null, unlike the timeout.
            SolverenConnection solverenConnection;
            if (connectionType.Equals("MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionMssql();
                solverenConnection.ConnectionType = "MSSQL";
            }
            else if (connectionType.Equals("OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionOledb();
                solverenConnection.ConnectionType = "OLEDB";
            }
            else if (connectionType.Equals("IFS_APPLICATIONS", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionIfsApplications();
                solverenConnection.ConnectionType = "IFS_APPLICATIONS";
            }
            else
            {
                solverenConnection = new SolverenConnectionOdbc();
                solverenConnection.ConnectionType = "ODBC";
            }
            solverenConnection.ConnectionName = connectionName;
            solverenConnection.Connectionstring = connectionstring;
            solverenConnection.Server = server;
            solverenConnection.Port = port;
            solverenConnection.DefaultSchema = defaultschema;
            // No fallback is applied here. Callers that need an ID must check for null themselves.
            solverenConnection.ConnectionID = connectionID;
            // 300 is used whenever the stored timeout is null. A stored 0 is kept as it is.
            solverenConnection.TimeOut = timeout ?? 300;
            return solverenConnection;
        }

        /// <summary>
        /// Adds UserCredentials, where null becomes 0.
        /// </summary>
        public static SolverenConnection GetSolverenConnection(
                                    string connectionName,
                                    string connectionstring,
                                    string connectionType,
                                    string server,
                                    string port,
                                    string defaultschema,
                                   int? connectionID,
                                   int? timeout,
                                   int? userCredentials
                                 )
        {
            // This overload builds on the timeout overload by also setting the credential flag.
            SolverenConnection solverenConnection;
            if (connectionType.Equals("MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionMssql();
                solverenConnection.ConnectionType = "MSSQL";
            }
            else if (connectionType.Equals("OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionOledb();
                solverenConnection.ConnectionType = "OLEDB";
            }
            else if (connectionType.Equals("IFS_APPLICATIONS", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionIfsApplications();
                solverenConnection.ConnectionType = "IFS_APPLICATIONS";
            }
            else
            {
                solverenConnection = new SolverenConnectionOdbc();
                solverenConnection.ConnectionType = "ODBC";
            }
            solverenConnection.ConnectionName = connectionName;
            solverenConnection.Connectionstring = connectionstring;
            solverenConnection.Server = server;
            solverenConnection.Port = port;
            solverenConnection.DefaultSchema = defaultschema;
            solverenConnection.ConnectionID = connectionID;
            // The timeout rule is the same as in the shorter overload: null gives 300, and any
            // other value, 0 included, is kept.
            solverenConnection.TimeOut = timeout ?? 300;
            // Null becomes 0 and any given number is kept, so a stored 1 stays 1.
            solverenConnection.UserCredentials = userCredentials ?? 0;
            return solverenConnection;
        }

        /// <summary>
        /// Adds stored credentials. The raw connection string is kept in _storedConnectionstring,
        /// and the #SolverenCredUserName and #SolverenCredPassword placeholders are filled in the working
        /// Connectionstring.
        /// </summary>
        public static SolverenConnection GetSolverenConnection(
                                    string connectionName,
                                    string connectionstring,
                                    string connectionType,
                                    string server,
                                    string port,
                                    string defaultschema,
                                   int? connectionID,
                                   int? timeout,
                                   int? userCredentials,
                                   string userNameHash,
                                   string passwordHash
                                 )
        {
            // From this overload on, the connection string is treated as a template with
            // credential placeholders, not as a final value.
            SolverenConnection solverenConnection;
            if (connectionType.Equals("MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionMssql();
                solverenConnection.ConnectionType = "MSSQL";
            }
            else if (connectionType.Equals("OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionOledb();
                solverenConnection.ConnectionType = "OLEDB";
            }
            else if (connectionType.Equals("IFS_APPLICATIONS", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionIfsApplications();
                solverenConnection.ConnectionType = "IFS_APPLICATIONS";
            }
            else
            {
                solverenConnection = new SolverenConnectionOdbc();
                solverenConnection.ConnectionType = "ODBC";
            }

            // ConnectionName is set before the Replace call. If that call throws on a null string,
            // the exception leaves the method and the half-filled object is never returned.
            solverenConnection.ConnectionName = connectionName;
            // The template with its placeholders is kept separately, so saving it back does not
            // write the filled-in credentials.
            solverenConnection._storedConnectionstring = connectionstring;
            // The user name is replaced first, then the password. If the user name value itself
            // contains "#SolverenCredPassword", that text is then replaced by the password too.
            // String.Replace throws if connectionstring is null. A null replacement value removes
            // the placeholder.
            solverenConnection.Connectionstring = connectionstring.Replace("#SolverenCredUserName", userNameHash).Replace("#SolverenCredPassword", passwordHash);
            // The fields from here on are set the same way as in the shorter overloads.
            solverenConnection.Server = server;
            solverenConnection.Port = port;
            solverenConnection.DefaultSchema = defaultschema;
            solverenConnection.ConnectionID = connectionID;
            solverenConnection.TimeOut = timeout ?? 300;
            solverenConnection.UserCredentials = userCredentials ?? 0;
            // The values used to fill the placeholders are also kept on the object, so they are
            // held both inside Connectionstring and in these two properties.
            solverenConnection.RequireUserAuthenticationUsername = userNameHash;
            solverenConnection.RequireUserAuthenticationPassword = passwordHash;
            return solverenConnection;
        }

        /// <summary>
        /// The fullest overload. It also sets ManyTables and the identifier quote strings.
        /// </summary>
        public static SolverenConnection GetSolverenConnection(
                                    string connectionName,
                                    string connectionstring,
                                    string connectionType,
                                    string server,
                                    string port,
                                    string defaultschema,
                                    int? connectionID,
                                    int? timeout,
                                    int? userCredentials,
                                    string userNameHash,
                                    string passwordHash,
                                    int? manyTables,
                                    string leftIdentifier,
                                    string rightIdentifier
                                 )
        {
            // This chain matches the other overloads, so the type mapping is the same whichever
            // overload a caller uses.
            SolverenConnection solverenConnection;
            if (connectionType.Equals("MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionMssql();
                solverenConnection.ConnectionType = "MSSQL";
            }
            else if (connectionType.Equals("OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionOledb();
                solverenConnection.ConnectionType = "OLEDB";
            }
            else if (connectionType.Equals("IFS_APPLICATIONS", StringComparison.OrdinalIgnoreCase))
            {
                solverenConnection = new SolverenConnectionIfsApplications();
                solverenConnection.ConnectionType = "IFS_APPLICATIONS";
            }
            else
            {
                solverenConnection = new SolverenConnectionOdbc();
                solverenConnection.ConnectionType = "ODBC";
            }

            solverenConnection.ConnectionName = connectionName;
            // This overload also keeps the unfilled template separate from the working string.
            solverenConnection._storedConnectionstring = connectionstring;
            // For example, the template "User
            // Id=#SolverenCredUserName;Password=#SolverenCredPassword" with the values u1 and p1
            // becomes "User Id=u1;Password=p1". A template that has no placeholders passes through
            // unchanged.
            solverenConnection.Connectionstring = connectionstring.Replace("#SolverenCredUserName", userNameHash).Replace("#SolverenCredPassword", passwordHash);
            solverenConnection.Server = server;
            solverenConnection.Port = port;
            solverenConnection.DefaultSchema = defaultschema;
            solverenConnection.ConnectionID = connectionID;
            // Timeout and credential flag get the same defaults as in the shorter overloads, 300
            // and 0.
            solverenConnection.TimeOut = timeout ?? 300;
            solverenConnection.UserCredentials = userCredentials ?? 0;
            solverenConnection.RequireUserAuthenticationUsername = userNameHash;
            solverenConnection.RequireUserAuthenticationPassword = passwordHash;
            // A null ManyTables becomes 0, the same default the credential flag gets.
            solverenConnection.ManyTables = manyTables ?? 0;
            // Null identifiers become empty strings, so identifiers can be wrapped without null
            // checks. With "[" and "]" a column col becomes [col].
            solverenConnection.LeftIdentifier = leftIdentifier ?? "";
            // The right quote is set on its own, so pairs that differ, such as "[" and "]", and
            // pairs that match, such as a backtick on both sides, both work.
            solverenConnection.RightIdentifier = rightIdentifier ?? "";
            // The object is returned as a SolverenConnection, so callers see the base type
            // whichever concrete class was built.
            return solverenConnection;
        }

    }
}
