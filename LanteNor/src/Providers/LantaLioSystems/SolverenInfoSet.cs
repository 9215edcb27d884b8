using System;
using System.Data;
using LanteNor.Classes;
using LanteNor.DataService;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that brings an info set of the system database into the output area: its name in the
    /// first cell, as SolverenSpreadSheet.GetConnectionNameFromInfoSet reads it, and the lines of its SQL below. A
    /// load function whose connection is "** Use InfoSet **" and whose query area is that area runs the SQL on the
    /// info set's connection. A sheet function, so it runs before the loads.
    /// Slots: Ver, ViewName (the info set's name), OutputArea.
    /// </summary>
    public class SolverenInfoSet : AProviderFunction
    {
        public SolverenInfoSet()
        {
            FunctionName = nameof(SolverenInfoSet);
            ArgumentList = new[] { "", "", "" };
            // The name keeps its case.
            ArgumentListCs = new byte[] { 0, 1, 0 };
            FunctionType = SheetFunctionType;
            IdxVer = 0;
            IdxViewName = 1;
            IdxOutputArea = 2;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea], false))
                throw new ArgumentException($"({FunctionAddress}) {FunctionName}: Not all ranges are valid!");
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar($"Running {FunctionName} ({FunctionAddress}) ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            string name = GetValueOrRef(IdxViewName);
            DataSet infoSet = InfoSetService.SelectInfoSetByName(TraceInfo.GetEosUserVariable(), name);
            if (infoSet == null || infoSet.Tables.Count == 0 || infoSet.Tables[0].Rows.Count == 0)
            {
                throw new ArgumentException("InfoSet " + name + " not found!");
            }
            string[] sql = infoSet.Tables[0].Rows[0]["Sql"].ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (sql.Length + 1 > SolverenSpreadSheet.get_Range(ArgumentList[IdxOutputArea]).RowsCount())
            {
                throw new ArgumentException("The info set is too large for the output area.");
            }
            var lines = new object[sql.Length + 1, 1];
            lines[0, 0] = name;
            for (int i = 0; i < sql.Length; i++)
            {
                lines[i + 1, 0] = sql[i];
            }
            SolverenSpreadSheet.SetRangeClearContents(ArgumentList[IdxOutputArea]);
            SolverenSpreadSheet.SetCellValue2(lines, ArgumentList[IdxOutputArea], 0);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxOutputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxOutputArea]);
        }
    }
}
