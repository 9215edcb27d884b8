/*
 * Keeps an admin database connection and an in-memory help index that is saved to an XML file.
 * SolverenAdminConnection sends SQL to a SolverenConnection by setting its Query and then calling
 * getDbData, and it reads scalar results from the first cell of the first row. SolverenHelpService
 * works on the shared Globals.PelbeRo.HelpIndex list. ReadHelpFromFile clears the list and refills
 * it from DataDirectory plus FileName, the lookups scan the list, and SaveHelpToFile writes it
 * back. Only IndexName and Helpstring are stored in the file, so the other SolverenHelp fields get
 * fixed defaults when it is loaded again.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using LanteNor.Classes;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System.IO;
using System.Xml;

namespace PelbeRo.Classes
{
    public class SolverenAdminConnection
    {
        /// <summary>
        /// The credentials and the auto-login value are stored as given, with no checks.
        /// </summary>
        public SolverenAdminConnection( SolverenConnection connection, string username, string password, string autoLogin, string authenticationMethod )
        {
            Connection = connection;
            Username = username;
            Password = password;
            AutoLogin = autoLogin;
            // A null or empty method falls back to "UsernameAndPassword", so AuthenticationMethod
            // is never empty after construction.
            AuthenticationMethod = string.IsNullOrEmpty( authenticationMethod ) ? "UsernameAndPassword" : authenticationMethod;
            DocumentExpandedNodeState = new System.Collections.Generic.List<string>();
            DocumentExpandedNodeState.Add( "Documents" );
        }
        public string AutoLogin { get; set; }
        public SolverenConnection Connection { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
        public string AuthenticationMethod { get; set; }

        /// <summary>
        /// This is a public field, not a property, and it starts as a one-item list holding
        /// "Documents".
        /// </summary>
        public System.Collections.Generic.List<string> DocumentExpandedNodeState;

        public void ExecuteNonQuery( string query )
        {
            Connection.ExecuteNonQuery( query );
        }

        /// <summary>
        /// The INSERT returns the new row's ID through its OUTPUT clause, so one round trip both
        /// creates the folder and yields its key.
        /// </summary>
        public int AddFolder( string foldername, int parentId )
        {
            // Single quotes in foldername are doubled, so "Year's end" is sent as 'Year''s end'. A
            // null name turns into nothing between the quotes. Published, Status, Created and
            // CreatedBY get fixed values.
            string insert = "insert into " + "SOLVEREN_Document "
                + "(ParentId, "
                + "Published, " + "Description, " + "Status, " + "Created, " + "CreatedBY, " + "ClientId)" + "  "
                + "output inserted.ID" + " "
                + "values(" + parentId.ToString() + ", " + "1 , '" + foldername?.Replace( "'", "''" ) + "', '" + "folder" + "', " + "getdate()" + ", " + "'admin', " + "59" + " )";
            // The SQL is passed by assigning Connection.Query before calling getDbData, the same
            // pattern VersionNumber uses.
            Connection.Query = insert;
            DataSet dt = Connection.getDbData();
            // Rows[0] throws when the result set has no rows.
            return System.Convert.ToInt32( dt.Tables[0].Rows[0].ItemArray[0] );
        }

        public string VersionNumber()
        {
            // When SOLVEREN_Version is empty, MAX returns NULL, and the returned text is that of
            // DBNull.Value rather than a number.
            Connection.Query = "SELECT MAX(VersionId) FROM SOLVEREN_Version";
            DataSet dt = Connection.getDbData();
            return dt.Tables[0].Rows[0].ItemArray[0].ToString();
        }

        /// <summary>
        /// MemberwiseClone copies references, so the clone shares the same Connection object and
        /// the same DocumentExpandedNodeState list with the original.
        /// </summary>
        public SolverenAdminConnection ShallowClone()
        {
            return (SolverenAdminConnection)MemberwiseClone();
        }
    }


    /// <summary>
    /// A plain holder pairing a numeric ID with a help name.
    /// </summary>
    public class SolverenHelpHeader
    {
        int iD;
        string helpName;

        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }

        public string HelpName
        {
            get { return helpName; }
            set { helpName = value; }
        }

        public SolverenHelpHeader(int id, string helpName)
        {
            this.iD = id;
            this.helpName = helpName;
        }

    }

    public class SolverenHelpService
    {

        /// <summary>
        /// The name is relative. Reading and saving both combine it with
        /// Globals.PelbeRo.DataDirectory, so setting FileName redirects both.
        /// </summary>
        static string fileName = "SolverenHelp.xml";

        /// <summary>
        /// While this is false, ReadHelpFromFile and SaveHelpToFile always go on to the plain XML
        /// methods.
        /// </summary>
        static bool useEncryption = false;

        public SolverenHelpService()
        {

        }

        public static string FileName{ get => fileName; set => fileName = value; }

        /// <summary>
        /// The to-do argument comes before to-test here, matching the SolverenHelp constructor.
        /// </summary>
        public static SolverenHelp GetRepoHelp(string indexName, string helpstring, int helpHeaderID, string todo, string totest, string prio)
        {
           return new SolverenHelp(indexName, helpstring, helpHeaderID, todo, totest, prio);
        }

        public static void ReadHelpFromFile()
        {
            // The clear runs before every other check. With encryption on, or with no file
            // present, the index ends up empty instead of keeping old entries.
            Globals.PelbeRo.HelpIndex.Clear();

            if (useEncryption)
            {
                TraceInfo.DebugTraceInfo("We don't support help with encryption, but we can ...");
                return;
            }
            ReadHelpFromFileWithoutDecryption();
        }

        public static SolverenHelp GetHelpByName(string IndexName)
        {
            // A linear scan where the first match wins when names repeat. It returns the stored
            // instance itself, so changes to it show up in the index, and it returns null when no
            // name matches.
            foreach (SolverenHelp help in Globals.PelbeRo.HelpIndex)
            {
                if (help.IndexName == IndexName)
                    return help;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetHelpByName, this returns a new SolverenHelp, so the caller can change it without
        /// touching the index. Status is not copied and starts empty.
        /// </summary>
        public static SolverenHelp GetNewHelpByName( string IndexName )
        {
            foreach( SolverenHelp help in Globals.PelbeRo.HelpIndex )
            {
                if( help.IndexName == IndexName )
                {
                    string indexname = help.IndexName;
                    string helpstring = help.Helpstring;
                    int helpHeaderID = help.HelpHeaderID;
                    string totest = help.ToTest;
                    string todo = help.ToDo;
                    string prio = help.Prio;
                    return GetRepoHelp( indexname, helpstring, helpHeaderID, todo, totest, prio );
                }
            }
            return null;
        }

        public static void ReadHelpFromFileWithoutDecryption()
        {
            try
            {
                // A missing file returns silently. Calling this method directly, without
                // ReadHelpFromFile, appends to the current index and can create duplicates.
                if (!System.IO.File.Exists(System.IO.Path.Combine(Globals.PelbeRo.DataDirectory, fileName)))
                    return;

                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(Globals.PelbeRo.DataDirectory, fileName)))
                {
                    // Every node in the document is visited, and nesting is not checked, so a Help
                    // element at any depth is loaded.
                    while (reader.Read())
                    {
                        // Only detect start elements.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Help")
                            {
                                // Attributes are read by position, not by name: attribute 0 must
                                // be IndexName and attribute 1 Helpstring, the order
                                // SaveHelpToFileWithoutEncryption writes them. A Help element with
                                // fewer than two attributes throws, and the catch below traces it and
                                // stops loading, keeping only the topics added so far. Header ID
                                // is always 1 and the to-do, to-test and priority fields are
                                // empty, because the file stores none of them.
                                SolverenHelp h = new SolverenHelp(reader.GetAttribute(0), reader.GetAttribute(1), 1, "", "", "");
                                Globals.PelbeRo.HelpIndex.Add(h);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including malformed XML, are only traced and never rethrown. Topics
                // added before the failure stay in the index.
                TraceInfo.DebugTraceInfo("Error in ReadHelpFromFile! " + ex.ToString());
            }
        }

        public static void SaveHelpToFile()
        {
            if (useEncryption)
            {
                TraceInfo.DebugTraceInfo("We don't support help with encryption, but we can ...");
                return;
            }
            SaveHelpToFileWithoutEncryption();
        }

        public static void SaveHelpToFileWithoutEncryption()
        {
            // Builds a Helps root with one Help child per index entry, in index order. A null
            // value leaves that attribute out, because SetAttributeValue removes an attribute when
            // given null.
            System.Xml.Linq.XDocument doc = new System.Xml.Linq.XDocument();
            System.Xml.Linq.XElement raiz = new System.Xml.Linq.XElement("Helps");

            foreach (var help in Globals.PelbeRo.HelpIndex)
            {
                System.Xml.Linq.XElement helpTopic = new System.Xml.Linq.XElement("Help");

                helpTopic.SetAttributeValue("IndexName", help.IndexName);
                helpTopic.SetAttributeValue("Helpstring", help.Helpstring);
                raiz.Add(helpTopic);
            }

            doc.Add(raiz);
            // Overwrites any existing file. Unlike the reader, this method catches no I/O
            // exceptions, so they reach the caller.
            doc.Save(System.IO.Path.Combine(Globals.PelbeRo.DataDirectory, fileName));
        }
    }

    /// <summary>
    /// A mutable help topic. Only IndexName and Helpstring are saved to the file.
    /// </summary>
    public class SolverenHelp
    {
        string indexName;
        string helpstring;
        int helpHeaderID;
        string status;

        string toDo;
        string toTest;
        string prio;

        public SolverenHelp(string indexName, string helpstring, int helpHeaderID, string todo, string totest, string prio )
        {
            this.indexName = indexName;
            this.helpstring = helpstring;
            this.helpHeaderID = helpHeaderID;
            // Status cannot be set through the constructor and always starts as an empty string.
            status = "";

            this.toDo = todo;
            this.toTest = totest;
            this.prio = prio;
        }

        public string IndexName
        {
            get { return indexName; }
            set { indexName = value; }
        }

        public string Helpstring
        {
            get { return helpstring; }
            set { helpstring = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public string ToDo
        {
            get { return toDo; }
            set { toDo = value; }
        }

        public string ToTest
        {
            get { return toTest; }
            set { toTest = value; }
        }

        public string Prio
        {
            get { return prio; }
            set { prio = value; }
        }
 
        public int HelpHeaderID
        {
            get { return helpHeaderID; }
            set { helpHeaderID = value; }
        }

    }

}
