using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: the column is in the user's permitted values of a dimension.
    /// Placeholder: the parser and the wizard create it; its Run comes with the cell functions.
    /// </summary>
    public class SolverenInPermission : AProviderFunction
    {
        public SolverenInPermission()
        {
            FunctionName = nameof(SolverenInPermission);
            ArgumentList = new string[4] { "", "", "", "" };
            FunctionType = QueryFunctionType;
            IdxVer = 0;
            IdxDimension = 1;
            IdxColumnName = 2;
            IdxNumeric = 3;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            throw new NotImplementedException(FunctionName + " is not implemented yet.");
        }
    }
}
