using System;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// Converts LantaLioInQuery into an SolverenInQuery formula, keeping the text around the call.
    /// </summary>
    public class LantaLioInQuery : LantaLioFunction
    {
        private enum Fields
        {
            Connection = 0,
            QueryRange,
            NumericField,
            PositiveSql
        }

        public LantaLioInQuery()
        {
            FunctionName = "LantaLioInQuery";
            ArgumentList = new string[4];
        }

        public override void SetArgumentList(string theText)
        {
            // LantaLioInQuery does not support keyarguments mixed with regular
            SetArgumentListWithBeforeAndAfter(theText);
        }

        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"Converting {LantaLioFormula}");

            var solverenConvert = new SolverenInQuery();

            solverenConvert.ArgumentList[solverenConvert.IdxConnection] = ArgumentList[(int)Fields.Connection];
            solverenConvert.ArgumentList[solverenConvert.IdxQueryArea] = ArgumentList[(int)Fields.QueryRange];

            // Unlike the user-key variant, FALSE or empty leaves the numeric slot empty rather
            // than writing "TEXT".
            switch (ArgumentList[(int)Fields.NumericField]?.Replace("\"", "") ?? "")
            {
                case "FALSE":
                case "":
                    solverenConvert.ArgumentList[solverenConvert.IdxNumeric] = "";
                    break;
                case "TRUE":
                    solverenConvert.ArgumentList[solverenConvert.IdxNumeric] = "\"NUMERIC\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"!!!Warning not supported field: {Fields.NumericField} = {ArgumentList[(int)Fields.NumericField]}");
                    break;
            }

            // PositiveSql TRUE becomes the TRUEIFEMPTY option; FALSE or empty omits it.
            switch (ArgumentList[(int)Fields.PositiveSql] ?.Replace("\"", "") ?? "")
            {
                case "FALSE":
                case "":
                    solverenConvert.ArgumentList[solverenConvert.IdxTrueIfEmpty] = "";
                    break;
                case "TRUE":
                    solverenConvert.ArgumentList[solverenConvert.IdxTrueIfEmpty] = "\"TRUEIFEMPTY\"";
                    break;
                // Unknown values leave the slot unset and are only traced, so conversion
                // continues.
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"!!!Warning not supported field: {Fields.PositiveSql} = {ArgumentList[(int)Fields.PositiveSql]}");
                    break;
            }

            //The Ord text is read as it is written in the Excel file. In the InQuery first field is the Connection name
            var startOrdText = LantaLioFormula.IndexOf(FunctionName, StringComparison.OrdinalIgnoreCase);
            int endOrdText;
            if (startOrdText == -1)
            {
                endOrdText = -1;
            }
            else
            {
                // Searches from the function name onward for the first ")"; parentheses inside
                // arguments end the match early.
                endOrdText = LantaLioFormula.IndexOf(")", startOrdText, StringComparison.OrdinalIgnoreCase);
            }

            // Drops the leading character of the generated formula because the kept prefix already
            // starts the formula.
            var firstParenthesis = solverenConvert.ToSolverenString().Substring(1);
            // For example "=IF(LantaLioInQuery(a,b),1,0)" keeps "=IF(" before and ",1,0)" after
            // the new call.
            var beginningOfFormula = startOrdText == -1 ? "=\"" : LantaLioFormula.Substring(0, startOrdText);
            var endOfFormula = endOrdText == -1 ? "" : LantaLioFormula.Substring(endOrdText + 1);

            // the beginning and the end of the write formule come from the dc9 formala. We need to add those
            var returnString = beginningOfFormula + firstParenthesis + endOfFormula;

            // The cell is only written on the real pass; the pre-conversion pass just traces the
            // result.
            if (!preConvert)
            {
                SetCellFormula(returnString, FunctionAddress);
            }
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + returnString);
        }
    }
}
