using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LanteNor.Classes;

namespace LanteNor.Providers.LantaLioSystems
{
    /// <summary>
    /// Verify function: checks each value of the verify area with its rule (ISINTEGER, ISNUMERIC, ISDATE,
    /// ISSTRING, ISEMPTY, ISINRANGE, ISINREGEXP, ISEQUAL, and the NOT forms of the first seven) and writes its
    /// warning message to the output area, or clears it when every value passes. Empty cells pass every rule but
    /// ISEMPTY and ISEQUAL. ISINRANGE compares with the values of the comparison area, ISINREGEXP with the
    /// pattern in it, ISEQUAL with its values cell for cell. It checks Load Data's values after the loads and
    /// Store Data's before the stores, which do not run while a value is wrong; its events argument ("UPDATE",
    /// "SAVE") may name only one of the two.
    /// Slots: Ver, VerifyArea, Function (the rule), ComparisonArea, OnEvents, WarningMessage, OutputArea.
    /// </summary>
    public class SolverenVerify : AProviderFunction
    {
        public SolverenVerify()
        {
            FunctionName = AProviderFunction.SolverenVerify;
            ArgumentList = new[] { "", "", "", "", "", "", "" };
            // The comparison (a pattern may be written in it) and the warning message keep their case.
            ArgumentListCs = new byte[] { 0, 0, 0, 1, 0, 1, 0 };
            FunctionType = VerifyFunctionType;
            IdxVer = 0;
            IdxVerifyArea = 1;
            IdxFunction = 2;
            IdxComparisonArea = 3;
            IdxOnEvents = 4;
            IdxWarningMessage = 5;
            IdxOutputArea = 6;
        }

        public override void CheckArgumentList()
        {
            if (!CheckOfArguments) return;
            if (!SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxVerifyArea], false) ||
                !SolverenSpreadSheet.IsValidExcelRange(ArgumentList[IdxOutputArea]))
                throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": Not all ranges are valid!");
        }

        /// <summary>
        /// The values the rules compare with: those of the comparison area, row by row, or the text written there.
        /// </summary>
        protected virtual List<object> GetComparisonValues()
        {
            string comparison = IdxComparisonArea < ArgumentList.Length ? ArgumentList[IdxComparisonArea] : "";
            if (comparison != "" && comparison[0] != '"' && SolverenSpreadSheet.IsValidExcelRange(comparison, false))
            {
                return SolverenSpreadSheet.GetRangeValue2(comparison).Cast<object>().ToList();
            }
            return new List<object> { comparison.TrimArg() };
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? "";

        /// <summary>
        /// Whether the value (the index-th of the verify area) passes the rule.
        /// </summary>
        private static bool Passes(string rule, object value, int index, List<object> comparison)
        {
            bool negate = rule.StartsWith("NOT", StringComparison.Ordinal);
            string test = negate ? rule.Substring(3) : rule;
            string text = Text(value);
            if (text == "" && test != "ISEMPTY" && test != "ISEQUAL")
            {
                return true;
            }
            bool result;
            switch (test)
            {
                case "ISINTEGER":
                    result = value.GetType().IsNumeric() ? Convert.ToDouble(value) == Math.Floor(Convert.ToDouble(value)) : long.TryParse(text, out _);
                    break;
                case "ISNUMERIC":
                    result = value.GetType().IsNumeric() || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _);
                    break;
                case "ISDATE":
                    result = value is DateTime || value is string && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out _);
                    break;
                case "ISSTRING":
                    result = value is string;
                    break;
                case "ISEMPTY":
                    result = text == "";
                    break;
                case "ISINRANGE":
                    result = comparison.Any(c => Text(c) == text);
                    break;
                case "ISINREGEXP":
                    result = Regex.IsMatch(text, Text(comparison.FirstOrDefault()));
                    break;
                case "ISEQUAL":
                    result = index < comparison.Count && Text(comparison[index]) == text;
                    break;
                default:
                    throw new ArgumentException("Unknown verify rule " + rule + "!");
            }
            return result != negate;
        }

        /// <summary>
        /// The warning message when a value of the verify area fails the rule, else null.
        /// </summary>
        public override string Verify()
        {
            string rule = ArgumentList[IdxFunction].TrimArg().ToUpperInvariant();
            List<object> comparison = GetComparisonValues();
            object[] values = SolverenSpreadSheet.GetRangeValue2(ArgumentList[IdxVerifyArea]).Cast<object>().ToArray();
            for (int i = 0; i < values.Length; i++)
            {
                if (!Passes(rule, values[i], i, comparison))
                {
                    string errorMessage = ArgumentList[IdxWarningMessage].Replace("\"", "");
                    return errorMessage != "" ? errorMessage : "Warning message is missing for Verify in (" + FunctionAddress + ")";
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the values when its events name the mode (UPDATE or SAVE) or are empty: the warning goes to the
        /// output area and, as an error table named for the function, to inspect. False when a value is wrong.
        /// </summary>
        public override bool Verify(Inspect inspect, string functionTypeMode)
        {
            string events = ArgumentList[IdxOnEvents].TrimArg();
            if (events != "" && !events.ContainsCi(functionTypeMode))
            {
                return true;
            }
            string errorMessage = Verify();
            if (ArgumentList[IdxOutputArea] != "")
            {
                SolverenSpreadSheet.SetCellValue2(errorMessage ?? "", ArgumentList[IdxOutputArea]);
            }
            if (errorMessage != null)
            {
                inspect.DataSets.Add(Tuple.Create(Inspect.GetErrorDataTableWithRow(FunctionName, errorMessage), FunctionAddress, (int[])null));
            }
            return errorMessage == null;
        }

        public override void Run(SolverenRange drillDownRange, Inspect inspect)
        {
            TraceInfo.StatusBar("Running " + FunctionName + " (" + FunctionAddress + ") ...");
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Start");
            Verify(inspect, LoadFunctionType);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Run Finished");
        }

        public override bool FunctionIntersects(SolverenRange cell, string type)
        {
            if (!type.Equals("Trace", StringComparison.OrdinalIgnoreCase)) return false;
            foreach (int idx in new[] { IdxVerifyArea, IdxOutputArea, IdxComparisonArea, IdxQueryArea })
            {
                if (idx < ArgumentList.Length && ArgumentList[idx] != "" && ArgumentList[idx][0] != '"' && GetFunctionIntersects(cell, ArgumentList[idx]))
                    return true;
            }
            return false;
        }
    }
}
