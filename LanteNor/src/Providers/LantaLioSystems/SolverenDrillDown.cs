using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Spreadsheet function that decides where a drill down on a cell of its area (FromFunctionArea) goes: the rows
    /// behind the cell go to the sheet Worksheet (a new one when empty) of the workbook Workbook (the cell's own when
    /// empty), and its extra fields are written there. The keys of the cell are those of its row in VerticalRange and
    /// of its column in HorizontalRange.
    /// Slots: Ver, FromFunctionArea, VerticalRange, HorizontalRange, Workbook, Worksheet, ten source cells (6-15),
    /// their ten target cells (16-25), ExtraFields (more "source#target" pairs, joined by "|").
    /// </summary>
    public class SolverenDrillDown : AProviderFunction
    {
        public SolverenDrillDown()
        {
            FunctionName = nameof(SolverenDrillDown);
            ArgumentList = Enumerable.Repeat("", 27).ToArray();
            // The names of the workbook and the sheet keep their case.
            ArgumentListCs = new byte[27];
            ArgumentListCs[4] = ArgumentListCs[5] = 1;
            FunctionType = DrillDownFunctionType;
            IdxVer = 0;
            IdxFromFunctionArea = 1;
            IdxVerticalRange = 2;
            IdxHorizontalRange = 3;
            IdxWorkbook = 4;
            IdxWorksheet = 5;
            IdxExtraFields = 26;
        }

        public string Workbook => GetValueOrRef(IdxWorkbook);

        public string Worksheet => GetValueOrRef(IdxWorksheet);

        /// <summary>
        /// Nothing to load: Drill Down reads the function.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
        }

        public override bool FunctionIntersects(SolverenRange cell, string type) =>
            ArgumentList[IdxFromFunctionArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxFromFunctionArea]);

        /// <summary>
        /// Each target cell with the value of its source cell; a target whose source slot is empty gets the next key
        /// of the cell (those of VerticalRange first).
        /// </summary>
        public List<Tuple<string, object>> GetExtraFields(SolverenRange cell)
        {
            var keys = new List<object>();
            if (ArgumentList[IdxVerticalRange] != "")
                keys.AddRange(SolverenSpreadSheet.GetVerticalMatchingRange(cell, SolverenSpreadSheet.get_Range(ArgumentList[IdxVerticalRange]), UseValue2).Cast<object>());
            if (ArgumentList[IdxHorizontalRange] != "")
                keys.AddRange(SolverenSpreadSheet.GetHorizontalMatchingRange(cell, SolverenSpreadSheet.get_Range(ArgumentList[IdxHorizontalRange]), UseValue2).Cast<object>());
            var fields = new List<Tuple<string, object>>();
            int key = 0;
            for (int i = 6; i <= 15; i++)
            {
                if (ArgumentList[i + 10] != "")
                    fields.Add(Tuple.Create(ArgumentList[i + 10], ArgumentList[i] != "" ? SolverenSpreadSheet.GetRangeValue2(ArgumentList[i])[1, 1] : key < keys.Count ? keys[key++] : null));
            }
            foreach (string pair in GetValueOrRef(IdxExtraFields).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] sourceAndTarget = pair.Split('#');
                fields.Add(Tuple.Create(sourceAndTarget[1], SolverenSpreadSheet.GetRangeValue2(sourceAndTarget[0])[1, 1]));
            }
            return fields;
        }
    }
}
