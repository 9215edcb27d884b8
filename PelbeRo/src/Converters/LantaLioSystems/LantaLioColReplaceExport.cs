/*
 * Rewrites a legacy column-replace export formula as a SolverenColumnReplaceLoad formula. Convert
 * copies the connection, query reference and column area into the matching Solveren slots, blanks
 * the version and checksum slots, renders the text, and writes it to the cell only when preConvert
 * is false. After the write the heading argument is checked. Any heading other than an empty one
 * is reported as a trace warning, but the conversion is not stopped and the formula is still
 * written. The enum ordinals give the positions in ArgumentList, so Connection is slot 0 and
 * Heading is slot 3.
 */
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using System;
using static LanteNor.Classes.TraceInfo;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// Converts the old column-replace export formula to SolverenColumnReplaceLoad. Only the first four
    /// of the 15 argument slots are read.
    /// </summary>
    public class LantaLioColReplaceExport : LantaLioFunction
    {
        private enum Fields
        {
            Connection,
            QueryRef,
            ColumnArea,
            Heading,
        }

        public LantaLioColReplaceExport()
        {
            FunctionName = "LantaLioColReplaceExport";
            ArgumentList = new string[15];
        }

        public override void Convert(bool preConvert)
        {
            DebugTraceInfo(FunctionName, FunctionAddress, "Converting " + LantaLioFormula);

            SolverenColumnReplaceLoad solverenConvert = new SolverenColumnReplaceLoad();
            // The version slot is set to an empty string rather than left unset.
            solverenConvert.ArgumentList[solverenConvert.IdxVer] = "";
            solverenConvert.ArgumentList[solverenConvert.IdxConnection] = ArgumentList[(int)Fields.Connection];
            solverenConvert.ArgumentList[solverenConvert.IdxQueryArea] = ArgumentList[(int)Fields.QueryRef];
            solverenConvert.ArgumentList[solverenConvert.IdxVerticalRange] = ArgumentList[(int)Fields.ColumnArea];
            solverenConvert.ArgumentList[solverenConvert.IdxChecksum] = ""; //Just added to make sure it is not substituted with Offset(0, 1, 1, 1)

            string toFormula = solverenConvert.ToSolverenString("");
            if (!preConvert)
            {
                SetCellFormula(toFormula, FunctionAddress);
            }

            // Runs after the cell is written, so an unsupported heading only adds a warning and
            // never blocks or undoes the conversion.
            CheckAndWarn(Fields.Heading, new string[] { "" });

            DebugTraceInfo(FunctionName, FunctionAddress, "To " + toFormula);
        }

        /// <summary>
        /// A null argument counts as "" and double quotes are removed before the lookup. So "\"\""
        /// becomes "" and passes, while "\"Yes\"" becomes Yes, is not in the list and is traced as
        /// a warning.
        /// </summary>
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
