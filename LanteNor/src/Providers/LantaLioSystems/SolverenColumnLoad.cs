using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes, beside each key of the vertical range, the value of the query rows whose
    /// key columns match it (the query gives the key columns, then the value).
    /// Slots: Ver, Connection, QueryArea, VerticalRange, AutoFill, Checksum, HideEmpty, HideTrailing, IgnoreMinus,
    /// MatchWarning, OutputOperation, Round, TrimOutput, Zero.
    /// </summary>
    public class SolverenColumnLoad : SolverenMatrixLoad
    {
        public SolverenColumnLoad() : base(nameof(SolverenColumnLoad))
        {
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxVerticalRange = 3;
            IdxAutoFill = 4;
            IdxChecksum = 5;
            IdxHideEmpty = 6;
            IdxHideTrailing = 7;
            IdxIgnoreMinus = 8;
            IdxMatchWarning = 9;
            IdxOutputOperation = 10;
            IdxRound = 11;
            IdxTrimOutput = 12;
            IdxZero = 13;
        }

        /// <summary>
        /// The column right of the vertical range.
        /// </summary>
        protected override SolverenRange OutputColumns()
        {
            SolverenRange keys = RangeOf(IdxVerticalRange);
            return keys == null ? null : SolverenSpreadSheet.get_Range(keys.Row(), keys.Column() + keys.ColumnsCount());
        }
    }
}
