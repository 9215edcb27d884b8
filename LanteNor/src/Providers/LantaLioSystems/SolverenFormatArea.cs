/*
 * Copies formats from the design area onto the output area. Each non-empty design cell's value and
 * format are read, then every output cell is scanned. The address of an output cell whose value
 * equals a design value is collected under the first design cell that has that value. All
 * collected formats are applied in one call at the end. FunctionIntersects reports a trace hit
 * when the cell lies in either area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Sheet function that formats its output area after the loads: each cell that shows the value of a cell of
    /// the design area gets that cell's format (fill colour, bold, italic).
    /// Slots: Ver, DesignArea, OutputArea.
    /// </summary>
    public class SolverenFormatArea : AProviderFunction
    {
        public SolverenFormatArea()
        {
            FunctionName = AProviderFunction.SolverenFormatArea;
            ArgumentList = new[] { "", "", "" };
            ArgumentListCs = null;
            FunctionType = SheetFunctionType;
            IdxVer = 0;
            IdxDesignArea = 1;
            IdxOutputArea = 2;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxDesignArea], false) ||
                !SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea], false))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            var design = SolverenSpreadSheet.GetDesignAndValue(SolverenSpreadSheet.get_Range(ArgumentList[IdxDesignArea]), UseValue2)
                .Where(d => d.Item1 != "").ToList();
            // One entry per design cell: its format and the output cells that show its value (the first
            // design cell of a value counts).
            var formats = design.Select(d => Tuple.Create(d.Item2, new List<string>())).ToList();
            SolverenRange output = SolverenSpreadSheet.get_Range(ArgumentList[IdxOutputArea]);
            int rowStart = SolverenSpreadSheet.GetRangeRowStartIndex();
            int columnStart = SolverenSpreadSheet.GetRangeColumnStartIndex();
            // Every output cell is visited once, and GetCellValue gets the loop offsets shifted by
            // the spreadsheet's range start indexes.
            for (int row = 0; row < output.RowsCount(); row++)
            {
                for (int column = 0; column < output.ColumnsCount(); column++)
                {
                    string value = output.GetCellValue(row + rowStart, column + columnStart, UseValue2);
                    // FindIndex returns the first match, so with design values A, B, A an output A
                    // joins only the first entry. An empty output cell never matches, because
                    // empty design values were dropped.
                    int index = design.FindIndex(d => d.Item1 == value);
                    if (index >= 0)
                    {
                        formats[index].Item2.Add(SolverenSpreadSheet.GetColumnRowName(output.Column() + column, output.Row() + row));
                    }
                }
            }
            // Design cells that no output cell shows are left out, so their format is applied
            // nowhere.
            SolverenSpreadSheet.SetRangeFormat(formats.Where(f => f.Item2.Count > 0).ToList());
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            // && binds before ||, so an empty slot is skipped rather than passed to
            // GetFunctionIntersects.
            return ArgumentList[IdxDesignArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxDesignArea]) ||
                   ArgumentList[IdxOutputArea] != "" && GetFunctionIntersects(cell, ArgumentList[IdxOutputArea]);
        }
    }
}
