using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes, below each key of the horizontal range, the value of the query rows whose
    /// key columns match it (the query gives the key columns, one per row of the range, then the value).
    /// Slots: Ver, Connection, QueryArea, HorizontalRange, AutoFill, Checksum, HideEmpty, HideTrailing, IgnoreMinus,
    /// MatchWarning, OutputOperation, Round, TrimOutput, Zero.
    /// </summary>
    public class SolverenRowLoad : SolverenMatrixLoad
    {
        public SolverenRowLoad() : base(nameof(SolverenRowLoad))
        {
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxHorizontalRange = 3;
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
        /// The row below the horizontal range.
        /// </summary>
        protected override SolverenRange OutputRows()
        {
            SolverenRange keys = RangeOf(IdxHorizontalRange);
            return keys == null ? null : SolverenSpreadSheet.get_Range(keys.Row() + keys.RowsCount(), keys.Column());
        }
    }
}
