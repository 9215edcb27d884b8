using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanteNor.Classes;
using LanteNor.DataService;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Query condition function: its column is in the codes of the accounting objects of its dimension that the
    /// logged-in user may see (system DB).
    /// Slots: Ver, Dimension, ColumnName, Numeric ("NUMERIC" or "TEXT").
    /// </summary>
    public class SolverenInPermission : AProviderFunction
    {
        public SolverenInPermission()
        {
            FunctionName = nameof(SolverenInPermission);
            ArgumentList = new string[4] { "", "", "", "" };
            // The dimension and the column keep their case.
            ArgumentListCs = new byte[4] { 0, 1, 1, 0 };
            FunctionType = QueryFunctionType;
            IdxVer = 0;
            IdxDimension = 1;
            IdxColumnName = 2;
            IdxNumeric = 3;
        }

        /// <summary>
        /// The function stands inside a query's text, so its arguments end at its closing parenthesis.
        /// </summary>
        public override void SetArgumentList(string theText)
        {
            SetArgumentListWithBeforeAndAfter(theText);
        }

        /// <summary>
        /// The function has nothing of its own to write: it is expanded where its query is evaluated.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        /// <summary>
        /// The dimension is the id of the accounting objects' dimension; a user who sees none of them sees no row.
        /// </summary>
        public override string GetSql(List<string> query)
        {
            string dimension = GetValueOrRef(IdxDimension);
            DataSet objects = AccountingObjectService.SelectAccountingObject(TraceInfo.GetEosUserVariable(), Convert.ToInt32(dimension), 0);
            if (objects == null || objects.Tables.Count == 0)
            {
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": The permissions of dimension " + dimension +
                                            " could not be read from the system database.");
            }
            return GetInCondition(query, GetValueOrRef(IdxColumnName), objects.Tables[0].Rows.Cast<DataRow>().Select(row => row["Code"]));
        }
    }
}
