/*
 * Holds two strings each paired with a double, a column, a row, and a flag defaulting true.
 */
namespace LanteNor.Classes
{
    internal class RangePart
    {
        public string part1;
        public double part1Numeric;
        public string part2;
        public double part2Numeric;

        public int col;
        public int row;
        public bool isPositive = true;
    }
}
