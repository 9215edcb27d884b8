/*
 * Converts a LantaLioClearArea formula into a Solveren clear-area formula. Convert copies the ten
 * positional arguments into a SolverenClearArea provider, blanks its version slot, and writes the
 * resulting formula to the cell unless preConvert is set.
 */
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Converters.LantaLioSystems
{
    public class LantaLioClearArea : LantaLioFunction
    {
        public LantaLioClearArea()
        {
            FunctionName = "LantaLioClearArea";
            ArgumentList = new string[10];
        }

        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "Converting " + LantaLioFormula);
            SolverenClearArea theProvider = new SolverenClearArea();

            theProvider.ArgumentList[theProvider.IdxVer] = ""; // Do not supported.         

            // Provider slots 1 to 10 receive arguments 0 to 9, so each argument moves up by one
            // position.
            for (int i = 1; i < 11; i++)
            {
                theProvider.ArgumentList[i] = this.ArgumentList[i - 1];
            }

            string result = theProvider.ToSolverenString("");

            // With preConvert set, the result is only traced and the cell keeps its formula.
            if (!preConvert)
            {
                SetCellFormula(result, FunctionAddress);
            }

            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + result);
        }

        private void CheckAndWarn(Fields field, string[] supportedFields)
        {
            // Quotes are stripped, and a null argument becomes the empty string, before the exact
            // match against the supported values.
            string fieldValue = this.ArgumentList[(int)field]?.Replace("\"", "") ?? "";
            if (System.Array.IndexOf(supportedFields, fieldValue) < 0)
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "!!!Warning not supported field: " + field.ToString() + " = " + fieldValue);
            }
        }

        private enum Fields { Area1, Area2, Area3, Area4, Area5, Area6, Area7, Area8, Area9, Area10 };

    }
}
