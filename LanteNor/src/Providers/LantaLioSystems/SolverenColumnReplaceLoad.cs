using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that replaces each key of the vertical range (in its first column) by the query's value
    /// for it (the query gives the key columns, then the value); a key the query lacks stays.
    /// Slots: Ver, Connection, QueryArea, VerticalRange, Checksum.
    /// </summary>
    public class SolverenColumnReplaceLoad : SolverenMatrixLoad
    {
        public SolverenColumnReplaceLoad() : base(nameof(SolverenColumnReplaceLoad))
        {
            ArgumentList = new[] { "", "", "", "", "" };
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxVerticalRange = 3;
            IdxChecksum = 4;
        }

        /// <summary>
        /// The first column of the vertical range itself.
        /// </summary>
        protected override SolverenRange OutputColumns()
        {
            SolverenRange keys = RangeOf(IdxVerticalRange);
            return keys == null ? null : SolverenSpreadSheet.get_Range(keys.Row(), keys.Column());
        }
    }
}
