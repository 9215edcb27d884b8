/*
 * Holds a group's ID, name and description exactly as passed in, plus a Status string that starts
 * empty.
 */
namespace LanteNor.Classes
{
    public class SolverenGroup
    {
        public int ID;
        public string Name;
        public string Description;
        public string Status;

        public SolverenGroup(int id, string name, string desc)
        {
            ID = id;
            Name = name;
            Description = desc;
            Status = "";
        }
    }
}
