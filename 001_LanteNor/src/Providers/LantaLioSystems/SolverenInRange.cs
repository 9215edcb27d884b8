using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: the column is in the values of a sheet range.
    /// Placeholder: the parser and the wizard create it; its Run comes with the cell functions.
    /// </summary>
    public class SolverenInRange : AProviderFunction
    {
        public SolverenInRange()
        {
            FunctionName = nameof(SolverenInRange);
            ArgumentList = new string[4] { "", "", "", "" };
            FunctionType = QueryFunctionType;
            IdxVer = 0;
            IdxInputArea = 1;
            IdxNumeric = 2;
            IdxTrueIfEmpty = 3;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            throw new NotImplementedException(FunctionName + " is not implemented yet.");
        }
    }
}
