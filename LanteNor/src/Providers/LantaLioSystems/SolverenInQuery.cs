using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: the column before it in the query is in the first column of the rows that its
    /// own query returns on its connection.
    /// Slots: Ver, Connection, QueryArea, Numeric, TrueIfEmpty.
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
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false))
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
            GetAndSetConnection();
            GetAndSetQuery();
            DataTable data = ActiveConnection.getDbData(true);
            return GetInCondition(query, null, data.Rows.Cast<DataRow>().Select(row => row[0]));
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxQueryArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxQueryArea]);
        }
    }
}
