/*
 * Translates one LantaLio matrix-export cell formula into a SolverenMatrixLoad formula. Convert
 * reads the positional arguments in ArgumentList, whose slots follow the Fields enum order. It
 * copies the plain arguments straight across and maps each keyword option through a switch onto
 * the matching SolverenMatrixLoad slot. The text from ToSolverenString is written back to the cell
 * at FunctionAddress unless the call is a pre-conversion pass. Values with no counterpart are not
 * converted; they only produce a trace warning, either from a switch default or from CheckAndWarn,
 * which runs after the new formula is built.
 */
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using System;

namespace PelbeRo.Converters.LantaLioSystems
{
    public class LantaLioMatrixExport : LantaLioFunction
    {
        /// <summary>
        /// Each member's numeric value is its index in ArgumentList, so reordering or inserting
        /// members shifts every mapping in Convert and CheckAndWarn.
        /// </summary>
        private enum Fields
        {
            Connection,
            Query,
            ColumnValues,
            RowValues,
            HideRowsColumns,
            InitMatrix,
            RowColumn,
            DecimalDigits,
            ShowZeroValue,
            NoMatchingData,
            ColumnWhereClause,
            ColumnRowAutoFill,
            ExportToColor,
            CheckValueColor,
            IgnoreMinus,
            SpecialOptions
        }

        public LantaLioMatrixExport()
        {
            // Also used as the label on every trace message this class writes.
            FunctionName = "LantaLioMatrixExport";
            // Sized to one slot per Fields member, 16 in all, by taking the last member's value
            // plus one; a member added after SpecialOptions would need this bound changed.
            ArgumentList = new string[(int) Fields.SpecialOptions + 1];
        }

