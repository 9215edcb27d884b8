/*
 * Loads and saves the program's settings as name/value pairs in an encrypted XML file in the data
 * directory. It always uses Crypto.defaultInputkey, so the AdminConnectionKey stored among the
 * settings is protected only by that default key. On a first run the read creates the file with
 * the machine name, the user name and a fresh ConnectionKey, then reads it back through the same
 * path.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LanteNor.Classes;
using PelbeRo.Classes;

namespace PelbeRo.DataService
{
    public class SolverenSettingService
    {
        private static string fileName = "SolverenSetting.xml";
        public static string FileName {
            get {
                return fileName;
            }
            set {
                fileName = value;
            } 
        }


        public static void ReadOrCreateSettingsFromFileWithDecryption()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            //Just create new settings file if it does not exist
            if (!File.Exists(Path.Combine(Globals.PelbeRo.DataDirectory, fileName)))
            {
                Globals.PelbeRo.Settings.ComputerName = System.Environment.MachineName;
                Globals.PelbeRo.Settings.CurrentUser = System.Environment.UserName;
                Globals.PelbeRo.Settings.ConnectionKey = System.Guid.NewGuid().ToString();
                // Saving before the read below sends the new values through the same load, decrypt
                // and SetSettings path as an existing file.
                SolverenSettingService.SaveSettingsToFileWithEncryption();
            }

            
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Load(Path.Combine(Globals.PelbeRo.DataDirectory, fileName));

                Crypto.Decrypt(xmlDoc, Crypto.defaultInputkey);

                foreach (XmlNode node in xmlDoc.SelectNodes("Settings/Setting"))
                {

                    // Attribute 0 is the name and attribute 1 the value, the order
                    // SaveSettingsToFileWithEncryption writes. A repeated name makes
                    // Dictionary.Add throw, so the catch skips SetSettings and the in-memory
                    // settings stay as they were.
                    settings.Add(node.Attributes[0].InnerText, node.Attributes[1].InnerText);

                }

                // Reached only when every Setting element parsed, so the settings are applied all
                // at once or not at all.
                Globals.PelbeRo.Settings.SetSettings(settings);

            }
            catch 
            {
            }

        }

        /// <summary>
        /// Rewrites the whole file from GetSettings. A value changed in memory, such as the admin
        /// key that SolverenAdminConnectionService generates, persists only through this call.
        /// </summary>
        public static void SaveSettingsToFileWithEncryption()
        {
            XmlDocument doc = new XmlDocument();

            XmlElement settings = doc.CreateElement("Settings");
            doc.AppendChild(settings);
            
            // Settings
            foreach (var node in Globals.PelbeRo.Settings.GetSettings())
            {
                XmlElement setting = doc.CreateElement("Setting");

                setting.SetAttribute("SettingName", node.Key);
                setting.SetAttribute("SettingString", node.Value);

                settings.AppendChild(setting);
            }
            Crypto.Encrypt(doc, "Settings", Crypto.defaultInputkey);
            doc.Save(Path.Combine(Globals.PelbeRo.DataDirectory, fileName));         

        }
    }
}
