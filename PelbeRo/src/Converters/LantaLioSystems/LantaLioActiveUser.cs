/*
 * Rewrites a legacy active-user cell formula as a SolverenActiveUser formula by copying its single
 * argument into the user-name output range slot and rendering the result with ToSolverenString.
 * The new formula is written to the cell at FunctionAddress only when preConvert is false, and the
 * before and after texts are traced either way.
 */
using LanteNor.Providers.LantaLioSystems;
using static LanteNor.Classes.TraceInfo;

namespace PelbeRo.Converters.LantaLioSystems
{
    /// <summary>
    /// Converts an old active-user formula into the current SolverenActiveUser formula. Its only
    /// argument becomes the user-name output range.
    /// </summary>
    public class LantaLioActiveUser : LantaLioFunction
    {
        private enum Fields
        {
            OutputCell
        }

        public LantaLioActiveUser()
        {
            FunctionName = "LantaLioActiveUser";
            ArgumentList = new string[1];
        }

        public override void Convert(bool preConvert)
        {
            DebugTraceInfo(FunctionName, FunctionAddress, "Converting " + LantaLioFormula);

            SolverenActiveUser solverenConvert = new SolverenActiveUser();
            solverenConvert.ArgumentList[solverenConvert.IdxUserNameOutputRange] = ArgumentList[0];

            string toFormula = solverenConvert.ToSolverenString("");
            // With preConvert true the formula is still built and traced, but the cell keeps its
            // old formula.
            if (!preConvert)
            {
                SetCellFormula(toFormula, FunctionAddress);
            }

            DebugTraceInfo(FunctionName, FunctionAddress, "To " + toFormula);
        }
    }
}
