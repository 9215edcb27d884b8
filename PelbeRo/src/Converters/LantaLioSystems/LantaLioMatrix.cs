/*
 * Converts one matrix formula, held as positional arguments, into a SolverenMatrixMultiLoad
 * formula. Convert copies the connection, query and range arguments into the target's indexed
 * slots and reads a settings block from the worksheet range named in DataValues. It then maps each
 * option keyword through switch statements, logging a warning for values it cannot map. The built
 * formula is written to the cell only when preConvert is false, while the trace and CheckAndWarn
 * calls run either way. The private Fields enum fixes which ArgumentList position each argument
 * occupies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Converters.LantaLioSystems
{
    public class LantaLioMatrix : LantaLioFunction
    {
        /// <summary>
        /// Sets the name used in every trace line and allocates the positional argument array that
        /// the caller fills before Convert runs.
        /// </summary>
        public LantaLioMatrix()
        {
            FunctionName = nameof(LantaLioMatrix);
            // Sixteen slots are allocated, while Fields uses positions 0 to 14.
            ArgumentList = new string[16];
        }

        /// <summary>
        /// Builds the target formula slot by slot from ArgumentList. With preConvert set, it only
        /// traces the result and writes nothing to the sheet.
        /// </summary>
        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"Converting {LantaLioFormula}");

            // The target's slots are addressed through its Idx properties, not through Fields, so
            // the two position schemes never mix.
            var excoMatrixMultiLoad = new SolverenMatrixMultiLoad();
            // Version and data-value slots are emptied. DataValues is not passed on because it
            // names the settings range read below, not a value range.
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxVer] = "";
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxConnection] = ArgumentList[(int) Fields.Connection];
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxQueryArea] = ArgumentList[(int) Fields.QueryRef];
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxVerticalRange] = ArgumentList[(int) Fields.ColumnValues];
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxHorizontalRange] = ArgumentList[(int) Fields.RowValues];
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxDataValues] = "";
            // The Excel spreadsheet wrapper must have its worksheet set before get_Range is called
            // on it below.
            excoMatrixMultiLoad.SolverenSpreadSheet = new Classes.SolverenSpreadSheetExcel();

            ((Classes.SolverenSpreadSheetExcel) excoMatrixMultiLoad.SolverenSpreadSheet).setWorksheet(XlWorkSheet);

            // The settings block is read as a two-dimensional array indexed from 1, as the [1, 1]
            // to [3, 1] reads show. Each of its first three rows holds one "key=value" text.
            var valueFieldSettingsIn = excoMatrixMultiLoad.SolverenSpreadSheet
                .get_Range(ArgumentList[(int) Fields.DataValues]).Value2As2dim(false);

            // Takes the text after the first '=', trims trailing spaces and upper-cases it. For
            // example "ValueFields=InColRef " gives "INCOLREF". A cell with no '=' makes index 1
            // fail with IndexOutOfRangeException. An unmatched value leaves the orientation slot
            // unset.
            switch (valueFieldSettingsIn[1, 1].ToString().Split('=')[1].TrimEnd().ToUpper())
            {
                case "INCOLREF":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxPivotOrientation] = "\"INCOLREF\"";
                    break;
                case "INROWREF":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxPivotOrientation] = "\"INROWREF\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: ValueFields other than InColRef and InRowRef.");
                    break;
            }

            // Split always returns at least one element, even for an empty value, so this count is
            // always above zero and the warning is logged on every conversion.
            var drillDownFields = valueFieldSettingsIn[2, 1].ToString().Split('=')[1].TrimEnd().Split(':').ToList();
            if ((from drillDownField
                        in drillDownFields
                    select drillDownField)
                .ToList().Count > 0)
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                    "!!!Warning not supported field: DrillDownFields, we show all fields.");
            }

            // The same applies here: the map-fields warning is logged on every conversion.
            var mapFields = valueFieldSettingsIn[3, 1].ToString().Split('=')[1].TrimEnd().Split(':').ToList();
            if ((from drillDownField
                        in mapFields
                    select drillDownField)
                .ToList().Count > 0)
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                    "!!!Warning not supported field: MapFields, we take them as they come.");
            }

            // Decimal digits are passed through unchanged, with no parsing or range check.
            excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxRound] =
                ArgumentList[(int) Fields.DecimalDigits];

            // Fields.RowColumn ignored for Converting to Solveren.

            switch (ArgumentList[(int) Fields.HideRowsColumns]?.ToUpper() ?? "")
            {
                // A null argument is turned into "" by the ?? above, so a missing option also
                // lands here and clears the slot.
                case "":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxHideEmpty] = "";
                    break;
                case "EMPTYCOLUMNS":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxHideEmpty] = "\"COLUMNS\"";
                    break;
                case "EMPTYROWS":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxHideEmpty] = "\"ROWS\"";
                    break;
                // Only this exact order matches. "EMPTYROWS:EMPTYCOLUMNS" falls to default, which
                // logs a warning and leaves IdxHideEmpty unset.
                case "EMPTYCOLUMNS:EMPTYROWS":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxHideEmpty] = "\"ROWSANDCOLUMNS\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        $"!!!Warning not supported field: {Fields.HideRowsColumns} = {ArgumentList[(int) Fields.HideRowsColumns]}");
                    break;
            }

            // Maps the old initialisation mode to the target's output operation. Unknown modes are
            // only traced, and the slot keeps whatever the target object holds.
            switch (ArgumentList[(int) Fields.InitMatrix]?.ToUpper() ?? "")
            {
                case "":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxOutputOperation] = "";
                    break;
                case "LEAVEOLDVALUES":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxOutputOperation] =
                        "\"LEAVEOLDVALUES\"";
                    break;
                case "ADD":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxOutputOperation] =
                        "\"ADDTOEXISTING\"";
                    break;
                case "SUBTRACT":
                    // Unlike the sibling cases, this value comes from the shared AProviderFunction
                    // constant at element 2 instead of an inline literal.
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxOutputOperation] =
                        AProviderFunction.SubtractFromExistingValues[2];
                    break;
                case "MATRIXMULTIPLY":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxOutputOperation] =
                        "\"MULTIPLYEXISTINGBY\"";
                    break;
                case "MATRIXDIVIDE":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxOutputOperation] =
                        "\"DIVIDEEXISTINGBY\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        $"!!!Warning not supported field: {Fields.InitMatrix} = {ArgumentList[(int) Fields.InitMatrix]}");
                    break;
            }

            // Only the exact text TRUE, in any case, selects show-always. Otherwise the old
            // formula's special options are checked for a show-on-data marker, and the never
            // option is the fallback.
            if (ArgumentList[(int) Fields.ShowZeroValue]?.ToUpper() == "TRUE")
                excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxZero] =
                    AProviderFunction.ShowZeroAlways[1];
            else if ((ArgumentList[(int) Fields.SpecialOptions]?.ToUpper() ?? "")
                .Contains("SHOWZEROONDATA"))
                excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxZero] =
                    AProviderFunction.ShowZeroOnData[1];
            else
                excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxZero] =
                    AProviderFunction.ShowZeroNever[1];

            // Each single-axis keyword maps to one AProviderFunction constant at element 1. The
            // combined form must be exactly "INCOLREF:INROWREF" after upper-casing.
            switch (ArgumentList[(int) Fields.NoMatchingData]?.ToUpper() ?? "")
            {
                case "":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] = "";
                    break;
                case "INCOLREFNOMATCH":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.VerticalNoMatch[1];
                    break;
                case "INROWREFNOMATCH":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.HorizontalNoMatch[1];
                    break;
                case "INMATRIXREFNOMATCH":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.HorizontalAndVerticalNoMatch[1];
                    break;
                case "INCOLREFMULTIPLEMATCH":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.VerticalMultipleMatch[1];
                    break;
                case "INROWREFMULTIPLEMATCH":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.HorizontalMultipleMatch[1];
                    break;
                case "INMATRIXMULTIPLEMATCH":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.HorizontalAndVerticalMultipleMatch[1];
                    break;
                case "INCOLREF":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.VerticalNoOrMultipleMatch[1];
                    break;
                case "INROWREF":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.HorizontalNoOrMultipleMatch[1];
                    break;
                case "INCOLREF:INROWREF":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxMatchWarning] =
                        AProviderFunction.HorizontalAndVerticalNoOrMultipleMatch[1];
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        $"!!!Warning not supported field: {Fields.NoMatchingData} = {ArgumentList[(int) Fields.NoMatchingData]}");
                    break;
            }

            // Translates the old column/row wording into the target's vertical/horizontal terms.
            switch (ArgumentList[(int) Fields.IgnoreMinus]?.ToUpper() ?? "")
            {
                case "":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxIgnoreMinus] = "";
                    break;
                case "INCOLUMNVALUES":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxIgnoreMinus] =
                        "\"VERTICAL\"";
                    break;
                case "INROWVALUES":
                    excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxIgnoreMinus] =
                        "\"HORIZONTAL\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        $"!!!Warning not supported field: {Fields.IgnoreMinus} = {ArgumentList[(int) Fields.IgnoreMinus]}");
                    break;
            }

            // These checks run in order. When both NOSUM flags appear anywhere (substring match),
            // only a warning is logged. A plain INCOLREF or INROWREF token among the
            // colon-separated parts is also only logged. For example "INCOLREF:INROWREFNOSUM" hits
            // the INCOLREF branch. In all three warning branches IdxAutoFill is never assigned.
            if ((ArgumentList[(int) Fields.ColumnRowAutoFill]?.ToUpper() ?? "")
                .Contains("INCOLREFNOSUM") &&
                (ArgumentList[(int) Fields.ColumnRowAutoFill]?.ToUpper() ?? "")
                .Contains("INROWREFNOSUM"))
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                    $"!!!Warning not supported field: {Fields.ColumnRowAutoFill} = {ArgumentList[(int) Fields.ColumnRowAutoFill]}");
            }
            else if ((ArgumentList[(int) Fields.ColumnRowAutoFill]?.ToUpper() ?? "")
                .Split(':').Contains("INCOLREF"))
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                    $"!!!Warning not supported field: {Fields.ColumnRowAutoFill} = {ArgumentList[(int) Fields.ColumnRowAutoFill]}");
            }
            else if ((ArgumentList[(int) Fields.ColumnRowAutoFill]?.ToUpper() ?? "")
                .Split(':').Contains("INROWREF"))
            {
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                    $"!!!Warning not supported field: {Fields.ColumnRowAutoFill} = {ArgumentList[(int) Fields.ColumnRowAutoFill]}");
            }
            else
            {
                // Reached only when no warning branch matched. Here a single NOSUM keyword must be
                // the whole value, and anything else, including empty, clears the slot.
                switch (ArgumentList[(int) Fields.ColumnRowAutoFill]?.ToUpper() ?? "")
                {
                    case "INCOLREFNOSUM":
                        excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxAutoFill] =
                            "\"VERTICAL\"";
                        break;
                    case "INROWREFNOSUM":
                        excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxAutoFill] =
                            "\"HORIZONTAL\"";
                        break;
                    default:
                        excoMatrixMultiLoad.ArgumentList[excoMatrixMultiLoad.IdxAutoFill] = "";
                        break;
                }
            }

            // Fields.ExportToColor ignored for Converting to Solveren.
            // Fields.RowColumn ignored for Converting to Solveren.

            var newSolverenFormula = excoMatrixMultiLoad.ToSolverenString("");

            // Pre-conversion passes build and trace the formula without touching the cell at
            // FunctionAddress.
            if (!preConvert)
            {
                SetCellFormula(newSolverenFormula, FunctionAddress);
            }

            // With only "" supported, any non-empty RowColumn or ExportToColor value (after quotes
            // are stripped) is reported as unsupported.
            CheckAndWarn(Fields.RowColumn, new[] {""});
            CheckAndWarn(Fields.ExportToColor, new[] {""});

            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, $"To {newSolverenFormula}");
        }

        /// <summary>
        /// Removes every double quote and treats null as "". It then looks for an exact,
        /// case-sensitive match in the supported list. For example "\"\"" becomes "" and passes
        /// against {""}. The method only traces and changes no state.
        /// </summary>
        private void CheckAndWarn(Fields field, IEnumerable<string> supportedFields)
        {
            var valueToCheck = ArgumentList[(int) field]?.Replace("\"", "") ?? "";

            if (supportedFields.ToList().IndexOf(valueToCheck) < 0)
                TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                    "!!!Warning not supported field: " + field + " = " + valueToCheck);
        }

        /// <summary>
        /// Member order defines each argument's index in ArgumentList, so inserting or reordering
        /// members shifts every argument read by Convert.
        /// </summary>
        private enum Fields
        {
            Connection,
            QueryRef,
            ColumnValues,
            RowValues,
            DataValues,
            HideRowsColumns,
            InitMatrix,
            RowColumn,
            DecimalDigits,
            ShowZeroValue,
            NoMatchingData,
            ColumnRowAutoFill,
            ExportToColor,
            IgnoreMinus,
            SpecialOptions
        }
    }
}
