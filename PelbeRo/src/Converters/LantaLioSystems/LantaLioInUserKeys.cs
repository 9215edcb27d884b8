/*
 * Rewrites a LantaLioInUserKeys call as a SolverenInPermission call and keeps the text that
 * surrounds the call in the cell formula. Arguments are split by position through
 * SetArgumentListWithBeforeAndAfter. Convert then maps the user key to the dimension slot, the
 * real field name to the column slot, and the numeric flag to TEXT or NUMERIC; the connection
 * argument is not carried over. The rendered call is spliced between the formula text before the
 * function name and the text after the first closing parenthesis that follows it.
 */
using System;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// Converts LantaLioInUserKeys into an SolverenInPermission formula, keeping the text before and
    /// after the call.
    /// </summary>
    internal class LantaLioInUserKeys : LantaLioFunction
    {
        private enum Fields
        {
            Connection = 0,
            UserKey,
            RealFieldName,
            NumericField
        }

        public LantaLioInUserKeys()
        {
            FunctionName = "LantaLioInUserKeys";
            ArgumentList = new string[4];
            ArgumentListCs = new byte[]{ 0, 1, 1, 0 };
        }

        public override void SetArgumentList(string theText)
        {
            // ExOpeninUserKeys does not support keyarguments mixed with regular
            SetArgumentListWithBeforeAndAfter(theText);
        }

        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"Converting {LantaLioFormula}");

            var solverenConvert = new SolverenInPermission();
            solverenConvert.ArgumentList[solverenConvert.IdxDimension] = ArgumentList[(int)Fields.UserKey];
            // The user key is copied unchanged, and this trace marks every conversion so the
            // dimension value can be checked by hand.
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"!!!Warning you have to adjust this dimension: {Fields.UserKey} = {ArgumentList[(int)Fields.UserKey]}");

            solverenConvert.ArgumentList[solverenConvert.IdxColumnName] = ArgumentList[(int)Fields.RealFieldName];

            // Quotes are stripped before matching, so TRUE with or without quotes matches, and a
            // null argument becomes empty and is treated like FALSE. Matching is case-sensitive:
            // any other text, such as lowercase true, hits the default branch, which only traces a
            // warning and leaves the numeric slot unset.
            switch (ArgumentList[(int)Fields.NumericField]?.Replace("\"","") ?? "")
            {
                case "FALSE":
                case "":
                    solverenConvert.ArgumentList[solverenConvert.IdxNumeric] = "\"TEXT\"";
                    break;
                case "TRUE":
                    solverenConvert.ArgumentList[solverenConvert.IdxNumeric] = "\"NUMERIC\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"!!!Warning not supported field: {Fields.NumericField} = {ArgumentList[(int)Fields.NumericField]}");
                    break;
            }

            //The Ord text is read as it is written in the Excel file.
            var startOrdText = LantaLioFormula.IndexOf(FunctionName, StringComparison.OrdinalIgnoreCase);
            int endOrdText;
            if (startOrdText == -1)
            {
                endOrdText = -1;
            }
            else
            {
                // The end of the old call is the first ')' at or after the function name, and
                // everything after that character becomes the kept tail.
                endOrdText = LantaLioFormula.IndexOf(")", startOrdText, StringComparison.OrdinalIgnoreCase);
            }


            // Drops the first character of the rendered call, so the prefix taken from the old
            // formula supplies the start of the result instead.
            var firstParenthesis = solverenConvert.ToSolverenString().Substring(1);



            // For "=IF(LantaLioInUserKeys(a,b,c),1,0)" the prefix is "=IF(" and the suffix is
            // ",1,0)". If the name is not found (the match ignores case), the prefix falls back to
            // =" and the suffix is empty.
            var beginningOfFormula = startOrdText == -1 ? "=\"" : LantaLioFormula.Substring(0, startOrdText);
            var endOfFormula = endOrdText == -1 ? "" : LantaLioFormula.Substring(endOrdText + 1);

            // the beginning and the end of the write formule come from the dc9 formala. We need to add those
            var returnString = beginningOfFormula + firstParenthesis + endOfFormula;



            // With preConvert true, only the trace below records the result, and the cell keeps
            // its old formula.
            if (!preConvert)
            {
                SetCellFormula(returnString, FunctionAddress);
            }
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + returnString);
        }
    }
}
