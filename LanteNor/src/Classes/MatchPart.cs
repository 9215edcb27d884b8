/*
 * Pairs a row number with a flag marking that row positive or not.
 */
namespace LanteNor.Classes
{
    internal class MatchPart
    {
        public bool Ispositive { get; set; }
        public int Row { get; set; }
    }
}
