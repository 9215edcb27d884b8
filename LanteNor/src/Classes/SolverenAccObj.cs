/*
 * Holds an integer ID, a Groups map from string keys to integers and a StatusGroups string; the
 * map and string start empty.
 */
using System.Collections.Generic;

namespace LanteNor.Classes
{
    public class SolverenAccObj
    {
        public int ID;
        public Dictionary<string, int> Groups;
        public string StatusGroups;

        public SolverenAccObj(int id)
        {
            Groups = new Dictionary<string, int>();
            ID = id;
            StatusGroups = "";
        }
    }
}
