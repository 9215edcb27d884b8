/*
 * Keeps the admin connection profiles in the shared Globals.PelbeRo.AdminConnections list and
 * moves them to and from an XML file in the data directory named by FileName.
 * ReadConnectionsFromFile clears the list and refills it through the decrypting or plain reader,
 * as useEncryption chooses. SaveConnectionsToFile writes the list back through the matching
 * writer. The two lookup methods work on the in-memory list only, so their changes reach the file
 * only on the next save. The unreadFile flag links reading and saving: a failed decrypting read of
 * an existing file makes every later save throw until ReadConnectionsFromFile runs again without
 * error.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using LanteNor.DataService;
using LanteNor.Classes;
using PelbeRo.Classes;

namespace PelbeRo.DataService
{
    /// <summary>
    /// Admin connection profiles held in Globals.PelbeRo.AdminConnections and kept in an XML file
    /// under the data directory.
    /// </summary>
    public class SolverenAdminConnectionService
    {
        /// <summary>
        /// Fixed at true, so ReadConnectionsFromFile and SaveConnectionsToFile always take the
        /// encrypted branches, which use the key from settings.
        /// </summary>
        private static readonly bool useEncryption = true;
        // Set while the file is there but could not be read, so that no save writes over it.
        private static bool unreadFile;
        /// <summary>
        /// Bare file name that every read and save joins to Globals.PelbeRo.DataDirectory; changing
        /// it redirects all of them and changes the text of the save error.
        /// </summary>
        public static string FileName
        {
            get;
            set;
        } = "SolverenAdminDBC.xml";

        public static void ReadConnectionsFromFile()
        {
            // The list is cleared before reading, so a missing or unreadable file leaves no
            // profiles at all; an unreadable one is kept from being saved over.
            Globals.PelbeRo.AdminConnections.Clear();
            // Reset here so only the read starting now decides whether saving is blocked; only the
            // decrypting reader's catch sets the flag again.
            unreadFile = false;

            if (useEncryption)
            {
                ReadConnectionsFromFileWithDecryption();
            }
            else
            {
                ReadConnectionsFromFileWithoutDecryption();
            }
        }
        /// <summary>
        /// Changes the user name and password of every profile whose connection name equals
        /// connectionName exactly (ordinal, case-sensitive). Duplicates are all changed, and no
        /// match changes nothing. Nothing is written to the file until SaveConnectionsToFile runs.
        /// </summary>
        public static void UpdateConnection(string connectionName, string userName, string password)
        {
            foreach (SolverenAdminConnection conn in Globals.PelbeRo.AdminConnections)
            {
                if (conn.Connection.ConnectionName == connectionName)
                {
                    conn.Username = userName;
                    conn.Password = password;
                }
            }
        }
        /// <summary>
        /// Returns the first profile whose connection name matches exactly, or null when none does,
        /// so callers must check for null.
        /// </summary>
        public static SolverenAdminConnection GetConnectionByName(string connectionName)
        {
            foreach (SolverenAdminConnection conn in Globals.PelbeRo.AdminConnections)
            {
                if (conn.Connection.ConnectionName == connectionName)
                {
                    return conn;
                }
            }

            return null;
        }
        /// <summary>
        /// Streams the file with XmlReader and builds a profile from every element named Connection
        /// at any depth. It takes attributes by position rather than by name, so the order the save
        /// methods write is what gives the indices their meaning. Any exception, including a
        /// missing file, is swallowed and leaves the profiles added so far; this path never sets
        /// unreadFile.
        /// </summary>
        public static void ReadConnectionsFromFileWithoutDecryption()
        {
            // Local DB Connections
            try
            {   
                using (var reader = XmlReader.Create(Path.Combine(Globals.PelbeRo.DataDirectory, FileName)))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Connection")
                            {
                                int? port = null;
                                // A value that does not parse as an Int32, or a null from
                                // GetAttribute, leaves port null. GetAttribute(int) throws for an
                                // index past the element's attribute count, which ends the read
                                // through the catch.
                                if (Int32.TryParse(reader.GetAttribute(6), out int holder)) { port = holder; }

                                SolverenAdminConnection conn = new SolverenAdminConnection(SolverenConnectionService.GetSolverenConnection(reader.GetAttribute(0), reader.GetAttribute(1),
                                                        reader.GetAttribute(2), reader.GetAttribute(3), reader.GetAttribute(4), reader.GetAttribute(5), null, port, 0, "", ""),
                                                        reader.GetAttribute(2), reader.GetAttribute(3), reader.GetAttribute(4), reader.GetAttribute(5));
                                Globals.PelbeRo.AdminConnections.Add(conn);
                            }

                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any error, such as a missing file, wrong key or short attribute list, is swallowed and
        /// leaves whatever profiles were added before it; an error on a file that is there is traced
        /// and keeps the file from being saved over.
        /// </summary>
        public static void ReadConnectionsFromFileWithDecryption()
        {
            // Local DB Connections
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Load(Path.Combine(Globals.PelbeRo.DataDirectory, FileName));
                // An empty AdminConnectionKey falls back to Crypto.defaultInputkey. Once
                // SaveConnectionsToFile has generated a key, the file is read with that key as
                // stored in the settings file.
                string inputkey = (Globals.PelbeRo.Settings.AdminConnectionKey != "") ? Globals.PelbeRo.Settings.AdminConnectionKey : Crypto.defaultInputkey;
                // Decrypts the loaded document in place, so the SelectNodes below sees plain
                // Connection elements under a Connections root.
                Crypto.Decrypt(xmlDoc, inputkey);
                foreach (XmlNode node in xmlDoc.SelectNodes("Connections/Connection"))
                {
                    // Five attributes is the shortest form read: the connection gets only its name
                    // and connection string, with the other text fields empty. Attributes 2 to 4
                    // go to the profile, and its fourth argument is null.
                    if (node.Attributes.Count == 5)
                    {
                        SolverenAdminConnection conn = new SolverenAdminConnection(SolverenConnectionService.GetSolverenConnection(node.Attributes[0].InnerText, node.Attributes[1].InnerText, "", "", "", "", null, null, 0, "", ""),
                                                node.Attributes[2].InnerText, node.Attributes[3].InnerText, node.Attributes[4].InnerText, null);
                        Globals.PelbeRo.AdminConnections.Add(conn);
                    }
                    else if (node.Attributes.Count == 8)
                    {
                        // These positions must stay in step with the saved attribute order; index 5
                        // is the user name, and no default schema is saved.
                        SolverenAdminConnection conn = new SolverenAdminConnection(SolverenConnectionService.GetSolverenConnection(node.Attributes[0].InnerText, node.Attributes[1].InnerText, node.Attributes[2].InnerText,
                                                node.Attributes[3].InnerText, node.Attributes[4].InnerText, "", null, null, 0, "", ""),
                                                node.Attributes[5].InnerText, node.Attributes[6].InnerText, node.Attributes[7].InnerText, null);
                        Globals.PelbeRo.AdminConnections.Add(conn);
                    }
                    else
                    {
                        // Every count other than 5 or 8 lands here and reads nine positions. A
                        // list of six or seven attributes throws on a missing index and stops the
                        // loop, keeping the profiles added before it.
                        SolverenAdminConnection conn = new SolverenAdminConnection(SolverenConnectionService.GetSolverenConnection(node.Attributes[0].InnerText, node.Attributes[1].InnerText, node.Attributes[2].InnerText,
                                                node.Attributes[3].InnerText, node.Attributes[4].InnerText, "", null, null, 0, "", ""),
                                                node.Attributes[5].InnerText, node.Attributes[6].InnerText, node.Attributes[7].InnerText, node.Attributes[8].InnerText);
                        Globals.PelbeRo.AdminConnections.Add(conn);
                    }

                }
            }
            catch (Exception ex)
            {
                // A missing file is an ordinary first run, so the flag stays false and a later
                // save may create the file. Only a file that exists but failed to load, decrypt or
                // parse is traced and blocks saving.
                unreadFile = File.Exists(Path.Combine(Globals.PelbeRo.DataDirectory, FileName));
                if (unreadFile)
                    TraceInfo.DebugTraceInfo("Error in ReadConnectionsFromFile! " + ex.ToString());
            }
        }
        /// <summary>
        /// Throws IOException, which the caller must handle, when the last read failed on an
        /// existing file. Otherwise it replaces the file with the whole in-memory list.
        /// </summary>
        public static void SaveConnectionsToFile()
        {
            if (unreadFile)
                throw new IOException("The connections file " + FileName + " could not be read, so it is not saved over.");
            if (useEncryption)
            {
                //Password has not been set in settings
                if (Globals.PelbeRo.Settings.AdminConnectionKey == "")
                {
                    // A new GUID string becomes the key. The settings file is saved before any
                    // connections file is encrypted with this key; without that, a restart would
                    // lose the key and the next read would fall back to Crypto.defaultInputkey.
                    Globals.PelbeRo.Settings.AdminConnectionKey = System.Guid.NewGuid().ToString();
                    SolverenSettingService.SaveSettingsToFileWithEncryption(); //Save settings file incl key
                }

                SaveConnectionsToFileWithEncryption();
            }
            else
            {
                SaveConnectionsToFileWithoutEncryption();
            }
        }
        /// <summary>
        /// Writes the list as plain XML with named attributes, in the order the readers index them.
        /// XElement.SetAttributeValue writes no attribute for a null value, so a null field changes
        /// the attribute count and positions that the positional reader sees.
        /// </summary>
        public static void SaveConnectionsToFileWithoutEncryption()
        {
            XDocument document = new XDocument();
            XElement parent = new XElement("Connections");
            // Local connections
            foreach (SolverenAdminConnection node in Globals.PelbeRo.AdminConnections)
            {
                XElement child = new XElement("Connection");
                child.SetAttributeValue("ConnectionName", node.Connection.ConnectionName);
                child.SetAttributeValue("ConnectionString", node.Connection.Connectionstring);
                child.SetAttributeValue("ConnectionType", node.Connection.ConnectionType);
                child.SetAttributeValue("ConnectionServer", node.Connection.Server);
                child.SetAttributeValue("ConnectionPort", node.Connection.Port);
                child.SetAttributeValue("Username", node.Username);
                child.SetAttributeValue("Password", node.Password);
                child.SetAttributeValue("AutoLogin", node.AutoLogin);
                child.SetAttributeValue("AuthenticationMethod", node.AuthenticationMethod);

                parent.Add(child);
            }
            document.Add(parent);
            document.Save(Path.Combine(Globals.PelbeRo.DataDirectory, FileName));
        }

        /// <summary>
        /// Builds the same nine-attribute Connection elements, encrypts them with
        /// AdminConnectionKey and overwrites the file. Called directly, it skips both the
        /// unreadFile check and the key generation in SaveConnectionsToFile.
        /// </summary>
        public static void SaveConnectionsToFileWithEncryption()
        {
            XmlDocument doc = new XmlDocument();

            XmlElement parent = doc.CreateElement("Connections");
            doc.AppendChild(parent);
            // Local connections
            foreach (SolverenAdminConnection node in Globals.PelbeRo.AdminConnections)
            {
                XmlElement child = doc.CreateElement("Connection");

                child.SetAttribute("ConnectionName", node.Connection.ConnectionName);
                child.SetAttribute("ConnectionString", node.Connection.Connectionstring);
                child.SetAttribute("ConnectionType", node.Connection.ConnectionType);
                child.SetAttribute("ConnectionServer", node.Connection.Server);
                child.SetAttribute("ConnectionPort", node.Connection.Port);
                child.SetAttribute("Username", node.Username);
                child.SetAttribute("Password", node.Password);
                child.SetAttribute("AutoLogin", node.AutoLogin);
                child.SetAttribute("AuthenticationMethod", node.AuthenticationMethod);


                parent.AppendChild(child);
            }
            // The element name passed must stay "Connections" to match the root created above and
            // the path the reader selects after decrypting.
            Crypto.Encrypt(doc, "Connections", Globals.PelbeRo.Settings.AdminConnectionKey);
            doc.Save(Path.Combine(Globals.PelbeRo.DataDirectory, FileName));         

        }
    }
}
