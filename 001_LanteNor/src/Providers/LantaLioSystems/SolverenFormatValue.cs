using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: a cell value written as an SQL literal.
    /// Placeholder: the parser and the wizard create it; its Run comes with the cell functions.
    /// </summary>
    public class SolverenFormatValue : AProviderFunction
    {
        public SolverenFormatValue()
        {
            FunctionName = nameof(SolverenFormatValue);
            ArgumentList = new string[3] { "", "", "" };
            FunctionType = QueryFunctionType;
            IdxVer = 0;
            IdxInputArea = 1;
            IdxOdbcFormat = 2;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            throw new NotImplementedException(FunctionName + " is not implemented yet.");
        }
    }
}
