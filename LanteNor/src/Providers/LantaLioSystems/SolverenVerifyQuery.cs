using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Verify function whose rules compare with the values its query returns on its connection, row by row
    /// (ISINRANGE: any of them, ISINREGEXP: the first, ISEQUAL: cell for cell).
    /// Slots: Ver, Connection, QueryArea, VerifyArea, Function, OnEvents, WarningMessage, OutputArea.
    /// </summary>
    public class SolverenVerifyQuery : SolverenVerify
    {
        public SolverenVerifyQuery()
        {
            FunctionName = AProviderFunction.SolverenVerifyQuery;
            ArgumentList = new[] { "", "", "", "", "", "", "", "" };
            ArgumentListCs = new byte[] { 0, 0, 0, 0, 0, 0, 1, 0 };
            IdxVer = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxVerifyArea = 3;
            IdxFunction = 4;
            IdxComparisonArea = 1000;
            IdxOnEvents = 5;
            IdxWarningMessage = 6;
            IdxOutputArea = 7;
        }

        public override void CheckArgumentList()
        {
            base.CheckArgumentList();
            if (CheckOfArguments && !SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxQueryArea], false))
                throw new System.ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        protected override List<object> GetComparisonValues()
        {
            GetAndSetConnection();
            GetAndSetQuery();
            DataTable data = ActiveConnection.getDbData(true);
            return data.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray).ToList();
        }
    }
}
