using System;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Sheet function that holds the sheet's publish settings: "WORKSHEET" or "WORKBOOK" for Load Data and for
    /// Store Data, "LOADONOPEN", "LOADAFTERSTORE", and "TRUE" or "FALSE" for hiding the gridlines and the headers,
    /// protecting the sheet and collapsing its groupings; the freeze panes cell. The ribbon's publish options apply
    /// them.
    /// Slots: Ver, LoadDefaultMode, StoreDefaultMode, UpdateOnOpen, UpdateAfterSave, HideGridlines, HideHeaders,
    /// FreezePanes, ProtectSheet, CollapseGroupings.
    /// </summary>
    public class SolverenPublish : AProviderFunction
    {
        public SolverenPublish()
        {
            FunctionName = AProviderFunction.SolverenPublish;
            ArgumentList = new[] { "", "", "", "", "", "", "", "", "", "" };
            ArgumentListCs = null;
            FunctionType = SheetFunctionType;
            IdxVer = 0;
            IdxLoadDefaultMode = 1;
            IdxStoreDefaultMode = 2;
            IdxUpdateOnOpen = 3;
            IdxUpdateAfterSave = 4;
            IdxHideGridlines = 5;
            IdxHideHeaders = 6;
            IdxFreezePanes = 7;
            IdxProtectSheet = 8;
            IdxCollapseGroupings = 9;
        }

        /// <summary>
        /// Whether Load Data (or Store Data) runs the whole workbook.
        /// </summary>
        public bool PublishesWorkbook(bool store) => ArgumentList[store ? IdxStoreDefaultMode : IdxLoadDefaultMode].EqualsTrimArgCi(WorkbookArg);

        /// <summary>
        /// Whether the sheet is loaded when its workbook opens ("LOADONOPEN").
        /// </summary>
        public bool LoadsOnOpen() => ArgumentList[IdxUpdateOnOpen].EqualsTrimArgCi(LoadOnOpenArg);

        /// <summary>
        /// Whether Store Data loads the sheet ("LOADAFTERSTORE"), or its workbook ("LOADWORKBOOKAFTERSTORE"), after
        /// the stores.
        /// </summary>
        public bool LoadsAfterStore(bool workbook) => ArgumentList[IdxUpdateAfterSave].EqualsTrimArgCi(workbook ? LoadWorkbookAfterStore[2] : LoadAfterStoreArg);

        public bool IsSet(int idx) => ArgumentList[idx].EqualsTrimArgCi(TrueArg);

        /// <summary>
        /// The cell whose rows above and columns to the left stay in view; "" for none.
        /// </summary>
        public string GetFreezePanes() => ArgumentList[IdxFreezePanes];

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxFreezePanes]))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        /// <summary>
        /// The settings are read where they apply: a load has nothing to do.
        /// </summary>
        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            return ArgumentList[IdxFreezePanes] != "" && GetFunctionIntersects(cell, ArgumentList[IdxFreezePanes]);
        }
    }
}
