/*
 * Rewrites a legacy list-summation formula as a SolverenListSummation formula. Convert maps the
 * four old arguments, read by the ordinals of Fields, onto the trigger, accumulation value,
 * summation printout value and summation range slots, in that order. It also sets the version slot
 * to an empty string. The rendered text is written to the cell at FunctionAddress only when
 * preConvert is false. The source and result formulas are traced before and after.
 */
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using System;
using static LanteNor.Classes.TraceInfo;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// Maps the four old summation arguments one-to-one, in order, onto the SolverenListSummation
    /// argument slots.
    /// </summary>
    public class LantaLioListSummation : LantaLioFunction
    {
        private enum Fields
        {
            TrigColumnRow,
            AcumulateOnValue,
            PrintSumOnValue,
            SumColRow
        }

        public LantaLioListSummation()
        {
            FunctionName = "LantaLioListSummation";
            // The four slots line up with the four Fields members. Fields.SumColRow has ordinal 3,
            // so it reads ArgumentList[3].
            ArgumentList = new string[4];
        }

        public override void Convert(bool preConvert)
        {
            DebugTraceInfo(FunctionName, FunctionAddress, "Converting " + LantaLioFormula);

            SolverenListSummation solverenConvert = new SolverenListSummation();
            // The version slot is left empty, the same as in the column-replace converter.
            solverenConvert.ArgumentList[solverenConvert.IdxVer] = "";
            solverenConvert.ArgumentList[solverenConvert.IdxTrigger] = ArgumentList[(int)Fields.TrigColumnRow];
            solverenConvert.ArgumentList[solverenConvert.IdxAccumulationValue] = ArgumentList[(int)Fields.AcumulateOnValue];
            solverenConvert.ArgumentList[solverenConvert.IdxSummationPrintoutValue] = ArgumentList[(int)Fields.PrintSumOnValue];
            solverenConvert.ArgumentList[solverenConvert.IdxSummationRange] = ArgumentList[(int)Fields.SumColRow];

            string toFormula = solverenConvert.ToSolverenString("");
            // In pre-convert mode the formula is only computed and traced, and the cell is left
            // unchanged.
            if (!preConvert)
            {
                SetCellFormula(toFormula, FunctionAddress);
            }

            DebugTraceInfo(FunctionName, FunctionAddress, "To " + toFormula);
        }

        private void CheckAndWarn(Fields field, string[] supportedFields)
        {
            string s = (ArgumentList[(int)field] == null) ? "" : ArgumentList[(int)field].Replace("\"", "");
            if (Array.IndexOf(supportedFields, s) < 0)
            {
                DebugTraceInfo(FunctionName, FunctionAddress, "!!!Warning not supported field: " + field.ToString() + " = " + s);
            }
        }
    }
}
