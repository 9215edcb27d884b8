using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: the column is in the result of a query.
    /// Placeholder: the parser and the wizard create it; its Run comes with the cell functions.
    /// </summary>
    public class SolverenInQuery : AProviderFunction
    {
        public SolverenInQuery()
        {
            FunctionName = nameof(SolverenInQuery);
            ArgumentList = new string[5] { "", "", "", "", "" };
            FunctionType = QueryFunctionType;
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxNumeric = 3;
            IdxTrueIfEmpty = 4;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            throw new NotImplementedException(FunctionName + " is not implemented yet.");
        }
    }
}
