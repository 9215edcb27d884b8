/*
 * Converts a LantaLioDrillDown formula into a Solveren drill-down formula. SetArgumentList splits
 * the raw formula text into the positional arguments named by Fields and keeps each range list in
 * one piece. Convert then maps those arguments onto SolverenDrillDown slots and pairs fixed source
 * cells with target cells. The result is written to the cell unless preConvert is set. Convert
 * dereferences the FromFixedCells and TargetCells entries, so these must be filled before it runs.
 */
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Converters.LantaLioSystems
{
    public class LantaLioDrillDown : LantaLioFunction
    {
        public LantaLioDrillDown()
        {
            FunctionName = "LantaLioDrillDown";
            ArgumentList = new string[13];
        }

        public override void SetArgumentList(string theText)
        {

            LantaLioFormula = theText;

            // Commas inside the first two LantaLioRangeList(...) groups are masked as '|' so the
            // later Split(',') keeps each range list as one argument.
            int start1 = theText.IndexOf("LantaLioRangeList(");
            // When no range list is present, the bounds stay -1, so no comma index can fall inside
            // them.
            int end1 = start1 != -1 ? theText.IndexOf(")", start1) : -1;

            int start2 = end1 != -1 ? theText.IndexOf("LantaLioRangeList(", end1) : -1;
            int end2 = start2 != -1 ? theText.IndexOf(")", start2) : -1;

            for (int idx = 0; idx < theText.Length; idx++)
            {
                if (theText[idx] == ',')
                {
                    if ((idx >= start1 && idx <= end1) ||
                        (idx >= start2 && idx <= end2))
                    {

                        // The replacement keeps the string length the same, so the start and end
                        // positions found earlier stay valid.
                        theText = theText.Remove(idx, 1).Insert(idx, "|");
                    }
                }
            }

            int start = theText.IndexOf(FunctionName) + (FunctionName.Length + 1);
            // The closing parenthesis is searched for after the later range list, so a ')' inside
            // a range list cannot end the argument text. With no range lists this is the first ')'
            // in the formula.
            int end = theText.IndexOf(")", (end1 > end2 ? end1 : end2) + 1);

            // On an empty or malformed argument span, ArgumentList is left as it was.
            if (end <= start)
                return;

            string[] theArgsArray = theText.Substring(start, end - start).Split(',');

            // Index 2 is TargetCells. A plain value such as "A1:A3" becomes A1|A3, so Convert can
            // split it on '|' in the same way as a range list.
            if (theArgsArray[2].ToUpper().IndexOf("LANTALIORANGELIST(") == -1)
            {
                theArgsArray[2] = theArgsArray[2].Trim('"').Replace(':', '|');
            }

            for (int i = 0; i < ArgumentList.Length && i < theArgsArray.Length; i++)
            {
                ArgumentList[i] = theArgsArray[i].Trim().ToUpper();
            }
        }

        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "Converting " + LantaLioFormula);
            SolverenDrillDown theProvider = new SolverenDrillDown();
            theProvider.ArgumentList[theProvider.IdxVer] = ""; // Do not supported.         

            theProvider.ArgumentList[theProvider.IdxFromFunctionArea] = this.ArgumentList[(int)Fields.FromFunction];
            theProvider.ArgumentList[theProvider.IdxVerticalRange] = this.ArgumentList[(int)Fields.FromColumnValues];
            theProvider.ArgumentList[theProvider.IdxHorizontalRange] = this.ArgumentList[(int)Fields.FromRowValues];

            theProvider.ArgumentList[theProvider.IdxWorkbook] = this.ArgumentList[(int)Fields.TargetWorkbook];
            theProvider.ArgumentList[theProvider.IdxWorksheet] = this.ArgumentList[(int)Fields.TargetPage];

            // After the wrapper is removed, each list is '|'-separated, and a single cell yields a
            // one-element array.
            string[] fromFixed = this.ArgumentList[(int)Fields.FromFixedCells].ToUpper().Replace("LANTALIORANGELIST(", "").Replace(")", "").Split('|');
            string[] extraFields = this.ArgumentList[(int)Fields.TargetCells].ToUpper().Replace("LANTALIORANGELIST(", "").Replace(")", "").Split('|');
            // Fixed cells are shifted right by the excess of target cells, so the two lists end
            // aligned. For example, 3 target cells and 2 fixed cells give offset 1, filling slots
            // 7 and 8. More fixed cells than target cells shift nothing: those past the targets
            // have no target.
            int offset = System.Math.Max(0, extraFields.Length - fromFixed.Length);

            for (int i = 6 + offset; i <= 15; i++)
                theProvider.ArgumentList[i] = (i - (6 + offset)) < fromFixed.Length ? fromFixed[i - (6 + offset)] : "";

            // Target cells fill slots 16 to 25 from the first target. Any targets beyond ten are
            // not placed here.
            for (int i = 16; i <= 25; i++) // Pairs to extra
                theProvider.ArgumentList[i] = (i - 16) < extraFields.Length ? extraFields[i - 16] : "";

            string extra = "";

            // Pairs past the tenth slot go into the extra string as fixed#target joined by '|'.
            // For example, 12 fixed and 12 target cells with offset 0 give "F11#T11|F12#T12",
            // taken from index 10 and index 11 of each list.
            if ((fromFixed.Length + offset) > 10)
            {
                for (int i = 11; i <= (fromFixed.Length + offset) && (i <= extraFields.Length && (i - offset) > 0); i++)
                {
                    extra += (i > 11 ? "|" : "") + fromFixed[i - offset - 1] + "#" + extraFields[i - 1];
                }
            }

            // The extra string is always quoted, so with no overflow pairs the slot holds a pair
            // of quotes.
            theProvider.ArgumentList[theProvider.IdxExtraFields] = "\"" + extra + "\"";

            string result = theProvider.ToSolverenString("");

            if (!preConvert)
            {
                SetCellFormula(result, FunctionAddress);
            }

            // Only an empty value is accepted here. Any other value logs a warning after the
            // formula has already been written.
            CheckAndWarn(Fields.UpdateOption, new string[] { "" });
            CheckAndWarn(Fields.EwrName, new string[] { "" });

            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + result);
        }

        private void CheckAndWarn(Fields field, string[] supportedFields)
        {
            string fieldValue = this.ArgumentList[(int)field]?.Replace("\"", "") ?? "";
            if (System.Array.IndexOf(supportedFields, fieldValue) < 0)
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "!!!Warning not supported field: " + field.ToString() + " = " + fieldValue);
            }
        }

        /// <summary>
        /// The enum order gives each argument's position in the split formula text.
        /// </summary>
        private enum Fields { TargetWorkbook, TargetPage, TargetCells, FromColumnValues, FromRowValues, FromFunction, FromFixedCells, UpdateOption, EwrName };

    }
}
