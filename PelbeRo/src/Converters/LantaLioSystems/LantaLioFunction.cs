using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using Microsoft.Office.Interop.Excel;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// The base of the converters: an old LantaLio cell formula, read into ArgumentList as a function's arguments,
    /// is turned by Convert into the current CHOOSE(1,"Solveren...",...) formula of its cell.
    /// </summary>
    public abstract class LantaLioFunction : AProviderFunction
    {
        /// <summary>
        /// The cell's old formula.
        /// </summary>
        public string LantaLioFormula;

        public Worksheet XlWorkSheet;

        /// <summary>
        /// With preConvert set, the new formula is only built and traced.
        /// </summary>
        public abstract void Convert(bool preConvert);

        public void SetCellFormula(string formula, string address)
        {
            XlWorkSheet.Range[address].Formula = formula;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            throw new NotSupportedException(FunctionName + " is converted, not run.");
        }

        /// <summary>
        /// A converter for each cell of the sheet whose formula calls an old function, found by the converter's class
        /// name as SolverenCore.IsProviderFunction finds functions, with its cell's formula read.
        /// </summary>
        public static List<LantaLioFunction> FindConverters(Worksheet sheet)
        {
            var types = SolverenCore.GetTypesInNamespace(typeof(LantaLioFunction).Assembly, typeof(LantaLioFunction).Namespace)
                .Where(t => !t.IsAbstract && typeof(LantaLioFunction).IsAssignableFrom(t)).ToList();
            var converters = new List<LantaLioFunction>();
            foreach (Range cell in sheet.UsedRange.Cells)
            {
                string formula = cell.Formula as string;
                Type type = formula == null ? null : types.Find(t => formula.Contains(t.Name + "("));
                if (type == null)
                {
                    continue;
                }
                var converter = (LantaLioFunction)Activator.CreateInstance(type);
                converter.FunctionAddress = cell.get_Address(false, false);
                converter.XlWorkSheet = sheet;
                converter.LantaLioFormula = formula;
                converter.SetArgumentList(formula);
                converters.Add(converter);
            }
            return converters;
        }
    }
}
