using System;
using System.Collections.Generic;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query value function: a cell's date written as an SQL literal, 'yyyy-MM-dd' or with "ODBCFORMAT"
    /// {d 'yyyy-MM-dd'}.
    /// Slots: Ver, InputArea, OdbcFormat.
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

        /// <summary>
        /// The function stands inside a query's text, so its arguments end at its closing parenthesis.
        /// </summary>
        public override void SetArgumentList(string theText)
        {
            SetArgumentListWithBeforeAndAfter(theText);
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxInputArea], false))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        /// <summary>
        /// The function has nothing of its own to write: it is expanded where its query is evaluated.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override string GetSql(List<string> query)
        {
            return SolverenSpreadSheet.GetDateString(ArgumentList[IdxInputArea], ArgumentList[IdxOdbcFormat]);
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxInputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxInputArea]);
        }
    }
}
