using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: the column before it in the query is in the values of a sheet range.
    /// Slots: Ver, InputArea, Numeric ("NUMERIC"), TrueIfEmpty ("TRUEIFEMPTY").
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

        /// <summary>
        /// The column before the function compared with the values of the input area, row by row.
        /// </summary>
        public override string GetSql(List<string> query)
        {
            return GetInCondition(query, null, SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxInputArea]).Cast<object>());
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxInputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxInputArea]);
        }
    }
}
