/*
 * Base classes for the spreadsheet functions this provider runs. AProviderFunction holds the
 * literals a function's arguments are compared with, the positions of each argument in
 * ArgumentList, and shared helpers: parsing a formula's text into ArgumentList, writing it back as
 * a CHOOSE formula, opening a connection and query from the arguments, building SQL IN conditions,
 * auto-filling match ranges, and testing whether a cell falls in a function's area. Subclasses set
 * the Idx positions and implement Run, while a load calls LoadQueryData, which must set the
 * connection before the query because the query is stored on ActiveConnection.
 * AProviderSelectionFunction adds the input and printing members that selection functions need.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Classes.SolverenLog;
using LanteNor.DataService;
// ReSharper disable InconsistentNaming

namespace LanteNor.Providers.LantaLioSystems
{
    #region Function enums

    /// <summary>
    /// Shared state and helpers for one function instance. ArgumentList is filled by
    /// SetArgumentList or SetArgumentListWithBeforeAndAfter and read through the Idx positions, and
    /// SolverenSpreadSheet is the sheet that ranges and queries are resolved in.
    /// </summary>
    public abstract class AProviderFunction
    {
        #region SolverenSheet Enums
        // ReSharper disable MemberHidesStaticFromOuterClass
        // ReSharper disable InconsistentNaming

        public const bool UseValue2 = false;
        /// <summary>
        /// Integer value kept as it stands; no member shown here reads it.
        /// </summary>
        public const int Arg = 2;
        /// <summary>
        /// One double quote character, the delimiter that wraps string literals in a formula
        /// argument.
        /// </summary>
        public const string Quote = "\"";
        public const string UseInfoSet = "** Use InfoSet **";
        /// <summary>
        /// The argument literals keep their surrounding double quotes because they are compared
        /// with argument text as written in the formula, as GetInCondition does with NumericArg and
        /// TrueIfEmptyArg through EqualsTrimArgCi.
        /// </summary>
        public const string HorizontalArg = "\"HORIZONTAL\"";
        public const string VerticalArg = "\"VERTICAL\"";
        public const string OnlyConstantsArg = "\"ONLYCONSTANTS\"";
        public const string ClearAllArg = "\"CLEARALL\"";
        public const string NumericArg = "\"NUMERIC\"";
        public const string TrueIfEmptyArg = "\"TRUEIFEMPTY\"";
        public const string SolverenIntervalArg = "\"EXOINTERVAL\"";
        public const string EraseOldValuesArg = "\"ERASEOLDVALUES\"";
        public const string LeaveOldValuesArg = "\"LEAVEOLDVALUES\"";
        public const string AddToExistingValuesArg = "\"ADDTOEXISTING\"";
        public const string SubtractFromExistingValuesArg = "\"SUBTRACTFROMEXISTING\"";
        public const string MultiplyExistingByArg = "\"MULTIPLYEXISTINGBY\"";
        public const string DivideExistingByArg = "\"DIVIDEEXISTINGBY\"";
        public const string ReplaceOldValuesArg = "\"REPLACEOLDVALUES\"";

        public const string HorizontalAndVerticalArg = "\"HORIZONTAL AND VERTICAL\"";
        public const string RowsArg = "\"ROWS\"";
        public const string ColumnsArg = "\"COLUMNS\"";
        public const string RowsAndColumnsArg = "\"ROWSANDCOLUMNS\"";
        public const string OdbcFormatArg = "\"ODBCFORMAT\"";
        public const string LoadOnOpenArg = "\"LOADONOPEN\"";
        public const string LoadAfterStoreArg = "\"LOADAFTERSTORE\"";
        public const string TrueArg = "\"TRUE\"";
        public const string FalseArg = "\"FALSE\"";
        public const string WorksheetArg = "\"WORKSHEET\"";
        public const string WorkbookArg = "\"WORKBOOK\"";
        /// <summary>
        /// These four words carry no quotes, unlike the argument literals above, so they are
        /// compared or combined as bare words.
        /// </summary>
        public const string Before = "BEFORE";
        public const string After = "AFTER";
        public const string Update = "UPDATE";
        public const string Save = "SAVE";

        public const string IsIntegerArg = "\"ISINTEGER\"";
        public const string NotIsIntegerArg = "\"NOTISINTEGER\"";
        public const string IsNumericArg = "\"ISNUMERIC\"";
        public const string NotIsNumericArg = "\"NOTISNUMERIC\"";
        public const string IsDateArg = "\"ISDATE\"";
        public const string NotIsDateArg = "\"NOTISDATE\"";
        public const string IsStringArg = "\"ISSTRING\"";
        public const string NotIsStringArg = "\"NOTISSTRING\"";
        public const string IsEmptyArg = "\"ISEMPTY\"";
        public const string NotIsEmptyArg = "\"NOTISEMPTY\"";
        public const string IsInRangeArg = "\"ISINRANGE\"";
        public const string NotIsInRangeArg = "\"NOTISINRANGE\"";
        public const string IsInRegExpArg = "\"ISINREGEXP\"";
        public const string NotIsInRegExpArg = "\"NOTISINREGEXP\"";
        public const string IsEqualArg = "\"ISEQUAL\"";

        public const string InRowRefArg = "\"INROWREF\"";
        public const string InColRefArg = "\"INCOLREF\"";

        // Printout functions
        public const string SolverenDrillDown = "SolverenDrillDown";
        public const string SolverenClearArea = "SolverenClearArea";
        public const string SolverenHide = "SolverenHide";
        public const string SolverenRowLoad = "SolverenRowLoad";
        public const string SolverenRowStore = "SolverenRowStore";
        public const string SolverenInputFilter = "SolverenInputFilter";
        public const string SolverenInputFilterMulti = "SolverenInputFilterMulti";
        public const string SolverenInputText = "SolverenInputText";
        public const string SolverenInputCalendar = "SolverenInputCalendar";
        public const string SolverenInRange = "SolverenInRange";
        public const string SolverenFormatValue = "SolverenFormatValue";
        public const string SolverenInPermission = "SolverenInPermission";
        public const string SolverenInQuery = "SolverenInQuery";
        public const string SolverenListLoad = "SolverenListLoad";
        public const string SolverenListStore = "SolverenListStore";
        public const string SolverenSinglePictureStore = "SolverenSinglePictureStore";
        public const string SolverenProtect = "SolverenProtect";
        public const string SolverenMatrixLoad = "SolverenMatrixLoad";
        public const string SolverenMatrixStore = "SolverenMatrixStore";
        public const string SolverenMatrixMultiLoad = "SolverenMatrixMultiLoad";

        public const string SolverenGroupedListLoad = "SolverenGroupedListLoad";
        public const string SolverenSingleRecordLoad = "SolverenSingleRecordLoad";
        public const string SolverenSinglePictureLoad = "SolverenSinglePictureLoad";
        public const string SolverenSinglePictureDelete = "SolverenSinglePictureDelete";
        public const string SolverenColumnLoad = "SolverenColumnLoad";
        public const string SolverenColumnStore = "SolverenColumnStore";
        public const string SolverenTimeStamp = "SolverenTimeStamp";
        public const string SolverenReportDesign = "SolverenReportDesign";
        public const string SolverenInfoSet = "SolverenInfoSet";
        public const string SolverenPublish = "SolverenPublish";
        public const string SolverenHyperlink = "SolverenHyperlink";
        public const string SolverenActiveUser = "SolverenActiveUser";
        public const string SolverenFormatArea = "SolverenFormatArea";
        public const string SolverenVerify = "SolverenVerify";
        public const string SolverenVerifyQuery = "SolverenVerifyQuery";
        public const string SolverenColumnReplaceLoad = "SolverenColumnReplaceLoad";
        public const string SolverenColumnImport = "SolverenColumnImport";
        public const string SolverenMatrixImport = "SolverenMatrixImport";
        public const string SolverenRecordImport = "SolverenRecordImport";
        public const string SolverenListImport = "SolverenListImport";
        public const string SolverenRowImport = "SolverenRowImport";
        public const string SolverenSingleRecordImport = "SolverenSingleRecordImport";
        public const string SolverenListSummation = "SolverenListSummation";
        public const string SolverenEnvironment = "SolverenEnvironment";
        public const string SolverenRunVerify = "SolverenRunVerify";
        public const string SolverenWorkbookAndSheet = "SolverenWorkbookAndSheet";

        /// <summary>
        /// Load and store function types reuse the UPDATE and SAVE words, so a type check against
        /// either constant gives the same result.
        /// </summary>
        public const string LoadFunctionType = Update;

        public const string StoreFunctionType = Save;

        public const string SheetFunctionType = "SHEET";

        public const string SelectionFunctionType = "SELECTION";

        public const string QueryFunctionType = "QUERY";

        public const string DrillDownFunctionType = "DRILLDOWN";

        public const string LockFunctionType = "LOCK";

        public const string VerifyFunctionType = "VERIFY";

        /// <summary>
        /// Triple of display label, mixed-case literal and upper-case literal. The upper-case form
        /// equals SubtractFromExistingValuesArg and matches the uppercased text SetArgumentList
        /// stores for positions that are not case sensitive.
        /// </summary>
        public static readonly string[] SubtractFromExistingValues = new string[3]
            {"Subtract from existing values", "\"SubtractFromExisting\"", "\"SUBTRACTFROMEXISTING\""};

        /// <summary>
        /// Same triple layout: label, mixed-case literal, upper-case literal.
        /// </summary>
        public static readonly string[] LoadWorkbookAfterStore = new string[3]
        {
            "Load wb after store",
            "\"LoadWorkBookAfterStore\"",
            "\"LOADWORKBOOKAFTERSTORE\""
        };

        // ReSharper restore MemberHidesStaticFromOuterClass

        public const string VerticalNoMatchArg = "\"VERTICALNOMATCH\"";
        public const string VerticalMultipleMatchArg = "\"VERTICALMULTIPLEMATCH\"";
        public const string VerticalNoOrMultipleMatchArg = "\"VERTICALNOORMULTIPLEMATCH\"";
        public const string HorizontalNoMatchArg = "\"HORIZONTALNOMATCH\"";
        public const string HorizontalMultipleMatchArg = "\"HORIZONTALMULTIPLEMATCH\"";
        public const string HorizontalNoOrMultipleMatchArg = "\"HORIZONTALNOORMULTIPLEMATCH\"";
        public const string HorizontalAndVerticalNoMatchArg = "\"HORIZONTALANDVERTICALNOMATCH\"";
        public const string HorizontalAndVerticalMultipleMatchArg = "\"HORIZONTALANDVERTICALMULTIPLEMATCH\"";
        public const string HorizontalAndVerticalNoOrMultipleMatchArg = "\"HORIZONTALANDVERTICALNOORMULTIPLEMATCH\"";

        /// <summary>
        /// Option words without quotes, unlike the quoted argument literals.
        /// </summary>
        public const string DeleteIfEmpty = "DELETEIFEMPTY";
        public const string UpdateOnly = "UPDATEONLY";
        public const string ZeroNotEmpty = "ZERONOTEMPTY";
        public const string InRowValues = "INROWVALUES";
        public const string InColumnValues = "INCOLUMNVALUES";

        /// <summary>
        /// Match warning triples hold a display label, the argument literal and a direction code of
        /// "V", "H" or "HV". WarningNone leaves the literal and the code empty.
        /// </summary>
        public static readonly string[] WarningNone = new string[] {"None", "", ""};

        /// <summary>
        /// Vertical variants use code "V". For example, VerticalNoMatch is {"V no match",
        /// "\"VERTICALNOMATCH\"", "V"}.
        /// </summary>
        public static readonly string[] VerticalNoMatch = new string[] {"V no match", VerticalNoMatchArg, "V"};
        public static readonly string[] VerticalMultipleMatch = new string[] {"V duplicate", VerticalMultipleMatchArg, "V"};

        public static readonly string[] VerticalNoOrMultipleMatch = new string[] {"V no or duplicate", VerticalNoOrMultipleMatchArg, "V"};

        public static readonly string[] HorizontalNoMatch = new string[] {"H no match", HorizontalNoMatchArg, "H"};
        public static readonly string[] HorizontalMultipleMatch = new string[] {"H duplicate", HorizontalMultipleMatchArg, "H"};

        public static readonly string[] HorizontalNoOrMultipleMatch = new string[] {"H no or duplicate", HorizontalNoOrMultipleMatchArg, "H"};

        public static readonly string[] HorizontalAndVerticalNoMatch = new string[] {
            "H & V no match",
            HorizontalAndVerticalNoMatchArg,
            "HV"
        };
        public static readonly string[] HorizontalAndVerticalMultipleMatch = new string[] {
            "H & V duplicate",
            HorizontalAndVerticalMultipleMatchArg,
            "HV"
        };
        public static readonly string[] HorizontalAndVerticalNoOrMultipleMatch = new string[] {
            "H & V no or duplicate",
            HorizontalAndVerticalNoOrMultipleMatchArg,
            "HV"
        };

        /// <summary>
        /// Trim choices are pairs of display label and quoted argument literal, with no direction
        /// code.
        /// </summary>
        public static readonly string[] TrimMatch = new string[] {"Trim Matching", "\"MATCH\""};
        public static readonly string[] TrimAll = new string[] {"Trim all", "\"ALL\""};
        public static readonly string[] TrimNone = new string[] {"No trim", "\"NONE\""};

        /// <summary>
        /// Show-zero choices use the same label and literal pair layout.
        /// </summary>
        public static readonly string[] ShowZeroOnData = new string[] {"On Data", "\"DATA\""};
        public static readonly string[] ShowZeroAlways = new string[] {"Always", "\"ALWAYS\""};
        public static readonly string[] ShowZeroNever = new string[] {"Never", "\"NEVER\""};

        #endregion // SolverenSheet Enums

        /// <summary>
        /// Each Idx field is the position of one argument in ArgumentList. The default of 1000 is a
        /// position that ArgumentList does not reach unless it has more than 1000 entries, so
        /// reading one that is still at its default throws. GetInCondition checks the length before
        /// it reads IdxTrueIfEmpty.
        /// </summary>
        public int IdxAddRows = 1000;

        public int IdxAutoFill = 1000;

        public int IdxChecksum = 1000;
        public int IdxClear = 1000;
        public int IdxClearHyperLinks = 1000;

        public int IdxCollapseGroupings = 1000;
        public int IdxColumnFormat = 1000;
        public int IdxColumnFormat2 = 1000;
        public int IdxColumnFormat3 = 1000;
        public int IdxColumnFormat4 = 1000;
        public int IdxColumnName = 1000;
        public int IdxComparisonArea = 1000;
        public int IdxConnection = 1000;

        public int IdxDescription = 1000;
        public int IdxDesignArea = 1000;


        public int IdxDimension = 1000;


        public int IdxExtraFields = 1000;
        public int IdxFreezePanes = 1000;

        public int IdxFromFunctionArea = 1000;
        public int IdxFunction = 1000;


        public int IdxGroupingLevels = 1000;


        public int IdxHide = 1000;
        public int IdxHideColumns = 1000;
        public int IdxHideEmpty = 1000;
        public int IdxHideGridlines = 1000;
        public int IdxHideHeaders = 1000;
        public int IdxHideRows = 1000;
        public int IdxHideTrailing = 1000;

        public int IdxHorizontalRange = 1000;

        public int IdxProtectSheet = 1000;

        public int IdxIgnoreMinus = 1000;
        public int IdxImportArea = 1000;

        public int IdxInputArea = 1000;
        public int IdxInputTag = 1000;
        public int IdxInputTagIdx = 1000;
        public int IdxLayout = 1000;
        public int IdxLevel = 1000;


        public int IdxMatchWarning = 1000;

        public int IdxNowOutputRange = 1000;
        public int IdxNumeric = 1000;


        public int IdxOdbcFormat = 1000;
        public int IdxOnEvents = 1000;
        public int IdxOrientation = 1000;
        public int IdxOutputArea = 1000;
        public int IdxAllMessage = 1000;
        public int IdxViewStyle = 1000;
        public int IdxEditMask = 1000;
        public int IdxAddTimeEdit = 1000;
        public int IdxOutputArea1 = 1000;
        public int IdxOutputArea2 = 1000;
        public int IdxOutputArea3 = 1000;
        public int IdxOutputArea4 = 1000;
        public int IdxOutputArea5 = 1000;
        public int IdxOutputArea6 = 1000;
        public int IdxOutputArea7 = 1000;
        public int IdxOutputArea8 = 1000;
        public int IdxOutputArea9 = 1000;
        public int IdxOutputArea10 = 1000;

        public int IdxOutputOperation = 1000;

        public int IdxPivotOrientation = 1000;
        public int IdxPrintArea = 1000;
        public int IdxPrintHeaders = 1000;
        public int IdxMapHeaders = 1000;
        public int IdxPrintOrientation = 1000;
        public int IdxProtect = 1000;

        public int IdxQueryArea = 1000;
        public int IdxSolverenInterval = 1000;
        public int IdxRound = 1000;
        public int IdxRowType = 1000;

        public int IdxTrimOutput = 1000;
        public int IdxTrueIfEmpty = 1000;

        public int IdxUdtName = 1000;
        public int IdxUniqueValuesOnly = 1000;
        public int IdxUpdateAfterSave = 1000;
        public int IdxChecksumQueryArea = 1000;
        public int IdxChecksumStoreArea = 1000;
        public int IdxIgnoreChecksumStoreArea = 1000;
        public int IdxUpdateOnOpen = 1000;
        public int IdxLoadDefaultMode = 1000;
        public int IdxStoreDefaultMode = 1000;
        public int IdxUserNameOutputRange = 1000;
        public int IdxVerifyArea = 1000;

        public int IdxNegate = 1000;
        public int IdxIgnoreEmpty = 1000;
        public int IdxVerticalRange = 1000;
        public int IdxViewName = 1000;
        public int IdxWarningMessage = 1000;
        public int IdxWorkbook = 1000;
        public int IdxWorksheet = 1000;
        public int IdxZero = 1000;
        public int IdxZeroIsEmpty = 1000;


        public int IdxDataValues = 1000;
        public int IdxValueFields = 1000;
        public int IdxEwrAddress = 1000;
        public int IdxFieldNames = 1000;

        public int IdxNoInitialReset = 1000;
        public int IdxMarkUpdatedCells = 1000;
        public int IdxTransactionsOff = 1000;
        public int IdxSpecialOptions = 1000;

        public int IdxCellsRef = 1000;
        public int IdxIdField = 1000;
        public int IdxFieldValue = 1000;
        public int IdxUpdateMode = 1000;
        public int IdxImportFromColor = 1000;
        public int IdxAutoFieldId = 1000;

        public int IdxImportFromNotes = 1000;

        public int IdxTrimMatch = 1000;

        public int IdxTrigger = 1000;


        public int IdxAccumulationValue = 1000;
        public int IdxSummationPrintoutValue = 1000;
        public int IdxSummationRange = 1000;

        /// <summary>
        /// Connection made by GetAndSetConnection. GetAndSetQuery writes its Query and
        /// LoadQueryData reads rows through it.
        /// </summary>
        public Classes.SolverenConnection ActiveConnection;

        /// <summary>
        /// Argument texts by position, parsed from the formula. Positions that are not case
        /// sensitive are stored trimmed and in upper case.
        /// </summary>
        public string[] ArgumentList;
        /// <summary>
        /// Parallel to ArgumentList, one byte per position. A nonzero byte keeps that argument's
        /// case when it is parsed. When the array is null every argument is uppercased.
        /// </summary>
        public Byte[] ArgumentListCs;

        /// <summary>
        /// Warning table built by GetWarningsDataTable and filled by AddToWarningsDataTable.
        /// </summary>
        protected DataTable DtWarning;

        public SolverenConnectionService SolverenConnectionService;

        public SolverenSpreadSheet SolverenSpreadSheet;

        /// <summary>
        /// Cell address of the function, put into error and trace messages next to FunctionName.
        /// </summary>
        public string FunctionAddress;

        public List<AProviderFunction> FunctionList;

        public string FunctionName;

        public string FunctionType; //update, store or selection...

        public bool GuiActivated;

        public int IdxVer;

        public int OffsetFromStart;

        public int OffsetToStart;

        public bool IsDrillDown;

        public int ReturnValue;

        /// <summary>
        /// The timing of this run, which the loads mark; null for a run that is not logged (Drill Down, a direct call).
        /// </summary>
        public SolverenLog_Timing Timing;

        /// <summary>
        /// Key buffer sized by GetWarningsDataTable and overwritten for each row
        /// AddToWarningsDataTable looks up. It is shared across calls and not thread local.
        /// </summary>
        protected object[] WarningKeys;

        public string WorkSheetName;

        public bool CheckOfArguments { get; set; }

        /// <summary>
        /// The base returns an empty string, so a function without input cells reports none.
        /// </summary>
        public virtual string InputCellsAsString()
        {
            return "";
        }

        /// <summary>
        /// Drill down passes the range to act on. Other callers pass whatever the subclass expects.
        /// </summary>
        public abstract void Run(SolverenRange drillDownRange, Inspect inspect);

        /// <summary>
        /// The base reports nothing (null) and the overload below reports success (true), so a
        /// function without checks always passes verification.
        /// </summary>
        public virtual string Verify()
        {
            return null;
        }

        public virtual bool Verify(Inspect inspect, string functionTypeMode)
        {
            return true;
        }

        /// <summary>
        /// A query function's SQL, which stands for its name where the query is evaluated: query holds the query's
        /// lines up to the function, and a condition on the column before the function takes that column out of
        /// them. Other functions have none.
        /// </summary>
        public virtual string GetSql(List<string> query)
        {
            return null;
        }

        /// <summary>
        /// "column IN ('a','b')" over the values, each once; NUMERIC values go without quotes. Without a column the
        /// one before the function in the query is taken out of it, with an IN or NOT written before the function
        /// ("column NOT IN (...)"). No values give a true condition with TRUEIFEMPTY, else a false one.
        /// </summary>
        protected string GetInCondition(List<string> query, string column, IEnumerable<object> values)
        {
            // Stays false when the caller names the column, so an explicit column always gives an
            // IN condition, never NOT IN.
            bool negate = false;
            if (column == null)
            {
                // The last non-blank query line is the one taken as holding the column before the
                // function. Blank lines after it are skipped.
                int row = query.FindLastIndex(line => line.Trim() != "");
                if (row < 0)
                {
                    // A query that is empty or all blank has no column to use, so this throws.
                    throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": No column before the function in the query!");
                }
                // Item1 is the column text and Item2 is the flag that turns IN into NOT IN.
                var columnOrExpression = SolverenCore.getWhereColumnOrExpression(query, row);
                column = columnOrExpression.Item1.Trim();
                negate = columnOrExpression.Item2;
            }

            // IdxNumeric is read without a length check, so it must be a set position whenever
            // this method is called.
            bool numeric = ArgumentList[IdxNumeric].EqualsTrimArgCi(NumericArg);
            var list = new List<string>();
            foreach (object value in values)
            {
                // Values are converted with the invariant culture so decimals keep a point. A null
                // value becomes "" and is skipped below.
                string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)?.Trim() ?? "";
                if (text == "")
                {
                    continue;
                }
                // With NUMERIC every value must parse as a floating point number in the invariant
                // culture. For example "1e3" passes and "12,5" throws.
                if (numeric && !double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                {
                    throw new ArgumentException("(" + FunctionAddress + ") " + FunctionName + ": " + text + " is not numeric!");
                }
                // Text values are quoted and any single quote is doubled for SQL. For example
                // O'Brien becomes 'O''Brien'.
                text = numeric ? text : "'" + text.Replace("'", "''") + "'";
                // Duplicates are compared after quoting, so "a" given twice appears once. For
                // example values {"a","a",""} on column C give "C IN ('a')".
                if (!list.Contains(text))
                {
                    list.Add(text);
                }
            }

            if (list.Count == 0)
            {
                // With no values left the result is a constant condition. It is true only when the
                // TRUEIFEMPTY position exists and holds that literal. Otherwise it is false, so
                // the query returns no rows.
                return IdxTrueIfEmpty < ArgumentList.Length && ArgumentList[IdxTrueIfEmpty].EqualsTrimArgCi(TrueIfEmptyArg) ? "1=1" : "1=0";
            }
            return column + (negate ? " NOT IN (" : " IN (") + string.Join(",", list) + ")";
        }

        /// <summary>
        /// Resolves an argument that may be a cell reference. An unquoted, non-empty argument that
        /// is a valid range is read from the sheet. Anything else, including a quoted literal, is
        /// passed through TrimArg.
        /// </summary>
        protected string GetValueOrRef(int idx)
        {
            if (ArgumentList[idx] != "" && ArgumentList[idx][0] != '\"' &&
                SolverenSpreadSheet.IsValidExcelRange(ArgumentList[idx], AProviderFunction.UseValue2))
            {
                var value = SolverenSpreadSheet.GetRangeValue2(ArgumentList[idx], AProviderFunction.UseValue2);
                // The value array is 1-based, so [1,1] is the top-left cell. A multi-cell range
                // yields only that cell, and an empty cell yields "".
                if (value[1, 1] == null)
                    return "";
                return value[1, 1].ToString();
            }

            return ArgumentList[idx].TrimArg();
        }

        /// <summary>
        /// Writes the distinct combinations found in the first noOfColumnsToMatch columns of dt
        /// down rangeString. It fails when they need more rows than noOfRowsToLookThrough.
        /// noOfColumnsToMatch must be at least 1 because the first name is set unconditionally.
        /// </summary>
        public void AutoFillVertical (DataTable dt, int noOfColumnsToMatch, int noOfRowsToLookThrough, 
            string rangeString, string hideTrailing)
        {
            DataView dataView = new DataView(dt);
            string[] columnNames = new string[noOfColumnsToMatch];

            // Match columns are taken by position, from column 0 onward, so dt must list them
            // first.
            columnNames[0] = dt.Columns[0].ColumnName;
            for (int i = 1; i < noOfColumnsToMatch; i++)
            {
                columnNames[i] = dt.Columns[i].ColumnName;
            }

            DataTable newTable = dataView.ToTable(false, columnNames);
            // CopyToDataTable throws on an empty sequence, so distinct is applied only when there
            // are rows. An empty result still reaches the sheet write. For example, rows
            // (A,1),(A,1),(B,2) on two columns give two distinct rows.
            if (newTable.Rows.Count > 0)
                newTable = newTable.AsEnumerable().Distinct(DataRowComparer.Default).CopyToDataTable();

            // One row is needed per distinct combination. For example 5 combinations with 4 rows
            // to look through logs the error, stops the log entry and throws.
            if (noOfRowsToLookThrough < newTable.Rows.Count)
            {
                new SolverenLog_Error(this, "The auto fill vertical data is too large for the print area, to many fields.")
                    .Stop();
                throw new ArgumentException("The auto fill vertical data is too large for the print area, to many fields.");
            }
               
            SolverenSpreadSheet.SetRangeValue2(newTable, rangeString, hideTrailing, VerticalArg, false, null);
            // Both the view and the projected table are disposed. The caller's dt is left as it
            // was.
            dataView.Dispose();
            newTable.Dispose();
        }

        /// <summary>
        /// Horizontal counterpart of AutoFillVertical. It takes noOfRowsToMatch columns starting at
        /// position offset, sorts them and writes the distinct combinations across rangeString.
        /// </summary>
        public void AutoFillHorizontal(DataTable dt, int noOfRowsToMatch, int noOColumnsToLookThrough, 
            string rangeString, string hideTrailing, int offset )
        {
            DataView dataView = new DataView(dt);
            string[] matchingRows = new string[noOfRowsToMatch];

            matchingRows[0] = dt.Columns[offset].ColumnName;
            // The sort expression lists every match column ascending. For example columns Year and
            // Month give "Year ASC, Month ASC", so the header is written in that order.
            string sortExpression = matchingRows[0]+" ASC";
            for (int i = 1; i < noOfRowsToMatch; i++)
            {
                matchingRows[i] = dt.Columns[offset+i].ColumnName;
                sortExpression += ", "+ matchingRows[i] + " ASC";
            }
            dataView.Sort = sortExpression;
            // ToTable with distinct set to true drops repeated combinations. dt now refers to this
            // new table, not to the caller's.
            dt = dataView.ToTable(true, matchingRows);

            // One column is needed per distinct combination, so more combinations than
            // noOColumnsToLookThrough throws.
            if (noOColumnsToLookThrough < dt.Rows.Count)
            {
                new SolverenLog_Error(this, "The auto fill horizontal data is too large for the print area, to many fields.").Stop();
                throw new ArgumentException("The auto fill horizontal data is too large for the print area, to many fields.");
            }
            
            SolverenSpreadSheet.SetRangeValue2(dt, rangeString, 
                hideTrailing, HorizontalArg, false, null);
            dataView.Dispose();
            // This disposes the distinct table built above, not the table the caller passed in.
            dt.Dispose();
        }

        /// <summary>
        /// Creates the warning table used by AddToWarningsDataTable. It has one string column for
        /// each of the first noOfColumnsToMatch columns of dt, all of them forming the primary key,
        /// then a warning column. It also sizes WarningKeys to the key count.
        /// </summary>
        protected DataTable GetWarningsDataTable(DataTable dt, int noOfColumnsToMatch)
        {
            DtWarning = new DataTable("Warnings");
            var primKey = new DataColumn[noOfColumnsToMatch];
            WarningKeys = new object[noOfColumnsToMatch];

            DtWarning.Columns.Add(dt.Columns[0].ColumnName, typeof(string));
            primKey[0] = DtWarning.Columns[dt.Columns[0].ColumnName];
            for (int i = 1; i < noOfColumnsToMatch; i++)
            {
                DtWarning.Columns.Add(dt.Columns[i].ColumnName, typeof(string));
                primKey[i] = DtWarning.Columns[dt.Columns[i].ColumnName];
            }
            // The warning text is always the last column, which AddToWarningsDataTable relies on
            // when it copies every column before it.
            DtWarning.Columns.Add("warning", typeof(string));

            // The primary key lets Rows.Find detect a repeated key combination.
            DtWarning.PrimaryKey = primKey;

            return DtWarning;
        }

        /// <summary>
        /// Same layout as the overload above, but only the first noOfKeys match columns form the
        /// key, so rows that differ only in later match columns count as duplicates.
        /// </summary>
        protected DataTable GetWarningsDataTable(DataTable dt, int noOfColumnsToMatch, int noOfKeys)
        {
            DtWarning = new DataTable("Warnings");
            var primKey = new DataColumn[noOfKeys];
            WarningKeys = new object[noOfKeys];

            DtWarning.Columns.Add(dt.Columns[0].ColumnName, typeof(string));
            primKey[0] = DtWarning.Columns[dt.Columns[0].ColumnName];
            for (int i = 1; i < noOfColumnsToMatch; i++)
            {
                DtWarning.Columns.Add(dt.Columns[i].ColumnName, typeof(string));
                // Columns past the key count are still added and filled, but they are not part of
                // the key.
                if (i < noOfKeys)
                {
                    primKey[i] = DtWarning.Columns[dt.Columns[i].ColumnName];
                }
            }
            DtWarning.Columns.Add("warning", typeof(string));

            DtWarning.PrimaryKey = primKey;

            return DtWarning;
        }

        /// <summary>
        /// Adds a warning for a data row. Columns are copied by position from dr into every column
        /// except the last, so dr must have its match columns in the same order as the table built
        /// by GetWarningsDataTable, which must be called first.
        /// </summary>
        protected void AddToWarningsDataTable(DataRow dr, string warning)
        {
            DataRow newRow = DtWarning.NewRow();
            for (int i = 0; i < DtWarning.Columns.Count - 1; i++)
            {
                newRow[i] = dr[i];
                // Only the leading key columns go into the lookup key.
                if (i < WarningKeys.Length)
                {
                    WarningKeys[i] = dr[i];
                }
            }
            newRow[DtWarning.Columns.Count - 1] = warning;

            // The first warning for a key is kept and later ones for the same key are dropped. For
            // example two "V duplicate" warnings on key (A,1) leave one row.
            if (DtWarning.Rows.Find(WarningKeys) == null)
            {
                DtWarning.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// The base does no checking.
        /// </summary>
        public virtual void CheckArgumentList()
        {
        }

        /// <summary>
        /// Splits the formula text into ArgumentList. The text is assumed to end with a single
        /// closing character right after the arguments.
        /// </summary>
        public virtual void SetArgumentList(string theText)
        {
            // Start skips the name and the one character after it. For example, with "F(x,y)" and
            // name "F", start is 2.
            int start = theText.IndexOf(FunctionName, StringComparison.Ordinal) + FunctionName.Length + 1;
            // The length drops the name, the opening character and the last character. "F(x,y)"
            // gives 6 - 0 - 3 = 3, which is "x,y". The first occurrence of the name is used.
            int length = theText.Length - theText.IndexOf(FunctionName, StringComparison.Ordinal) - (FunctionName.Length + 2);
            string[] argumentList = SolverenCore.SplitStringIgnoreParenthesisAndDoubleQuotes(
                theText.Substring(start, length), SolverenCore.listSeparator[0], -1);

            // Only positions present in both lists are set. Extra parsed arguments are dropped,
            // and positions past the parsed count keep their earlier values.
            for (var i = 0; i < ArgumentList.Length && i < argumentList.Length ; i++)
            {
                // Case is kept only where ArgumentListCs marks the position nonzero.
                if (ArgumentListCs == null || ArgumentListCs[i] == 0)
                {
                    ArgumentList[i] = argumentList[i].Trim().ToUpper();
                }
                else
                {
                    ArgumentList[i] = argumentList[i].Trim();
                }
            }
        }

        /// <summary>
        /// Variant that stops at the first ")" after the arguments start, so text after the call is
        /// ignored. It needs no fixed ending character.
        /// </summary>
        protected void SetArgumentListWithBeforeAndAfter(string theText)
        {
            int start = theText.IndexOf(FunctionName, StringComparison.Ordinal) + FunctionName.Length + 1;
            // The first ")" after start ends the argument text, including a ")" that falls inside
            // an argument.
            int end = theText.IndexOf(")", start, StringComparison.Ordinal);
            // A missing ")" (-1) or an empty argument list (end equal to start) leaves
            // ArgumentList unchanged.
            if (end <= start)
            {
                return;
            }
            string[] argumentList = SolverenCore.SplitStringIgnoreParenthesisAndDoubleQuotes(
                theText.Substring(start, end - start), SolverenCore.listSeparator[0], -1);

            for (var i = 0; i < ArgumentList.Length && i < argumentList.Length; i++)
            {
                if (ArgumentListCs == null || ArgumentListCs[i] == 0)
                {
                    ArgumentList[i] = argumentList[i].Trim().ToUpper();
                }
                else
                {
                    ArgumentList[i] = argumentList[i].Trim();
                }
            }
        }

        /// <summary>
        /// Stores the name in the connection position as an argument through AddArg, so
        /// GetConnectionName reads it back through GetValueOrRef.
        /// </summary>
        public void SetConnectionAsArgument(string connectionName)
        {
            ArgumentList[IdxConnection] = connectionName.AddArg();
        }

        /// <summary>
        /// The base intersects nothing, so the function is never picked for a cell.
        /// </summary>
        public virtual bool FunctionIntersects(SolverenRange cell, string type)
        {
            return false;
        }

        /// <summary>
        /// Tests whether cell lies in the rectangle spanning the rows of verticalRange and the
        /// columns of horizontalRange, or the columns of verticalRange when there is no horizontal
        /// range.
        /// </summary>
        protected bool GetFunctionIntersects(SolverenRange cell, SolverenRange verticalRange, SolverenRange horizontalRange)
        {
            if (cell == null || verticalRange == null)
            {
                return false;
            }

            int top = verticalRange.Row();
            // The left edge and width come from the horizontal range when one is given. For
            // example, vertical B5:B10 with horizontal D3:F3 covers rows 5 to 10 and columns 4 to
            // 6, so E7 intersects and B7 does not.
            int left = horizontalRange!=null? horizontalRange.Column(): verticalRange.Column();
            int noRows = verticalRange.RowsCount();
            int noCols = horizontalRange != null ? horizontalRange.ColumnsCount() : verticalRange.ColumnsCount();

            return cell.Row() >= top && cell.Row() <= (top + noRows-1) &&
                cell.Column() >= left && cell.Column() <= (left + noCols-1);
        }

        /// <summary>
        /// Resolves a range address only when it lies on the current sheet. An address on another
        /// sheet, an empty string or null gives null.
        /// </summary>
        SolverenRange GetRangeInSameSheet(string rangeString)
        {
            if (string.IsNullOrEmpty(rangeString))
            {
                return null;
            }

            SolverenRange range;
            // An address without "!" is taken as being on the current sheet.
            if (rangeString.IndexOf("!", StringComparison.OrdinalIgnoreCase) == -1)
            {
                range = SolverenSpreadSheet.get_Range(rangeString);
            }
            else
            {
                string[] parts = rangeString.Split('!');
                // Quotes around the sheet name are removed, so 'My Sheet'!A1 compares as My Sheet.
                // Only the parts before and after the first "!" are used.
                string sheetName = parts[0].Replace("\'", "");
                string address = parts[1];
                // Sheet names are compared ignoring case.
                if (!sheetName.Equals(SolverenSpreadSheet.GetName(), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                range = SolverenSpreadSheet.get_Range(address);
            }
            return range;
        }

        /// <summary>
        /// Single-range form, with no horizontal range.
        /// </summary>
        protected bool GetFunctionIntersects(SolverenRange cell, string rangeString) => GetFunctionIntersects(cell, rangeString, null);

        /// <summary>
        /// String form of the rectangle test. A vertical address on another sheet or missing gives
        /// false, while a horizontal address that does not resolve falls back to the vertical
        /// range's columns.
        /// </summary>
        protected bool GetFunctionIntersects(SolverenRange cell, string verticalRangeString, string horizontalRangeString)
        {
            if (cell == null)
            {
                return false;
            }

            SolverenRange verticalRange = GetRangeInSameSheet(verticalRangeString);
            if (verticalRange == null)
            {
                return false;
            }

            // A null result here is allowed and means the vertical range's columns are used.
            SolverenRange horizontalRange = GetRangeInSameSheet(horizontalRangeString);
            
            int top = verticalRange.Row();
            // For example, vertical "Sheet1!A2:A4" on Sheet1 with no horizontal range covers rows
            // 2 to 4 in column 1 only.
            int left = horizontalRange?.Column() ?? verticalRange.Column();
            int noRows = verticalRange.RowsCount();
            int noCols = horizontalRange == null ? verticalRange.ColumnsCount() : horizontalRange.ColumnsCount();

            return cell.Row() >= top && cell.Row() <= (top + noRows - 1) &&
                   cell.Column() >= left && cell.Column() <= (left + noCols - 1);
        }

        /// <summary>
        /// Like the string form, but unless trace is set the cell must also have a non-empty match
        /// value. vob and hob are match arrays already read, with vertical values by row and
        /// horizontal values by column. When they are null, the values are read from the sheet for
        /// this cell.
        /// </summary>
        protected bool GetFunctionIntersects(SolverenRange cell, string verticalRangeString, string horizontalRangeString, object[,] hob, object[,] vob, bool trace)
        {
            if (cell == null)
            {
                return false;
            }

            SolverenRange verticalRange = GetRangeInSameSheet(verticalRangeString);
            if (verticalRange == null)
            {
                return false;
            }

            SolverenRange horizontalRange = GetRangeInSameSheet(horizontalRangeString);
            // With trace set, the match checks are skipped and only the rectangle test applies.
            if (!trace)
            {
                if (vob == null)
                {
                    object[,] vMatches = SolverenSpreadSheet.GetVerticalMatchingRange(cell, verticalRange, 
                            UseValue2);
                    if (vMatches[1, 1] == null || vMatches[1, 1].ToString() == "")
                    {
                        return false;
                    }
                }
                else
                {
                    // The row offset into vob is 1-based. For example, a vertical range starting
                    // at row 5 and a cell in row 7 give vob[3,1].
                    int row = cell.Row() - verticalRange.Row() + 1;
                    if (row < vob.GetLowerBound(0) || row > vob.GetUpperBound(0))
                    {
                        return false;
                    }
                    if (vob[row, 1] == null || vob[row, 1].ToString() == "")
                    {
                        return false;
                    }
                }
                if (horizontalRange != null)
                {
                    if (hob == null)
                    {
                        object[,] hMatches = SolverenSpreadSheet.GetHorizontalMatchingRange(cell, horizontalRange, 
                                UseValue2);
                        if (hMatches[1, 1] == null || hMatches[1, 1].ToString() == "")
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The column offset into hob is 1-based. For example, a horizontal range
                        // starting at column 4 and a cell in column 6 give hob[1,3].
                        int column = cell.Column() - horizontalRange.Column() + 1;
                        if (column < hob.GetLowerBound(1) || column > hob.GetUpperBound(1))
                        {
                            return false;
                        }
                        if (hob[1, column] == null || hob[1, column].ToString() == "")
                        {
                            return false;
                        }
                    }
                }
            }

            // The cell passed the match checks or was traced. It must still fall inside the
            // rectangle.
            int top = verticalRange.Row();
            int left = horizontalRange != null ? horizontalRange.Column() : verticalRange.Column();
            int noRows = verticalRange.RowsCount();
            int noCols = horizontalRange == null ? verticalRange.ColumnsCount() : horizontalRange.ColumnsCount();

            return cell.Row() >= top && cell.Row() <= (top + noRows - 1) &&
                   cell.Column() >= left && cell.Column() <= (left + noCols - 1);
        }

        /// <summary>
        /// A load's query phase: its connection and query are set, the query's rows are read and traced, and the
        /// run's timing marks their count.
        /// </summary>
        protected DataTable LoadQueryData()
        {
            // The connection must come first because GetAndSetQuery writes the query onto
            // ActiveConnection.
            GetAndSetConnection();
            GetAndSetQuery();
            // The rows are read from the connection's Query, which GetAndSetQuery has just set.
            var dt = ActiveConnection.getDbData(true);
            TraceInfo.RunningTraceInfo(FunctionName, FunctionAddress, "Returned " + dt.Rows.Count + " Rows");
            // When no timing is attached (Timing is null), nothing is marked.
            Timing?.LoadDataEnd(dt.Rows.Count);
            return dt;
        }

        /// <summary>
        /// Sets ActiveConnection from the connection argument. If a connection cannot be found or
        /// does not work, it traces the problem, logs and stops an error entry, then throws.
        /// </summary>
        public virtual void GetAndSetConnection()
        {
            string cnName = GetConnectionName();
            // The info set placeholder means the connection name is read from the info set named
            // at the query area.
            if (cnName.Equals(UseInfoSet, StringComparison.OrdinalIgnoreCase))
            {
                cnName = SolverenSpreadSheet.GetConnectionNameFromInfoSet(ArgumentList[IdxQueryArea]);
            }

            // In test-no-data mode a fixed test connection is built instead, and the name is not
            // looked up.
            if (TraceInfo.TestNoData())
            {
                Console.WriteLine(@"testNoData -> ignore connection");
                ActiveConnection = SolverenConnectionService.GetSolverenConnection("TestName", "TestCn",
                    "MSSQL", "TestServer", "TestPort",
                    "TestSchema", null, 300);
            }
            else
            {
                // A new connection object is made for each call, so repeated calls replace
                // ActiveConnection.
                ActiveConnection = SolverenConnectionService.GetNewConnectionByName(cnName);
                if (ActiveConnection == null)
                {
                    string info = "Connection " + cnName + " not found! Error in function " + FunctionName +
                                   " (" + FunctionAddress + ")";
                    TraceInfo.RunningTraceInfo(info);
                    new SolverenLog_Error(this, "Connection " + cnName + " not found!").Stop();
                    throw new ArgumentException(info);
                }

                // A connection that is found but fails validation throws with "not working" rather
                // than "not found".
                if (!ActiveConnection.isValidConnection(true, false))
                {
                    string info = "Connection " + cnName + " not working! Error in function " + FunctionName +
                                   " (" + FunctionAddress + ")";
                    TraceInfo.RunningTraceInfo(info);
                    new SolverenLog_Error(this, "Connection " + cnName + " not working!").Stop();
                    throw new ArgumentException(info);
                }
            }
        }

        public virtual void GetAndSetQuery()
        {
            string[] sqlQueryAsArray = SolverenSpreadSheet.GetEvaluatedQuery(ArgumentList[IdxQueryArea]);
            // With the info set placeholder the first line names the info set (SolverenInfoSet writes it above
            // the SQL), as GetAndSetConnection reads it.
            if (GetConnectionName().Equals(UseInfoSet, StringComparison.OrdinalIgnoreCase))
            {
                sqlQueryAsArray = sqlQueryAsArray.Skip(1).ToArray();
            }
            // The lines are joined with newlines for the empty check, then stored with each
            // newline turned into a space, so the query sent is one line.
            string sqlQueryString = string.Join(Environment.NewLine, sqlQueryAsArray);
            
            ActiveConnection.Query = sqlQueryString.Replace(Environment.NewLine, ' '.ToString());

            // The query is assigned before this check, so an empty query still reaches
            // ActiveConnection.Query before the throw.
            if (sqlQueryString == "")
            {
                new SolverenLog_Error(this, "Query is empty!").Stop();
                throw new Exception("Query cannot be empty " + FunctionName + " (" + FunctionAddress + ")");
            }
        }

        /// <summary>
        /// Gives "" when the connection position is null. Otherwise it gives the argument, or the
        /// value of the cell it refers to.
        /// </summary>
        public string GetConnectionName()
        {
            return ArgumentList[IdxConnection] != null ? GetValueOrRef(IdxConnection).ToString() : "";
        }

        public void SetQueryArea(string queryArea)
        {
            ArgumentList[IdxQueryArea] = queryArea;
        }

        public string GetQueryArea()
        {
            return ArgumentList[IdxQueryArea];
        }

        /// <summary>
        /// Uses an empty formula string. The base overload does not read it.
        /// </summary>
        public string ToSolverenString() => ToSolverenString("");

        /// <summary>
        /// Writes the function back as a CHOOSE formula. Because CHOOSE(1,...) returns its second
        /// argument, the cell shows the function name, and the arguments follow it unchanged.
        /// </summary>
        public virtual string ToSolverenString(string formulaString)
        {
            var str = new System.Text.StringBuilder();
            bool first = true;
            // For example, name SolverenHide with arguments {"\"CN\"", "A1:B2"} gives
            // =CHOOSE(1,"SolverenHide","CN",A1:B2).
            str.Append("=CHOOSE(1," + '\"'+ FunctionName + '\"' + ',');
            foreach (var t in ArgumentList)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    str.Append(',');
                }
                str.Append(t);
            }
            // With no arguments the result ends in a comma before ")", as in =CHOOSE(1,"Name",).
            str.Append(')');
            return str.ToString();
        }

    }

    #endregion // Function enums

    #region Selection functions enums

    /// <summary>
    /// Base for selection functions. It adds an input tag, an orientation and abstract reading,
    /// printing and verification of the selected values.
    /// </summary>
    public abstract class AProviderSelectionFunction : AProviderFunction
    {

        #region Selection functions enums

        #endregion // Selection functions enums

        /// <summary>
        /// Horizontal until a subclass changes it in SetOrientation.
        /// </summary>
        protected Orientation orientation = Orientation.Horizontal;

        public string Tag { get; set; }

        public string InputTagValue { get; set;}

        public abstract void SetOrientation();

        public virtual Orientation GetOrientation()
        {
            return orientation;
        }

        /// <summary>
        /// The label is the description argument with every double quote removed, not only the
        /// outer pair.
        /// </summary>
        public virtual string GetLabelText()
        {
            return ArgumentList[IdxDescription].Replace("\"", "");
        }

        /// <summary>
        /// Subclasses decide whether the print area fits a query with the given number of fields.
        /// </summary>
        public abstract bool PrintAreaMatchQueryOk(int numberOfFields);

        public abstract void Print(string s);

        public abstract void Print(object[,] os);

        public abstract string ReadOne();

        public abstract object[] ReadAll();

        public abstract void PrintToOutputArea();

        public abstract string VerifyNotChanged();

        public abstract void Print(object[] o);
    }

    #endregion // Selection functions enums
}
