/*
 * Holds a form's position, size and a name-to-text settings map, and turns the whole object into
 * JSON text and back with Json.NET's default serializer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanteNor.Classes
{
    /// <summary>
    /// Position and size of a form with its named settings as text, kept as JSON.
    /// </summary>
    public class FormSetting
    {
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();

        public string this[string name]
        {
            // A name with no entry reads as null instead of throwing; setting a name adds it or
            // replaces its value.
            get { return Settings.TryGetValue(name, out var value) ? value : null; }
            set { Settings[name] = value; }
        }

        public static string ToJsonString(FormSetting formSetting)
        {
            return JsonConvert.SerializeObject(formSetting);
        }

        public static FormSetting FromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<FormSetting>(json);
        }
    }
}
