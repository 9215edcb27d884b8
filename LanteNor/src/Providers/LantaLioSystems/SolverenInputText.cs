namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Free-text input: the calendar's arguments without its edit-mask and add-time slots; the typed
    /// text is written to a one-row print area and, on a load, copied to the output area.
    /// </summary>
    public class SolverenInputText : SolverenInputCalendar
    {
        public SolverenInputText()
        {
            FunctionName = AProviderFunction.SolverenInputText;
            // Eleven positional arguments, the calendar's first eleven.
            ArgumentList = new string[11] { "", "", "", "", "", "", "", "", "", "", "" };
            ArgumentListCs = new byte[11] { 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0 };
            IdxEditMask = 1000;
            IdxAddTimeEdit = 1000;
        }
    }
}
