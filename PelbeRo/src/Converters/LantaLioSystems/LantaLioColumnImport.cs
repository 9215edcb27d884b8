/*
 * Takes the arguments of a LantaLioColumnImport call, which must already be in ArgumentList, and
 * copies each one by position into the matching named slot of a new SolverenColumnImport. It then
 * renders that object as formula text. The Fields enum gives the source positions, and the Idx
 * properties of SolverenColumnImport give the target positions. Convert traces the old and new
 * text, and writes the new formula into the cell at FunctionAddress only when preConvert is false.
 */
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// Converts a LantaLioColumnImport cell formula into an SolverenColumnImport formula by copying the
    /// old arguments into the matching new slots.
    /// </summary>
    internal class LantaLioColumnImport : LantaLioFunction
    {
        /// <summary>
        /// Positions of the old call's arguments in ArgumentList, in call order; Convert casts each
        /// member to int to index the array.
        /// </summary>
        private enum Fields
        {
            Connection = 0,
            QueryRef = 1,
            ColumnFields = 2,
            RowValues = 3,
            UpdateMode = 4,
            MarkUpdatedCells = 5,
            TransactionsOff = 6,
            ImportFromColor = 7,
            IgnoreMinus = 8,
            AutoIdField = 9,
            SpecialOptions = 10
        }

        public LantaLioColumnImport()
        {
            FunctionName = "LantaLioColumnImport";
            ArgumentList = new string[12];
        }

        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"Converting {LantaLioFormula}");

            var solverenConvert = new SolverenColumnImport();
            // The version slot has no counterpart in Fields, so it is set to empty text instead of
            // being copied.
            solverenConvert.ArgumentList[solverenConvert.IdxVer] = "";
            solverenConvert.ArgumentList[solverenConvert.IdxConnection] = ArgumentList[(int)Fields.Connection];
            solverenConvert.ArgumentList[solverenConvert.IdxQueryArea] = ArgumentList[(int)Fields.QueryRef];
            solverenConvert.ArgumentList[solverenConvert.IdxVerticalRange] = ArgumentList[(int)Fields.ColumnFields];
            solverenConvert.ArgumentList[solverenConvert.IdxHorizontalRange] = ArgumentList[(int)Fields.RowValues];
            solverenConvert.ArgumentList[solverenConvert.IdxUpdateMode] = ArgumentList[(int)Fields.UpdateMode];
            solverenConvert.ArgumentList[solverenConvert.IdxMarkUpdatedCells] = ArgumentList[(int)Fields.MarkUpdatedCells];
            solverenConvert.ArgumentList[solverenConvert.IdxTransactionsOff] = ArgumentList[(int)Fields.TransactionsOff];
            solverenConvert.ArgumentList[solverenConvert.IdxImportFromColor] = ArgumentList[(int)Fields.ImportFromColor];
            solverenConvert.ArgumentList[solverenConvert.IdxIgnoreMinus] = ArgumentList[(int)Fields.IgnoreMinus];
            solverenConvert.ArgumentList[solverenConvert.IdxAutoFieldId] = ArgumentList[(int)Fields.AutoIdField];
            solverenConvert.ArgumentList[solverenConvert.IdxSpecialOptions] = ArgumentList[(int)Fields.SpecialOptions];
            // TrimMatch has no source argument, so every converted formula gets the quoted string
            // TRUE here regardless of the old call.
            solverenConvert.ArgumentList[solverenConvert.IdxTrimMatch] = "\"TRUE\"";

            var returnString = solverenConvert.ToSolverenString();

            // With preConvert true, the string is only built and traced, and the cell formula
            // stays unchanged.
            if (!preConvert)
            {
                SetCellFormula(returnString, FunctionAddress);
            }
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + returnString);
        }
    }
}
