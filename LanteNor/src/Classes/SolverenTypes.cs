namespace LanteNor.Classes
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public enum TableType
    {
        Table,
        View,
        Alias,
        Procedure
    }

    /// <summary>
    /// Data type of one source row or column of a matrix; zeros are shown only where it is numeric.
    /// </summary>
    public class SourceDataType
    {
        public bool IsNumeric { get; set; }
    }

    /// <summary>
    /// Schema of a connection as the Solveren tools see it.
    /// </summary>
    public class SolverenSchema
    {
    }
}
