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
        /// Values are positions in ArgumentList as parsed from the old formula, so the order must
        /// match the old function's argument order.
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
            // Twelve slots although Fields only names eleven; index 11 is never read here.
            ArgumentList = new string[12];
        }

        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"Converting {LantaLioFormula}");

            var solverenInvQuery = new SolverenColumnImport();
            // The version argument is always left empty in the converted formula.
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxVer] = "";
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxConnection] = ArgumentList[(int)Fields.Connection];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxQueryArea] = ArgumentList[(int)Fields.QueryRef];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxVerticalRange] = ArgumentList[(int)Fields.ColumnFields];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxHorizontalRange] = ArgumentList[(int)Fields.RowValues];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxUpdateMode] = ArgumentList[(int)Fields.UpdateMode];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxMarkUpdatedCells] = ArgumentList[(int)Fields.MarkUpdatedCells];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxTransactionsOff] = ArgumentList[(int)Fields.TransactionsOff];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxImportFromColor] = ArgumentList[(int)Fields.ImportFromColor];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxIgnoreMinus] = ArgumentList[(int)Fields.IgnoreMinus];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxAutoFieldId] = ArgumentList[(int)Fields.AutoIdField];
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxSpecialOptions] = ArgumentList[(int)Fields.SpecialOptions];
            // Trim matching is always switched on, whatever the old formula said.
            solverenInvQuery.ArgumentList[solverenInvQuery.IdxTrimMatch] = "\"TRUE\"";

            var returnString = solverenInvQuery.ToSolverenString();

            // In a pre-conversion pass the formula is only built and traced, the cell stays
            // unchanged.
            if (!preConvert)
            {
                SetCellFormula(returnString, FunctionAddress);
            }
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + returnString);
        }
    }
}
