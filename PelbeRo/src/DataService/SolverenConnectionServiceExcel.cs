/*
 * Keeps the program's list of database connections in Globals.PelbeRo.Connections in step with an
 * XML file in the data directory. Reading clears the list and refills it from the file, decrypting
 * it first when encryption is on. Saving writes the whole list back, encrypted under the settings
 * key, which is created and saved on first use. Lookups search the loaded list by name, ignoring
 * case. A failed read sets a static flag that makes the next save throw instead of writing, and
 * only ReadConnectionsFromFile clears it.
 */
using LanteNor.Classes;
using LanteNor.DataService;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace PelbeRo.DataService
{
    public class SolverenConnectionServiceExcel: SolverenConnectionService
    {
        /// <summary>
        /// Relative name; every reader and writer combines it with Globals.PelbeRo.DataDirectory.
        /// </summary>
        private static string fileName = "SolverenDBC.xml";
        /// <summary>
        /// Chooses between the encrypted and plain reader and writer in ReadConnectionsFromFile and
        /// SaveConnectionsToFile; with it true, both take the encrypted paths, whose nine-attribute
        /// layout the plain ones neither write nor read.
        /// </summary>
        private static bool useEncryption = true;
        // Set while the file is there but could not be read, so that no save writes over it.
        private static bool unreadFile;

        public SolverenConnectionServiceExcel()
        {
            
        }

        public override string FileName()
        {
            return fileName;
        }

        public override void ReadConnectionsFromFile()
        {
            // The list is cleared first, so if reading fails the list stays empty rather than
            // holding stale entries; both readers swallow every exception, and a file that the
            // encrypted reader fails on is kept from being saved over.
            Globals.PelbeRo.Connections.Clear();
            // Reset before each read, so a flag left by an earlier failed read does not block
            // saving a file that now reads.
            unreadFile = false;
            if (useEncryption)
                ReadConnectionsFromFileWithDecryption();
            else
                ReadConnectionsFromFileWithoutDecryption();
        }

        /// <summary>
        /// Returns the instance held in the shared list, not a copy, so changes made through it
        /// show in the next save; the first case-insensitive match wins, and null means no match.
        /// </summary>
        public override SolverenConnection GetConnectionByName(string connectionName)
        {
            foreach (SolverenConnection c in Globals.PelbeRo.Connections)
            {
                if (c.ConnectionName.Equals(connectionName, StringComparison.OrdinalIgnoreCase))
                {
                    return c;
                }
            }

            return null;
        }

        public override SolverenConnection GetNewConnectionByName(string connectionName)
        {
            foreach (SolverenConnection c in Globals.PelbeRo.Connections)
            {
                if (c.ConnectionName.Equals(connectionName, StringComparison.OrdinalIgnoreCase))
                {
                    // Builds a separate object from the listed entry's name, connection string,
                    // type, server, port, schema, timeout and identifiers, passing null, zero or
                    // empty for the other arguments, so the caller can alter it without touching
                    // the list.
                    return SolverenConnectionService.GetSolverenConnection(c.ConnectionName, c.Connectionstring, c.ConnectionType, c.Server, c.Port, c.DefaultSchema, null, c.TimeOut, 0, "", "", null, c.LeftIdentifier, c.RightIdentifier);
                }
            }
          
            return null;
        }

        public void ReadConnectionsFromFileWithoutDecryption()
        {
            try
            {
                // Opens the file with no existence check; a missing file or bad XML lands in the
                // empty catch, and entries added before the failure stay in the list.
                using (XmlReader xmlReader = XmlReader.Create(Path.Combine(Globals.PelbeRo.DataDirectory, fileName)))
                {
                    while (xmlReader.Read())
                    {
                        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "Connection"))
                        {
                            // Every entry in this layout becomes an ODBC connection, read from the
                            // first two attributes by position whatever their names;
                            // ConnectionType is not set here.
                            SolverenConnection solverenConnection = new SolverenConnectionOdbc();
                            solverenConnection.ConnectionName = xmlReader.GetAttribute(0);
                            solverenConnection.Connectionstring = xmlReader.GetAttribute(1);
                            Globals.PelbeRo.Connections.Add(solverenConnection);

                        }
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// The attribute count tells which file layout it is: 2 means a name plus connection
        /// string, with OLEDB chosen when the string contains "provider=" and ODBC otherwise; 5 and
        /// 6 add type, server, port and schema; any other count expects a timeout in attribute 6,
        /// and from 9 attributes on the left and right identifiers in 7 and 8.
        /// </summary>
        public void ReadConnectionsFromFileWithDecryption()
        {
            try
            {
                SolverenConnection solverenConnection;
                string filePath = Path.Combine(Globals.PelbeRo.DataDirectory, fileName);
                // A missing file is not an error: the list stays empty and unreadFile stays false,
                // so a later save may create the file.
                if (!File.Exists(filePath))
                    return;

                XmlDocument xmlDoc = new XmlDocument() { PreserveWhitespace = true };
                xmlDoc.Load(filePath);

                // The settings key is used when set, otherwise Crypto.defaultInputkey;
                // SaveConnectionsToFile sets a key before its first encrypted write.
                string key = Globals.PelbeRo.Settings.ConnectionKey != "" ? Globals.PelbeRo.Settings.ConnectionKey : Crypto.defaultInputkey;
                // Decrypts the loaded document in place before the node query below reads it; any
                // exception here or in parsing goes to the catch, which marks the file unreadable.
                Crypto.Decrypt(xmlDoc, key);

                foreach (XmlNode xmlNode in xmlDoc.SelectNodes("Connections/Connection"))
                {
                    // Two-attribute entries carry no type attribute, so the object and its type
                    // string are set here directly.
                    if (xmlNode.Attributes.Count == 2)
                    {
                        if (xmlNode.Attributes[1].InnerText.IndexOf("provider=", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            solverenConnection = new SolverenConnectionOdbc();
                            solverenConnection.ConnectionName = xmlNode.Attributes[0].InnerText;
                            solverenConnection.Connectionstring = xmlNode.Attributes[1].InnerText;
                            solverenConnection.ConnectionType = "ODBC";
                        }
                        else
                        {
                            solverenConnection = new SolverenConnectionOledb();
                            solverenConnection.ConnectionName = xmlNode.Attributes[0].InnerText;
                            solverenConnection.Connectionstring = xmlNode.Attributes[1].InnerText;
                            solverenConnection.ConnectionType = "OLEDB";
                        }
                    }
                    else if (xmlNode.Attributes.Count == 5)
                    {
                        solverenConnection = SolverenConnectionService.GetSolverenConnection(xmlNode.Attributes[0].InnerText, xmlNode.Attributes[1].InnerText, xmlNode.Attributes[2].InnerText, xmlNode.Attributes[3].InnerText, xmlNode.Attributes[4].InnerText, "", null, null, 0, "", "");
                    }
                    else if (xmlNode.Attributes.Count == 6)
                    {
                        solverenConnection = SolverenConnectionService.GetSolverenConnection(xmlNode.Attributes[0].InnerText, xmlNode.Attributes[1].InnerText, xmlNode.Attributes[2].InnerText, xmlNode.Attributes[3].InnerText, xmlNode.Attributes[4].InnerText, xmlNode.Attributes[5].InnerText, null, null, 0, "", "");
                    }
                    else
                    {
                        // Example: a timeout attribute of "30" gives 30, while an empty or
                        // non-numeric one leaves timeOut null rather than failing the read.
                        int? timeOut = null;
                        if (int.TryParse(xmlNode.Attributes[6].InnerText, out int to))
                            timeOut = to;

                        // Files written by SaveConnectionsToFileWithEncryption carry nine
                        // attributes, so they take the second call and keep their identifiers.
                        solverenConnection = xmlNode.Attributes.Count < 9
                            ? SolverenConnectionService.GetSolverenConnection(xmlNode.Attributes[0].InnerText, xmlNode.Attributes[1].InnerText, xmlNode.Attributes[2].InnerText, xmlNode.Attributes[3].InnerText, xmlNode.Attributes[4].InnerText, xmlNode.Attributes[5].InnerText, null, timeOut, 0, "", "")
                            : SolverenConnectionService.GetSolverenConnection(xmlNode.Attributes[0].InnerText, xmlNode.Attributes[1].InnerText, xmlNode.Attributes[2].InnerText, xmlNode.Attributes[3].InnerText, xmlNode.Attributes[4].InnerText, xmlNode.Attributes[5].InnerText, null, timeOut, 0, "", "", null, xmlNode.Attributes[7].InnerText, xmlNode.Attributes[8].InnerText);
                    }

                    Globals.PelbeRo.Connections.Add(solverenConnection);
                }

            }
            catch (Exception ex)
            {
                // The list keeps only the entries added before the failure, and the flag makes
                // SaveConnectionsToFile throw so the unread file is not replaced.
                unreadFile = true;
                TraceInfo.DebugTraceInfo("Error in ReadConnectionsFromFile! " + ex.ToString());
            }
        }      
        
        public override void SaveConnectionsToFile()
        {
            // Checked before any key or file is written, so a blocked save changes nothing on
            // disk.
            if (unreadFile)
                throw new IOException("The connections file " + fileName + " could not be read, so it is not saved over.");
            if (useEncryption)
            {
                // The new key is saved in the settings before the connections are encrypted with
                // it; without that step the key would be lost on restart, and reading would fall
                // back to the default key.
                if (Globals.PelbeRo.Settings.ConnectionKey == "")
                {
                    Globals.PelbeRo.Settings.ConnectionKey = Guid.NewGuid().ToString();
                    SolverenSettingService.SaveSettingsToFileWithEncryption();
                }

                SaveConnectionsToFileWithEncryption();
            }
            else
            {
                SaveConnectionsToFileWithoutEncryption();
            }
        }

        public void SaveConnectionsToFileWithoutEncryption()
        {
            // Writes only name and connection string, in that order, the pair
            // ReadConnectionsFromFileWithoutDecryption reads back by position.
            XDocument xDoc = new XDocument();
            XElement parent = new XElement("Connections");

            foreach (SolverenConnection c in Globals.PelbeRo.Connections)
            {
                XElement child = new XElement("Connection");
                child.SetAttributeValue("ConnectionName", c.ConnectionName);
                child.SetAttributeValue("ConnectionString", c.Connectionstring);
                parent.Add(child);
            }

            xDoc.Add(parent);
            xDoc.Save(System.IO.Path.Combine(Globals.PelbeRo.DataDirectory, fileName));
        }

        /// <summary>
        /// Attribute order here fixes the positions the reader depends on, with the timeout at
        /// index 6 and the identifiers after it. Reordering or inserting attributes breaks reading
        /// existing files. The connection string is the stored one, with its credential
        /// placeholders.
        /// </summary>
        public void SaveConnectionsToFileWithEncryption()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement parent = xmlDoc.CreateElement("Connections");
            xmlDoc.AppendChild(parent);

            foreach (SolverenConnection c in Globals.PelbeRo.Connections)
            {
                XmlElement child = xmlDoc.CreateElement("Connection");

                child.SetAttribute("ConnectionName", c.ConnectionName);
                // Falls back to Connectionstring when no stored form is set.
                child.SetAttribute("ConnectionString", c._storedConnectionstring ?? c.Connectionstring);
                child.SetAttribute("ConnectionType", c.ConnectionType);
                child.SetAttribute("ConnectionServer", c.Server);
                child.SetAttribute("ConnectionPort", c.Port);
                child.SetAttribute("ConnectionDefaultSchema", c.DefaultSchema);
                // If ToString yields an empty string, the timeout reads back as null because
                // int.TryParse fails on it.
                child.SetAttribute("ConnectionTimeout", c.TimeOut.ToString());
                child.SetAttribute("ConnectionLeftIdentifier", c.LeftIdentifier);
                child.SetAttribute("ConnectionRightIdentifier", c.RightIdentifier);

                parent.AppendChild(child);
            }

            // Encrypts the document in place under the current settings key before it is saved.
            Crypto.Encrypt(xmlDoc, "Connections", Globals.PelbeRo.Settings.ConnectionKey);

            xmlDoc.Save(System.IO.Path.Combine(Globals.PelbeRo.DataDirectory, fileName));
        }

    }
}
