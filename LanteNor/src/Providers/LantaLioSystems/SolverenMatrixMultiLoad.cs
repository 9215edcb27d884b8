namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that writes several value columns of the query into one matrix: the last row of the
    /// horizontal range (pivot orientation INROWREF) or the last column of the vertical range (INCOLREF) names the
    /// value column of each crossing, among the DataValues ("a:b", by default every column after the keys).
    /// Slots: Ver, Connection, QueryArea, VerticalRange, HorizontalRange, AutoFill, Checksum, HideEmpty,
    /// HideTrailing, IgnoreMinus, MatchWarning, OutputOperation, Round, TrimOutput, Zero, DataValues, PivotOrientation.
    /// </summary>
    public class SolverenMatrixMultiLoad : SolverenMatrixLoad
    {
        public SolverenMatrixMultiLoad()
        {
            FunctionName = nameof(SolverenMatrixMultiLoad);
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", InRowRefArg };
            IdxDataValues = 15;
            IdxPivotOrientation = 16;
        }
    }
}