        /// <summary>
        /// When preConvert is true the formula is still built and traced, but the cell is left
        /// unchanged.
        /// </summary>
        public override void Convert(bool preConvert)
        {
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "Converting " + LantaLioFormula);
            var SolverenMatrixLoad = new SolverenMatrixLoad();
            // The version and checksum slots are set empty rather than taken from any source
            // argument.
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxVer] = "";
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxConnection] = ArgumentList[(int) Fields.Connection];
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxQueryArea] = ArgumentList[(int) Fields.Query];
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxVerticalRange] = ArgumentList[(int) Fields.ColumnValues];
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHorizontalRange] = ArgumentList[(int) Fields.RowValues];
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxChecksum] = "";
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxRound] = ArgumentList[(int) Fields.DecimalDigits];
            SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxTrimOutput] = AProviderFunction.TrimMatch[1];
            // A null argument is treated like an empty one. Matching is on the uppercased text
            // with any quotes kept, so only the bare keywords below are recognised. An
            // unrecognised value leaves the output-operation slot unassigned here and only logs a
            // warning.
            switch (ArgumentList[(int)Fields.InitMatrix]?.ToUpper() ?? "")
            {
                case "":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxOutputOperation] = "";
                    break;
                case "LEAVEOLDVALUES":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxOutputOperation] = "\"LEAVEOLDVALUES\"";
                    break;
                case "ADD":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxOutputOperation] = "\"ADDTOEXISTING\"";
                    break;  
                case "SUBTRACT":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxOutputOperation] = AProviderFunction.SubtractFromExistingValues[2];
                    break;
                case "MATRIXMULTIPLY":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxOutputOperation] = "\"MULTIPLYEXISTINGBY\"";
                    break;
                case "MATRIXDIVIDE":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxOutputOperation] = "\"DIVIDEEXISTINGBY\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.InitMatrix + " = " +
                        ArgumentList[(int) Fields.InitMatrix]);
                    break;
            }
            // The two hide slots are always set as a pair. The combined option must be written
            // exactly as EMPTYROWS:TRAILINGROWS; the reverse order, TRAILINGROWS:EMPTYROWS, falls
            // to the default case and sets neither slot.
            switch (ArgumentList[(int) Fields.HideRowsColumns]?.ToUpper() ?? "")
            {
                case "":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideTrailing] = "";
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideEmpty] = "";
                    break;
                case "EMPTYCOLUMNS":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideTrailing] = "";
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideEmpty] = "\"COLUMNS\"";
                    break;
                case "EMPTYROWS":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideTrailing] = "";
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideEmpty] = "\"ROWS\"";
                    break;
                case "TRAILINGROWS":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideTrailing] = "\"ROWS\"";
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideEmpty] = "";
                    break;
                case "EMPTYROWS:TRAILINGROWS":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideTrailing] = "\"ROWS\"";
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxHideEmpty] = "\"ROWS\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.HideRowsColumns + " = " +
                        ArgumentList[(int) Fields.HideRowsColumns]);
                    break;
            }
            // Column references map to VERTICAL and row references to HORIZONTAL, the same
            // orientation rule that IgnoreMinus uses below.
            switch (ArgumentList[(int) Fields.ColumnRowAutoFill]?.ToUpper() ?? "")
            {
                case "":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxAutoFill] = "";
                    break;
                case "INCOLREFNOSUM":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxAutoFill] = "\"VERTICAL\"";
                    break;
                case "INROWREFNOSUM":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxAutoFill] = "\"HORIZONTAL\"";
                    break;
                // The combined form lists the column keyword first here, while the IgnoreMinus
                // switch below expects the row keyword first; either order other than the one
                // written is rejected.
                case "INCOLREFNOSUM:INROWREFNOSUM":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxAutoFill] = "\"HORIZONTAL AND VERTICAL\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.ColumnRowAutoFill + " = " +
                        ArgumentList[(int) Fields.ColumnRowAutoFill]);
                    break;
            }
            switch (ArgumentList[(int) Fields.IgnoreMinus]?.ToUpper() ?? "")
            {
                case "":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxIgnoreMinus] = "";
                    break;
                case "INCOLUMNVALUES":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxIgnoreMinus] = "\"VERTICAL\"";
                    break;
                case "INROWVALUES":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxIgnoreMinus] = "\"HORIZONTAL\"";
                    break;
                case "INROWVALUES:INCOLUMNVALUES":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxIgnoreMinus] = "\"HORIZONTAL AND VERTICAL\"";
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.IgnoreMinus + " = " +
                        ArgumentList[(int) Fields.IgnoreMinus]);
                    break;
            }
            // Nine keywords are recognised, each combining a column, row or matrix prefix with
            // no-match, multiple-match or both. All but the first take their target from an
            // AProviderFunction array rather than a quoted literal.
            switch (ArgumentList[(int) Fields.NoMatchingData]?.ToUpper() ?? "")
            {
                case "":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = "";
                    break;
                case "INCOLREFNOMATCH":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = "\"VERTICALNOMATCH\"";
                    break;
                case "INCOLREFMULTIPLEMATCH":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.VerticalMultipleMatch[1];
                    break;
                case "INCOLREF":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.VerticalNoOrMultipleMatch[1];
                    break;
                case "INROWREFNOMATCH":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.HorizontalNoMatch[1];
                    break;
                case "INROWREFMULTIPLEMATCH":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.HorizontalMultipleMatch[1];
                    break;
                case "INROWREF":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.HorizontalNoOrMultipleMatch[1];
                    break;
                case "INMATRIXNOMATCH":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.HorizontalAndVerticalNoMatch[1];
                    break;
                case "INMATRIXMULTIPLEMATCH":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.HorizontalAndVerticalMultipleMatch[1];
                    break;
                case "INCOLREF:INROWREF":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxMatchWarning] = AProviderFunction.HorizontalAndVerticalNoOrMultipleMatch[1];
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.NoMatchingData + " = " +
                        ArgumentList[(int) Fields.NoMatchingData]);
                    break;
            }
            // TRUE and FALSE choose the always and never zero-display settings; the SpecialOptions
            // switch that follows may overwrite this slot.
            switch (ArgumentList[(int) Fields.ShowZeroValue]?.ToUpper() ?? "")
            {
                case "":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxZero] = "";
                    break;
                case "TRUE":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxZero] = AProviderFunction.ShowZeroAlways[1];
                    break;
                case "FALSE":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxZero] = AProviderFunction.ShowZeroNever[1];
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.ShowZeroValue + " = " +
                        ArgumentList[(int) Fields.ShowZeroValue]);
                    break;
            }
            // Unlike the switches above, quotes are stripped before matching, so a quoted
            // ShowZeroOnData is accepted. Because this runs after ShowZeroValue, SHOWZEROONDATA
            // replaces whatever that switch put in the zero slot, while an empty value leaves it
            // as it was.
            switch (ArgumentList[(int) Fields.SpecialOptions]?.ToUpper().Replace("\"", "") ?? "")
            {
                case "SHOWZEROONDATA":
                    SolverenMatrixLoad.ArgumentList[SolverenMatrixLoad.IdxZero] = AProviderFunction.ShowZeroOnData[1];
                    break;
                case "":
                    break;
                default:
                    TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                        "!!!Warning not supported field: " + Fields.SpecialOptions + " = " +
                        ArgumentList[(int) Fields.SpecialOptions]);
                    break;
            }

            var newFormula = SolverenMatrixLoad.ToSolverenString("");
            // Skipped on a pre-conversion pass, so only the trace at the end records the result.
            if (!preConvert)
                SetCellFormula(newFormula, FunctionAddress);
            // These four arguments have no slot in SolverenMatrixLoad and are only checked. Any
            // value outside the listed ones produces a warning without changing the formula
            // already built; ColumnWhereClause also accepts FALSE.
            CheckAndWarn(Fields.RowColumn, new[] {""});
            CheckAndWarn(Fields.ColumnWhereClause, new[] { "", "FALSE" });
            CheckAndWarn(Fields.ExportToColor, new[] { "" });
            CheckAndWarn(Fields.CheckValueColor, new[] { "" });
            // Traced last, so the log pairs the original formula from the first trace with the
            // converted one, even when preConvert kept the cell unchanged.
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress, "To " + newFormula);
        }

        /// <summary>
        /// Turns null into empty, strips every double quote, and looks the result up in
        /// supportedFields with a case-sensitive exact match. For ColumnWhereClause, a quoted FALSE
        /// therefore passes, while false in lower case is reported. It only traces and never alters
        /// ArgumentList or the generated formula.
        /// </summary>
        private void CheckAndWarn(Fields field, string[] supportedFields)
        {
            var value = ArgumentList[(int)field]?.Replace("\"", "") ?? "";
            if (Array.IndexOf(supportedFields, value) >=0 ) return;
            TraceInfo.DebugTraceInfo(FunctionName, FunctionAddress,
                "!!!Warning not supported field: " + field + " = " + value);
        }
    }
}
