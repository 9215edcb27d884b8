/*
 * Holds one view entry as given to the constructor: id, name, description, SQL and connection
 * name. Status starts as an empty string and Groups as an empty string-to-number dictionary.
 */
using System.Collections.Generic;

namespace LanteNor.Classes
{
    public class SolverenViewItem
    {
        public Dictionary<string, int> Groups;

        public SolverenViewItem(int id, string name, string desc,
            string sql, string connectionName)
        {
            ID = id;
            Name = name;
            Description = desc;
            Sql = sql;
            ConnectionName = connectionName;
            Status = "";
            Groups = new Dictionary<string, int>();
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Sql { get; set; }

        public string ConnectionName { get; set; }

        public string Status { get; set; }
    }
}
