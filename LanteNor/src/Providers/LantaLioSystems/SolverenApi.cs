/*
 * Defines a provider function that logs its start and finish, then writes a newly created
 * DataTable into the spreadsheet. The constructor fills seven argument slots and sets which index
 * holds each setting. Run later reads the print area, trailing-column hiding and orientation from
 * those slots.
 */
using LanteNor.Classes;
using System.Data;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary> The class to run the API list load </summary>
    public class SolverenApi : AProviderFunction
    {
        public SolverenApi()
        {
            FunctionName = nameof(SolverenApi);
            // Seven empty slots, one for each index set below; every index must stay below seven,
            // or the default assignments and Run throw IndexOutOfRangeException.
            ArgumentList = new string[] { "", "", "", "", "", "", "" };
            ArgumentListCs = null;
            FunctionType = "UPDATE";

            IdxClear = 0;
            IdxConnection = 1;
            IdxQueryArea = 2;
            IdxPrintArea = 3;
            IdxChecksum = 4;
            IdxPrintOrientation = 5;
            IdxHideTrailing = 6;

            // Default Values
            ArgumentList[IdxHideTrailing] = FalseArg;
            // The checksum default is a two-character string holding a pair of double quotes, not
            // an empty string.
            ArgumentList[IdxChecksum] = "\"\"";
            ArgumentList[IdxPrintOrientation] = VerticalArg;
        }

        /// <summary>
        /// Run
        /// </summary>
        /// <param name="DrillDownRange"></param>
        /// <param name="inspect"></param>
        public override void Run(SolverenRange DrillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName + " (" + FunctionAddress + ") Run Start");

            TraceInfo.DataTraceInfo("SolverenAPI Loading data Start", true);

            var dt = new DataTable();

            TraceInfo.DataTraceInfo("SolverenAPI Loading data Finished", true);

            // Write Data to Excel
            SolverenSpreadSheet.SetRangeValue2(dt,
                ArgumentList[IdxPrintArea],    // PrintArea = "" / *
                ArgumentList[IdxHideTrailing], // HideTrailingColumns
                ArgumentList[IdxPrintOrientation], // Vertical
                false, // LatestView
                null);

            TraceInfo.RunningTraceInfo(FunctionName + " (" + FunctionAddress + ") Run Finished");
        }
    }
}
