/*
 * Finds placeholders of the form $$SolverenParam:Type=Name$$ in a connection string and collects
 * them by name so callers can fill in Value. It then substitutes the filled values back, quoting
 * any value that would break the string's syntax.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanteNor.Classes
{
    public class SolverenConnectionStringParameter
    {
        public enum SolverenConnectionStringParameterType
        {
            String,
            MaskedString,
            Unknown
        }

        /// <summary>
        /// Type and name must each start with a letter followed only by letters or digits, so
        /// $$SolverenParam:MaskedString=Pwd$$ matches but a name with an underscore or space does
        /// not.
        /// </summary>
        private const string Pattern = @"\$\$SolverenParam\:(?<ParameterType>\p{L}[\p{L}\p{N}]*)\=(?<ParameterName>\p{L}[\p{L}\p{N}]*)\$\$";

        public string Type { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public SolverenConnectionStringParameter(string type, string name)
        {
            Type = type;
            Name = name;
            Value = null;
        }

        /// <summary>
        /// Keyed by name only: if one name appears with two types, the later match wins, and the
        /// replace then finds only that type's placeholder.
        /// </summary>
        public static IDictionary<string, SolverenConnectionStringParameter> ParseFromConnectionString(string connectionString)
        {
            var regex = new Regex(Pattern);
            var matches = regex.Matches(connectionString);

            var result = new Dictionary<string, SolverenConnectionStringParameter>();
            foreach (Match match in matches)
            {
                var type = match.Groups["ParameterType"].Value;
                var name = match.Groups["ParameterName"].Value;
                // A placeholder used more than once is one parameter; the replace fills every use.
                result[name] = new SolverenConnectionStringParameter(type, name);
            }

            return result;
        }

        public static string ReplaceInConnectionString(string connectionString, IDictionary<string, SolverenConnectionStringParameter> parameters)
        {
            string result = connectionString;
            foreach (string key in parameters.Keys)
            {
                string findKey = "$$SolverenParam:" + parameters[key].Type + "=" + parameters[key].Name + "$$";
                string replaceKey = parameters[key].Value;
                // A null Value leaves the placeholder text in the result; an empty string removes
                // it with no quoting.
                if (replaceKey == null) continue;

                // If value contains a semicolon (;), white spaces at beginning or end of String, or any control char (0x00-0x1F)
                // then escape with double quotes
                if (replaceKey.Length > 0 && (replaceKey.Contains(";") || char.IsWhiteSpace(replaceKey, 0) || char.IsWhiteSpace(replaceKey, replaceKey.Length - 1) || replaceKey.Any(char.IsControl)))
                {
                    // Make 1 into 2
                    if (replaceKey.Contains("\"")) replaceKey = replaceKey.Replace("\"", "\"\"");
                    // Example: the value a;"b becomes "a;""b", with the inner quote doubled and
                    // the whole value wrapped in quotes.
                    replaceKey = "\"" + replaceKey + "\"";
                }

                result = result.Replace(findKey, replaceKey);
            }

            return result;
        }
    }
}
