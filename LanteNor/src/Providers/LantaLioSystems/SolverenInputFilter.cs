namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Single-choice filter: the multi-select filter's arguments, sources and print layout, with one
    /// value chosen at a time, so its all-selected message is never printed.
    /// </summary>
    public class SolverenInputFilter : SolverenInputFilterMulti
    {
        public SolverenInputFilter()
        {
            FunctionName = AProviderFunction.SolverenInputFilter;
        }
    }
}
