using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace PelbeRo
{
    public partial class LantaLioRibbon : RibbonBase
    {
        private void InitializeComponent()
        {
            this.tabRepoStudio = this.Factory.CreateRibbonTab();
            this.gUserActions = this.Factory.CreateRibbonGroup();
            this.btnSelection = this.Factory.CreateRibbonButton();
            this.sbtnLoadData = this.Factory.CreateRibbonSplitButton();
            this.btnUpdateReport = this.Factory.CreateRibbonButton();
            this.btnUpdateWorkbook = this.Factory.CreateRibbonButton();
            this.sbtnDrillDown2 = this.Factory.CreateRibbonSplitButton();
            this.btnDrillDown2 = this.Factory.CreateRibbonButton();
            this.btnDrillToPivotEmpty = this.Factory.CreateRibbonButton();
            this.btnDrillToPivotPopulated = this.Factory.CreateRibbonButton();
            this.sbtnStoreData = this.Factory.CreateRibbonSplitButton();
            this.btnSave = this.Factory.CreateRibbonButton();
            this.btnStoreDataWorkbook = this.Factory.CreateRibbonButton();
            this.gDocuments = this.Factory.CreateRibbonGroup();
            this.btnOpenDocument = this.Factory.CreateRibbonButton();
            this.btnSaveDocument = this.Factory.CreateRibbonButton();
            this.btnManageDocument = this.Factory.CreateRibbonButton();
            this.gDeveloperTools = this.Factory.CreateRibbonGroup();
            this.btnGuide = this.Factory.CreateRibbonButton();
            this.separator2 = this.Factory.CreateRibbonSeparator();
            this.sbtnExecFunc = this.Factory.CreateRibbonSplitButton();
            this.btnExecFunc = this.Factory.CreateRibbonButton();
            this.btnExecFuncStore = this.Factory.CreateRibbonButton();
            this.btnEvaluateSQL = this.Factory.CreateRibbonButton();
            this.btnTraceFunction = this.Factory.CreateRibbonButton();
            this.btnExecSql = this.Factory.CreateRibbonButton();
            this.separator3 = this.Factory.CreateRibbonSeparator();
            this.menuTools = this.Factory.CreateRibbonMenu();
            this.btnCompareM = this.Factory.CreateRibbonButton();
            this.btnMiscTools = this.Factory.CreateRibbonButton();
            this.ValidationList = this.Factory.CreateRibbonButton();
            this.btnGenInit = this.Factory.CreateRibbonButton();
            this.btnConvert = this.Factory.CreateRibbonButton();
            this.btnConvertAoS = this.Factory.CreateRibbonButton();
            this.btnListDatabase = this.Factory.CreateRibbonButton();
            this.btn_helpeditor = this.Factory.CreateRibbonButton();
            this.sbtnTogglePublishOptions = this.Factory.CreateRibbonSplitButton();
            this.btnDoPublishOptions = this.Factory.CreateRibbonButton();
            this.btnUndoPublishOptions = this.Factory.CreateRibbonButton();
            this.btnTestEnvironment = this.Factory.CreateRibbonToggleButton();
            this.gSettings = this.Factory.CreateRibbonGroup();
            this.btnLogin = this.Factory.CreateRibbonButton();
            this.menuSetup = this.Factory.CreateRibbonMenu();
            this.btnSettings = this.Factory.CreateRibbonButton();
            this.btnConnections = this.Factory.CreateRibbonButton();
            this.btnGroups = this.Factory.CreateRibbonButton();
            this.btnUsers = this.Factory.CreateRibbonButton();
            this.btnReportRights = this.Factory.CreateRibbonButton();
            this.btnDimensions = this.Factory.CreateRibbonButton();
            this.btnAccObj = this.Factory.CreateRibbonButton();
            this.btnAccObjRights = this.Factory.CreateRibbonButton();
            this.btnViews = this.Factory.CreateRibbonButton();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.btnAdminMode = this.Factory.CreateRibbonButton();
            this.btnDevMode = this.Factory.CreateRibbonButton();
            this.btnChangeAdminPassword = this.Factory.CreateRibbonButton();
            this.btnRepoDBConnections = this.Factory.CreateRibbonButton();
            this.separator4 = this.Factory.CreateRibbonSeparator();
            this.menuServers = this.Factory.CreateRibbonMenu();
            this.menuRdi = this.Factory.CreateRibbonMenu();
            this.btnLogDb = this.Factory.CreateRibbonButton();
            this.btnJobs = this.Factory.CreateRibbonButton();
            this.menuAnalysis = this.Factory.CreateRibbonMenu();
            this.btnAnaViewRights = this.Factory.CreateRibbonButton();
            this.btnRegisterSpreadsheet = this.Factory.CreateRibbonButton();
            this.btnLogDb1 = this.Factory.CreateRibbonButton();
            this.gRegister = this.Factory.CreateRibbonGroup();
            this.btnHelp = this.Factory.CreateRibbonButton();
            this.btnRegister = this.Factory.CreateRibbonButton();
            this.btnLog = this.Factory.CreateRibbonButton();
            this.tabRepoStudio.SuspendLayout();
            this.gUserActions.SuspendLayout();
            this.gDocuments.SuspendLayout();
            this.gDeveloperTools.SuspendLayout();
            this.gSettings.SuspendLayout();
            this.gRegister.SuspendLayout();
            this.SuspendLayout();
            //
            // tabRepoStudio
            //
            this.tabRepoStudio.Groups.Add(this.gUserActions);
            this.tabRepoStudio.Groups.Add(this.gDocuments);
            this.tabRepoStudio.Groups.Add(this.gDeveloperTools);
            this.tabRepoStudio.Groups.Add(this.gSettings);
            this.tabRepoStudio.Groups.Add(this.gRegister);
            this.tabRepoStudio.KeyTip = "X";
            this.tabRepoStudio.Label = "Lantalio Report";
            this.tabRepoStudio.Name = "tabRepoStudio";
            //
            // gUserActions
            //
            this.gUserActions.Items.Add(this.btnSelection);
            this.gUserActions.Items.Add(this.sbtnLoadData);
            this.gUserActions.Items.Add(this.sbtnDrillDown2);
            this.gUserActions.Items.Add(this.sbtnStoreData);
            this.gUserActions.Label = "User Actions";
            this.gUserActions.Name = "gUserActions";
            //
            // btnSelection
            //
            this.btnSelection.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnSelection.Image = Properties.Resources.filters_32x32;
            this.btnSelection.KeyTip = "F";
            this.btnSelection.Label = "Selections";
            this.btnSelection.Name = "btnSelection";
            this.btnSelection.ScreenTip = "Selections";
            this.btnSelection.ShowImage = true;
            this.btnSelection.SuperTip = "Displays the Lantalio input controls.";
            this.btnSelection.Click += this.btnSelection_Click;
            //
            // sbtnLoadData
            //
            this.sbtnLoadData.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnLoadData.Image = Properties.Resources.spreadsheet_32x32;
            this.sbtnLoadData.Items.Add(this.btnUpdateReport);
            this.sbtnLoadData.Items.Add(this.btnUpdateWorkbook);
            this.sbtnLoadData.ItemSize = RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnLoadData.Label = "Load Data";
            this.sbtnLoadData.Name = "sbtnLoadData";
            this.sbtnLoadData.ScreenTip = "Load Data ";
            this.sbtnLoadData.SuperTip = "Runs Load Data Sheet or Load Data Workbook depending on the setting in SolverenPublish.";
            this.sbtnLoadData.Click += this.sbtnLoadData_Click;
            //
            // btnUpdateReport
            //
            this.btnUpdateReport.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnUpdateReport.Image = Properties.Resources.spreadsheet_32x32;
            this.btnUpdateReport.KeyTip = "S";
            this.btnUpdateReport.Label = "Load Data Sheet";
            this.btnUpdateReport.Name = "btnUpdateReport";
            this.btnUpdateReport.ScreenTip = "Load Data Spreadsheet";
            this.btnUpdateReport.ShowImage = true;
            this.btnUpdateReport.SuperTip = "Updates the current spreadsheet by running all the Lantalio load and sheet functions in it.";
            this.btnUpdateReport.Click += this.btnUpdateReport_Click;
            //
            // btnUpdateWorkbook
            //
            this.btnUpdateWorkbook.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnUpdateWorkbook.Image = Properties.Resources.workbook_32x32;
            this.btnUpdateWorkbook.KeyTip = "W";
            this.btnUpdateWorkbook.Label = "Load Data Workbook";
            this.btnUpdateWorkbook.Name = "btnUpdateWorkbook";
            this.btnUpdateWorkbook.ScreenTip = "Load Data Workbook";
            this.btnUpdateWorkbook.ShowImage = true;
            this.btnUpdateWorkbook.SuperTip = "Updates the current workbook by running all the Lantalio load and sheet functions in it.";
            this.btnUpdateWorkbook.Click += this.btnUpdateWorkbook_Click;
            //
            // sbtnDrillDown2
            //
            this.sbtnDrillDown2.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnDrillDown2.Image = Properties.Resources.drilldown_32x32;
            this.sbtnDrillDown2.Items.Add(this.btnDrillDown2);
            this.sbtnDrillDown2.Items.Add(this.btnDrillToPivotEmpty);
            this.sbtnDrillDown2.Items.Add(this.btnDrillToPivotPopulated);
            this.sbtnDrillDown2.ItemSize = RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnDrillDown2.KeyTip = "D";
            this.sbtnDrillDown2.Label = "Drill Down";
            this.sbtnDrillDown2.Name = "sbtnDrillDown2";
            this.sbtnDrillDown2.Click += this.sbtnDrillDown2_Click;
            //
            // btnDrillDown2
            //
            this.btnDrillDown2.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnDrillDown2.Description = "Display the composition of the selected cell as a list.";
            this.btnDrillDown2.Image = Properties.Resources.drilldown_16x16;
            this.btnDrillDown2.KeyTip = "D";
            this.btnDrillDown2.Label = "Drill Down";
            this.btnDrillDown2.Name = "btnDrillDown2";
            this.btnDrillDown2.ShowImage = true;
            this.btnDrillDown2.Click += this.btnDrillDown2_Click;
            //
            // btnDrillToPivotEmpty
            //
            this.btnDrillToPivotEmpty.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnDrillToPivotEmpty.Description = "Load the composition of the selected cell into an empty Pivot Table.";
            this.btnDrillToPivotEmpty.KeyTip = "E";
            this.btnDrillToPivotEmpty.Label = "Drill to Pivot Table (empty)";
            this.btnDrillToPivotEmpty.Name = "btnDrillToPivotEmpty";
            this.btnDrillToPivotEmpty.OfficeImageId = "PivotTableInsert";
            this.btnDrillToPivotEmpty.ShowImage = true;
            this.btnDrillToPivotEmpty.Click += this.btnDrillToPivotEmpty_Click;
            //
            // btnDrillToPivotPopulated
            //
            this.btnDrillToPivotPopulated.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnDrillToPivotPopulated.Description = "Load the composition of the selected cell into a Pivot Table with fields and slicers set.";
            this.btnDrillToPivotPopulated.ImageName = "PivotTableInsert";
            this.btnDrillToPivotPopulated.KeyTip = "P";
            this.btnDrillToPivotPopulated.Label = "Drill to Pivot Table (populated)";
            this.btnDrillToPivotPopulated.Name = "btnDrillToPivotPopulated";
            this.btnDrillToPivotPopulated.OfficeImageId = "PivotTableInsert";
            this.btnDrillToPivotPopulated.ShowImage = true;
            this.btnDrillToPivotPopulated.Click += this.btnDrillToPivotPopulated_Click;
            //
            // sbtnStoreData
            //
            this.sbtnStoreData.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnStoreData.Image = Properties.Resources.save_32x32;
            this.sbtnStoreData.Items.Add(this.btnSave);
            this.sbtnStoreData.Items.Add(this.btnStoreDataWorkbook);
            this.sbtnStoreData.ItemSize = RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnStoreData.Label = "Store Data";
            this.sbtnStoreData.Name = "sbtnStoreData";
            this.sbtnStoreData.ScreenTip = "Store Data";
            this.sbtnStoreData.SuperTip = "Runs Store Data Sheet or Store Data Workbook depending on the setting in SolverenPublish.";
            this.sbtnStoreData.Click += this.sbtnStoreData_Click;
            //
            // btnSave
            //
            this.btnSave.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnSave.Image = Properties.Resources.save_32x32;
            this.btnSave.KeyTip = "V";
            this.btnSave.Label = "Store Data Sheet";
            this.btnSave.Name = "btnSave";
            this.btnSave.ScreenTip = "Store Data Spreadsheet";
            this.btnSave.ShowImage = true;
            this.btnSave.SuperTip = "Save to the database from the values in the current sheet by running all the Lantalio store functions in it.";
            this.btnSave.Click += this.btnSave_Click;
            //
            // btnStoreDataWorkbook
            //
            this.btnStoreDataWorkbook.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnStoreDataWorkbook.Image = Properties.Resources.save_32x32;
            this.btnStoreDataWorkbook.KeyTip = "B";
            this.btnStoreDataWorkbook.Label = "Store Data Workbook";
            this.btnStoreDataWorkbook.Name = "btnStoreDataWorkbook";
            this.btnStoreDataWorkbook.ShowImage = true;
            this.btnStoreDataWorkbook.SuperTip = "Save to the database from the values in the current workbook by running all the Lantalio store functions in it.";
            this.btnStoreDataWorkbook.Click += this.btnStoreDataWorkbook_Click;
            //
            // gDocuments
            //
            this.gDocuments.Items.Add(this.btnOpenDocument);
            this.gDocuments.Items.Add(this.btnSaveDocument);
            this.gDocuments.Items.Add(this.btnManageDocument);
            this.gDocuments.Label = "Documents";
            this.gDocuments.Name = "gDocuments";
            //
            // btnOpenDocument
            //
            this.btnOpenDocument.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnOpenDocument.Enabled = false;
            this.btnOpenDocument.Image = Properties.Resources.open_32x32;
            this.btnOpenDocument.KeyTip = "O";
            this.btnOpenDocument.Label = "Open";
            this.btnOpenDocument.Name = "btnOpenDocument";
            this.btnOpenDocument.ScreenTip = "Open";
            this.btnOpenDocument.ShowImage = true;
            this.btnOpenDocument.SuperTip = "Open an existing report from SolverenSystem.";
            this.btnOpenDocument.Click += this.btnOpenDocument_Click;
            //
            // btnSaveDocument
            //
            this.btnSaveDocument.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnSaveDocument.Enabled = false;
            this.btnSaveDocument.Image = Properties.Resources.publish_32x32;
            this.btnSaveDocument.KeyTip = "P";
            this.btnSaveDocument.Label = "Publish";
            this.btnSaveDocument.Name = "btnSaveDocument";
            this.btnSaveDocument.ScreenTip = "Publish";
            this.btnSaveDocument.ShowImage = true;
            this.btnSaveDocument.SuperTip = "Save a new report to SolverenSystem.";
            this.btnSaveDocument.Click += this.btnSaveDocument_Click;
            //
            // btnManageDocument
            //
            this.btnManageDocument.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnManageDocument.Enabled = false;
            this.btnManageDocument.Image = Properties.Resources.manage_32x32;
            this.btnManageDocument.KeyTip = "M";
            this.btnManageDocument.Label = "Manage";
            this.btnManageDocument.Name = "btnManageDocument";
            this.btnManageDocument.ScreenTip = "Manage";
            this.btnManageDocument.ShowImage = true;
            this.btnManageDocument.SuperTip = "Save a new report to SolverenSystem, or manage existing reports in SolverenSystem.";
            this.btnManageDocument.Click += this.btnManageDocument_Click;
            //
            // gDeveloperTools
            //
            this.gDeveloperTools.Items.Add(this.btnGuide);
            this.gDeveloperTools.Items.Add(this.separator2);
            this.gDeveloperTools.Items.Add(this.sbtnExecFunc);
            this.gDeveloperTools.Items.Add(this.btnEvaluateSQL);
            this.gDeveloperTools.Items.Add(this.btnTraceFunction);
            this.gDeveloperTools.Items.Add(this.btnExecSql);
            this.gDeveloperTools.Items.Add(this.separator3);
            this.gDeveloperTools.Items.Add(this.menuTools);
            this.gDeveloperTools.Items.Add(this.sbtnTogglePublishOptions);
            this.gDeveloperTools.Items.Add(this.btnTestEnvironment);
            this.gDeveloperTools.Label = "Developer Tools";
            this.gDeveloperTools.Name = "gDeveloperTools";
            //
            // btnGuide
            //
            this.btnGuide.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnGuide.Image = Properties.Resources.function_wizard_32x32;
            this.btnGuide.KeyTip = "F";
            this.btnGuide.Label = "Function Wizard";
            this.btnGuide.Name = "btnGuide";
            this.btnGuide.ScreenTip = "Wizard";
            this.btnGuide.ShowImage = true;
            this.btnGuide.SuperTip = "Runs the Lantalio function wizard. Creates a new function, or edits an existing function in the selected cell.";
            this.btnGuide.Click += this.btnGuide_Click;
            //
            // separator2
            //
            this.separator2.Name = "separator2";
            //
            // sbtnExecFunc
            //
            this.sbtnExecFunc.Image = Properties.Resources.function_run_16x16;
            this.sbtnExecFunc.Items.Add(this.btnExecFunc);
            this.sbtnExecFunc.Items.Add(this.btnExecFuncStore);
            this.sbtnExecFunc.Label = "Run Function";
            this.sbtnExecFunc.Name = "sbtnExecFunc";
            this.sbtnExecFunc.Click += this.sbtnExecFunc_Click;
            //
            // btnExecFunc
            //
            this.btnExecFunc.Image = Properties.Resources.function_run_16x16;
            this.btnExecFunc.KeyTip = "R";
            this.btnExecFunc.Label = "Run Load Func";
            this.btnExecFunc.Name = "btnExecFunc";
            this.btnExecFunc.ScreenTip = "Run Function";
            this.btnExecFunc.ShowImage = true;
            this.btnExecFunc.SuperTip = "Runs the Lantalio functions in the selected cells.";
            this.btnExecFunc.Click += this.btnExecFunc_Click;
            //
            // btnExecFuncStore
            //
            this.btnExecFuncStore.Image = Properties.Resources.function_run_16x16;
            this.btnExecFuncStore.Label = "Run Store Func";
            this.btnExecFuncStore.Name = "btnExecFuncStore";
            this.btnExecFuncStore.ShowImage = true;
            this.btnExecFuncStore.Click += this.btnExecFuncStore_Click;
            //
            // btnEvaluateSQL
            //
            this.btnEvaluateSQL.Image = Properties.Resources.query_16x16;
            this.btnEvaluateSQL.KeyTip = "Q";
            this.btnEvaluateSQL.Label = "Show Eval Query";
            this.btnEvaluateSQL.Name = "btnEvaluateSQL";
            this.btnEvaluateSQL.ScreenTip = "Show Eval Query";
            this.btnEvaluateSQL.ShowImage = true;
            this.btnEvaluateSQL.SuperTip = "Evaluates the SQL in the selected area.";
            this.btnEvaluateSQL.Click += this.btnEvaluateSQL_Click;
            //
            // btnTraceFunction
            //
            this.btnTraceFunction.Image = Properties.Resources.trace_function_16x16;
            this.btnTraceFunction.KeyTip = "N";
            this.btnTraceFunction.Label = "Trace Function";
            this.btnTraceFunction.Name = "btnTraceFunction";
            this.btnTraceFunction.ScreenTip = "Trace Function";
            this.btnTraceFunction.ShowImage = true;
            this.btnTraceFunction.SuperTip = "Traces which Lantalio functions operate on a selected cell.";
            this.btnTraceFunction.Click += this.btnTraceFunction_Click;
            //
            // btnExecSql
            //
            this.btnExecSql.Image = Properties.Resources.table_16x16;
            this.btnExecSql.KeyTip = "K";
            this.btnExecSql.Label = "Show Query Data";
            this.btnExecSql.Name = "btnExecSql";
            this.btnExecSql.ScreenTip = "Show Query Data";
            this.btnExecSql.ShowImage = true;
            this.btnExecSql.SuperTip = "Displays the data returned by the selected query.";
            this.btnExecSql.Click += this.btnExecSql_Click;
            //
            // separator3
            //
            this.separator3.Name = "separator3";
            //
            // menuTools
            //
            this.menuTools.Image = Properties.Resources.tools_16x16;
            this.menuTools.Items.Add(this.btnCompareM);
            this.menuTools.Items.Add(this.btnMiscTools);
            this.menuTools.Items.Add(this.ValidationList);
            this.menuTools.Items.Add(this.btnGenInit);
            this.menuTools.Items.Add(this.btnConvert);
            this.menuTools.Items.Add(this.btnConvertAoS);
            this.menuTools.Items.Add(this.btnListDatabase);
            this.menuTools.Items.Add(this.btn_helpeditor);
            this.menuTools.KeyTip = "T";
            this.menuTools.Label = "Tools";
            this.menuTools.Name = "menuTools";
            this.menuTools.ScreenTip = "Tools";
            this.menuTools.ShowImage = true;
            this.menuTools.SuperTip = "Various tools related to Lantalio, Excel and databases.";
            //
            // btnCompareM
            //
            this.btnCompareM.Image = Properties.Resources.compare_16x16;
            this.btnCompareM.Label = "Co&mpare";
            this.btnCompareM.Name = "btnCompareM";
            this.btnCompareM.ScreenTip = "Compare";
            this.btnCompareM.ShowImage = true;
            this.btnCompareM.SuperTip = "Compare";
            this.btnCompareM.Click += this.btnCompareM_Click;
            //
            // btnMiscTools
            //
            this.btnMiscTools.Image = Properties.Resources.icon_cogs;
            this.btnMiscTools.Label = "Misc";
            this.btnMiscTools.Name = "btnMiscTools";
            this.btnMiscTools.ShowImage = true;
            this.btnMiscTools.Click += this.btnMiscTools_Click;
            //
            // ValidationList
            //
            this.ValidationList.Image = Properties.Resources.validation_list_16x16;
            this.ValidationList.Label = "&Validation List";
            this.ValidationList.Name = "ValidationList";
            this.ValidationList.ScreenTip = "Validation List";
            this.ValidationList.ShowImage = true;
            this.ValidationList.SuperTip = "Validation List";
            this.ValidationList.Click += this.ValidationList_Click;
            //
            // btnGenInit
            //
            this.btnGenInit.Image = Properties.Resources.icon_document;
            this.btnGenInit.Label = "Generate Ini File";
            this.btnGenInit.Name = "btnGenInit";
            this.btnGenInit.ScreenTip = "Generate Init File";
            this.btnGenInit.ShowImage = true;
            this.btnGenInit.SuperTip = "Generate Init File";
            this.btnGenInit.Click += this.btnGenInit_Click;
            //
            // btnConvert
            //
            this.btnConvert.Image = Properties.Resources.convert_16x16;
            this.btnConvert.Label = "Conver&t EOX4 to EOX6";
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.ScreenTip = "Convert";
            this.btnConvert.ShowImage = true;
            this.btnConvert.SuperTip = "Convert";
            this.btnConvert.Click += this.btnConvert_Click;
            //
            // btnConvertAoS
            //
            this.btnConvertAoS.Image = Properties.Resources.convert_16x16;
            this.btnConvertAoS.Label = "Convert Repo to EOX6";
            this.btnConvertAoS.Name = "btnConvertAoS";
            this.btnConvertAoS.ScreenTip = "Convert AoS";
            this.btnConvertAoS.ShowImage = true;
            this.btnConvertAoS.SuperTip = "Convert AoS";
            this.btnConvertAoS.Click += this.BtnConvertAoS_Click;
            //
            // btnListDatabase
            //
            this.btnListDatabase.Image = Properties.Resources.dimensions_16x16;
            this.btnListDatabase.Label = "List Database";
            this.btnListDatabase.Name = "btnListDatabase";
            this.btnListDatabase.ShowImage = true;
            this.btnListDatabase.Click += this.btnListDatabase_Click;
            //
            // btn_helpeditor
            //
            this.btn_helpeditor.Image = Properties.Resources.help_16x16;
            this.btn_helpeditor.Label = "Edit help";
            this.btn_helpeditor.Name = "btn_helpeditor";
            this.btn_helpeditor.ShowImage = true;
            this.btn_helpeditor.Click += this.btn_helpeditor_Click;
            //
            // sbtnTogglePublishOptions
            //
            this.sbtnTogglePublishOptions.Image = Properties.Resources.undo_publishing_16x16;
            this.sbtnTogglePublishOptions.Items.Add(this.btnDoPublishOptions);
            this.sbtnTogglePublishOptions.Items.Add(this.btnUndoPublishOptions);
            this.sbtnTogglePublishOptions.KeyTip = "U";
            this.sbtnTogglePublishOptions.Label = "Undo Pub.Opt.";
            this.sbtnTogglePublishOptions.Name = "sbtnTogglePublishOptions";
            this.sbtnTogglePublishOptions.ScreenTip = "Do/Undo Pub.Opt.";
            this.sbtnTogglePublishOptions.SuperTip = "Toggles Do/Undo the Lantalio publish options.";
            this.sbtnTogglePublishOptions.Click += this.sbtnTogglePublishOptions_Click;
            //
            // btnDoPublishOptions
            //
            this.btnDoPublishOptions.Image = Properties.Resources.publish_16x16;
            this.btnDoPublishOptions.Label = "&Do Pub.Opt.";
            this.btnDoPublishOptions.Name = "btnDoPublishOptions";
            this.btnDoPublishOptions.ScreenTip = "Do Pub.Opt.";
            this.btnDoPublishOptions.ShowImage = true;
            this.btnDoPublishOptions.SuperTip = "Do the Lantalio publish options.";
            this.btnDoPublishOptions.Click += this.btnDoPublishOptions_Click;
            //
            // btnUndoPublishOptions
            //
            this.btnUndoPublishOptions.Image = Properties.Resources.undo_publishing_16x16;
            this.btnUndoPublishOptions.Label = "&Undo Pub.Opt.";
            this.btnUndoPublishOptions.Name = "btnUndoPublishOptions";
            this.btnUndoPublishOptions.ScreenTip = "Undo Pub.Opt.";
            this.btnUndoPublishOptions.ShowImage = true;
            this.btnUndoPublishOptions.SuperTip = "Undo the Lantalio publish options.";
            this.btnUndoPublishOptions.Click += this.btnUndoPublishOptions_Click;
            //
            // btnTestEnvironment
            //
            this.btnTestEnvironment.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnTestEnvironment.Image = Properties.Resources.report_32x32;
            this.btnTestEnvironment.KeyTip = "E";
            this.btnTestEnvironment.Label = "Test Env.";
            this.btnTestEnvironment.Name = "btnTestEnvironment";
            this.btnTestEnvironment.ScreenTip = "Test Env.";
            this.btnTestEnvironment.ShowImage = true;
            this.btnTestEnvironment.SuperTip = "Toggles the connections to and from test environment.";
            this.btnTestEnvironment.Click += this.btnTestEnvironment_Click;
            //
            // gSettings
            //
            this.gSettings.Items.Add(this.btnLogin);
            this.gSettings.Items.Add(this.menuSetup);
            this.gSettings.Label = "Login and Settings";
            this.gSettings.Name = "gSettings";
            //
            // btnLogin
            //
            this.btnLogin.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnLogin.Image = Properties.Resources.login_32x32;
            this.btnLogin.KeyTip = "L";
            this.btnLogin.Label = "Login";
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.ScreenTip = "Login/Logout";
            this.btnLogin.ShowImage = true;
            this.btnLogin.SuperTip = "Login/Logout to/from SolverenSystem.";
            this.btnLogin.Click += this.btnLogin_Click;
            //
            // menuSetup
            //
            this.menuSetup.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.menuSetup.Image = Properties.Resources.admin_16x16;
            this.menuSetup.Items.Add(this.btnSettings);
            this.menuSetup.Items.Add(this.btnConnections);
            this.menuSetup.Items.Add(this.btnGroups);
            this.menuSetup.Items.Add(this.btnUsers);
            this.menuSetup.Items.Add(this.btnReportRights);
            this.menuSetup.Items.Add(this.btnDimensions);
            this.menuSetup.Items.Add(this.btnAccObj);
            this.menuSetup.Items.Add(this.btnAccObjRights);
            this.menuSetup.Items.Add(this.btnViews);
            this.menuSetup.Items.Add(this.separator1);
            this.menuSetup.Items.Add(this.btnAdminMode);
            this.menuSetup.Items.Add(this.btnDevMode);
            this.menuSetup.Items.Add(this.btnChangeAdminPassword);
            this.menuSetup.Items.Add(this.btnRepoDBConnections);
            this.menuSetup.Items.Add(this.separator4);
            this.menuSetup.Items.Add(this.menuServers);
            this.menuSetup.KeyTip = "A";
            this.menuSetup.Label = "Admin";
            this.menuSetup.Name = "menuSetup";
            this.menuSetup.ScreenTip = "Admin";
            this.menuSetup.ShowImage = true;
            this.menuSetup.SuperTip = "Settings, users, groups, dimensions, infosets and their permissions etc in LantalioDb. Change of admin mode and edit of system connections.";
            //
            // btnSettings
            //
            this.btnSettings.Image = Properties.Resources.settings_16x16;
            this.btnSettings.Label = "&Settings";
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.ScreenTip = "Settings";
            this.btnSettings.ShowImage = true;
            this.btnSettings.SuperTip = "Common settings in SolverenSystem and local settings.";
            this.btnSettings.Click += this.btnSettings_Click;
            //
            // btnConnections
            //
            this.btnConnections.Image = Properties.Resources.connections_16x16;
            this.btnConnections.KeyTip = "C";
            this.btnConnections.Label = "Connections";
            this.btnConnections.Name = "btnConnections";
            this.btnConnections.ScreenTip = "Connections";
            this.btnConnections.ShowImage = true;
            this.btnConnections.SuperTip = "Create or edit the connections that Lantalio uses.";
            this.btnConnections.Click += this.btnConnections_Click;
            //
            // btnGroups
            //
            this.btnGroups.Enabled = false;
            this.btnGroups.Image = Properties.Resources.user_roles_16x16;
            this.btnGroups.Label = "&Groups";
            this.btnGroups.Name = "btnGroups";
            this.btnGroups.ScreenTip = "Groups";
            this.btnGroups.ShowImage = true;
            this.btnGroups.SuperTip = "Admin of groups in SolverenSystem.";
            this.btnGroups.Click += this.btnGroups_Click;
            //
            // btnUsers
            //
            this.btnUsers.Enabled = false;
            this.btnUsers.Image = Properties.Resources.users_16x16;
            this.btnUsers.Label = "&Users";
            this.btnUsers.Name = "btnUsers";
            this.btnUsers.ScreenTip = "Users";
            this.btnUsers.ShowImage = true;
            this.btnUsers.SuperTip = "Admin of users in SolverenSystem.";
            this.btnUsers.Click += this.btnUsers_Click;
            //
            // btnReportRights
            //
            this.btnReportRights.Enabled = false;
            this.btnReportRights.Image = Properties.Resources.documents_16x16;
            this.btnReportRights.Label = "Document &Permissions";
            this.btnReportRights.Name = "btnReportRights";
            this.btnReportRights.ScreenTip = "Document Permissions";
            this.btnReportRights.ShowImage = true;
            this.btnReportRights.SuperTip = "Admin of in SolverenSystem.";
            this.btnReportRights.Click += this.btnReportRights_Click;
            //
            // btnDimensions
            //
            this.btnDimensions.Enabled = false;
            this.btnDimensions.Image = Properties.Resources.dimensions_16x16;
            this.btnDimensions.Label = "&Dimensions";
            this.btnDimensions.Name = "btnDimensions";
            this.btnDimensions.ScreenTip = "Dimensions";
            this.btnDimensions.ShowImage = true;
            this.btnDimensions.SuperTip = "Admin of in SolverenSystem.";
            this.btnDimensions.Click += this.btnDimensions_Click;
            //
            // btnAccObj
            //
            this.btnAccObj.Enabled = false;
            this.btnAccObj.Image = Properties.Resources.objects_16x16;
            this.btnAccObj.Label = "&Objects";
            this.btnAccObj.Name = "btnAccObj";
            this.btnAccObj.ScreenTip = "Objects";
            this.btnAccObj.ShowImage = true;
            this.btnAccObj.SuperTip = "Admin of in SolverenSystem.";
            this.btnAccObj.Click += this.btnAccObj_Click;
            //
            // btnAccObjRights
            //
            this.btnAccObjRights.Enabled = false;
            this.btnAccObjRights.Image = Properties.Resources.objects_permissions_16x16;
            this.btnAccObjRights.Label = "O&bject Permissions";
            this.btnAccObjRights.Name = "btnAccObjRights";
            this.btnAccObjRights.ScreenTip = "Object Permissions";
            this.btnAccObjRights.ShowImage = true;
            this.btnAccObjRights.SuperTip = "Admin of in SolverenSystem.";
            this.btnAccObjRights.Click += this.btnAccObjRights_Click;
            //
            // btnViews
            //
            this.btnViews.Enabled = false;
            this.btnViews.Image = Properties.Resources.repoviews_16x16;
            this.btnViews.Label = "&Infosets";
            this.btnViews.Name = "btnViews";
            this.btnViews.ScreenTip = "Infosets";
            this.btnViews.ShowImage = true;
            this.btnViews.SuperTip = "Admin of in SolverenSystem.";
            this.btnViews.Click += this.btnViews_Click;
            //
            // separator1
            //
            this.separator1.Name = "separator1";
            //
            // btnAdminMode
            //
            this.btnAdminMode.Image = Properties.Resources.admin_16x16;
            this.btnAdminMode.Label = "&Local Admin Mode";
            this.btnAdminMode.Name = "btnAdminMode";
            this.btnAdminMode.ScreenTip = "Local Admin Mode";
            this.btnAdminMode.ShowImage = true;
            this.btnAdminMode.SuperTip = "Toggle Local Admin Mode.";
            this.btnAdminMode.Click += this.btnAdminMode_Click;
            //
            // btnDevMode
            //
            this.btnDevMode.Image = Properties.Resources.admin_16x16;
            this.btnDevMode.Label = "Developer Mode";
            this.btnDevMode.Name = "btnDevMode";
            this.btnDevMode.ScreenTip = "Developer Mode";
            this.btnDevMode.ShowImage = true;
            this.btnDevMode.SuperTip = "Toggle Developer Mode";
            this.btnDevMode.Click += this.BtnDevMode_Click;
            //
            // btnChangeAdminPassword
            //
            this.btnChangeAdminPassword.Image = Properties.Resources.password_16x16;
            this.btnChangeAdminPassword.Label = "Change &Password";
            this.btnChangeAdminPassword.Name = "btnChangeAdminPassword";
            this.btnChangeAdminPassword.ScreenTip = "Change Password";
            this.btnChangeAdminPassword.ShowImage = true;
            this.btnChangeAdminPassword.SuperTip = "Change password for Local Admin or SolverenSystem user.";
            this.btnChangeAdminPassword.Click += this.btnChangeAdminPassword_Click;
            //
            // btnRepoDBConnections
            //
            this.btnRepoDBConnections.Enabled = false;
            this.btnRepoDBConnections.Image = Properties.Resources.connections_16x16;
            this.btnRepoDBConnections.Label = "SolverenSystem &Connections";
            this.btnRepoDBConnections.Name = "btnRepoDBConnections";
            this.btnRepoDBConnections.ScreenTip = "System Connections";
            this.btnRepoDBConnections.ShowImage = true;
            this.btnRepoDBConnections.SuperTip = "System connections to SolverenSystem.";
            this.btnRepoDBConnections.Click += this.btnRepoDBConnections_Click;
            //
            // separator4
            //
            this.separator4.Name = "separator4";
            //
            // menuServers
            //
            this.menuServers.Image = Properties.Resources.servers_16x16;
            this.menuServers.Items.Add(this.menuRdi);
            this.menuServers.Items.Add(this.menuAnalysis);
            this.menuServers.Items.Add(this.btnRegisterSpreadsheet);
            this.menuServers.Items.Add(this.btnLogDb1);
            this.menuServers.KeyTip = "Y";
            this.menuServers.Label = "Servers";
            this.menuServers.Name = "menuServers";
            this.menuServers.ScreenTip = "Servers";
            this.menuServers.ShowImage = true;
            this.menuServers.SuperTip = "Server registration and admin of server addons.";
            //
            // menuRdi
            //
            this.menuRdi.Image = Properties.Resources.RDI_16x16;
            this.menuRdi.Items.Add(this.btnLogDb);
            this.menuRdi.Items.Add(this.btnJobs);
            this.menuRdi.Label = "&RDI";
            this.menuRdi.Name = "menuRdi";
            this.menuRdi.ScreenTip = "RDI";
            this.menuRdi.ShowImage = true;
            this.menuRdi.SuperTip = "Admin tools for RDI";
            //
            // btnLogDb
            //
            this.btnLogDb.Enabled = false;
            this.btnLogDb.Image = Properties.Resources.log_16x16;
            this.btnLogDb.Label = "Log";
            this.btnLogDb.Name = "btnLogDb";
            this.btnLogDb.ScreenTip = "Log";
            this.btnLogDb.ShowImage = true;
            this.btnLogDb.SuperTip = "View logs from RDI.";
            this.btnLogDb.Click += this.btnLogDb_Click;
            //
            // btnJobs
            //
            this.btnJobs.Enabled = false;
            this.btnJobs.Image = Properties.Resources.repoviews_16x16;
            this.btnJobs.Label = "Jobs";
            this.btnJobs.Name = "btnJobs";
            this.btnJobs.ScreenTip = "Jobs";
            this.btnJobs.ShowImage = true;
            this.btnJobs.SuperTip = "Create new and edit existing jobs.";
            this.btnJobs.Click += this.btnJobs_Click;
            //
            // menuAnalysis
            //
            this.menuAnalysis.Image = Properties.Resources.Analysis_16x16;
            this.menuAnalysis.Items.Add(this.btnAnaViewRights);
            this.menuAnalysis.Label = "&Analysis";
            this.menuAnalysis.Name = "menuAnalysis";
            this.menuAnalysis.ScreenTip = "Analysis";
            this.menuAnalysis.ShowImage = true;
            this.menuAnalysis.SuperTip = "Admin tools for Analysis.";
            //
            // btnAnaViewRights
            //
            this.btnAnaViewRights.Image = Properties.Resources.repoviews_16x16;
            this.btnAnaViewRights.Label = "View &Permissions";
            this.btnAnaViewRights.Name = "btnAnaViewRights";
            this.btnAnaViewRights.ScreenTip = "View Permissions";
            this.btnAnaViewRights.ShowImage = true;
            this.btnAnaViewRights.SuperTip = "Admin of View Permissions.";
            this.btnAnaViewRights.Click += this.btnAnaViewRights_Click;
            //
            // btnRegisterSpreadsheet
            //
            this.btnRegisterSpreadsheet.Enabled = false;
            this.btnRegisterSpreadsheet.Image = Properties.Resources.Register_Server_16x16;
            this.btnRegisterSpreadsheet.Label = "Register &Servers";
            this.btnRegisterSpreadsheet.Name = "btnRegisterSpreadsheet";
            this.btnRegisterSpreadsheet.ScreenTip = "Register Servers";
            this.btnRegisterSpreadsheet.ShowImage = true;
            this.btnRegisterSpreadsheet.SuperTip = "Registration of  server licenses.";
            this.btnRegisterSpreadsheet.Click += this.btnRegisterSpreadsheet_Click;
            //
            // btnLogDb1
            //
            this.btnLogDb1.Image = Properties.Resources.log_16x16;
            this.btnLogDb1.Label = "Log";
            this.btnLogDb1.Name = "btnLogDb1";
            this.btnLogDb1.ScreenTip = "Log";
            this.btnLogDb1.ShowImage = true;
            this.btnLogDb1.SuperTip = "View logs from Solveren System.";
            this.btnLogDb1.Click += this.btnLogDb1_Click;
            //
            // gRegister
            //
            this.gRegister.Items.Add(this.btnHelp);
            this.gRegister.Items.Add(this.btnRegister);
            this.gRegister.Items.Add(this.btnLog);
            this.gRegister.Label = "Help and Register";
            this.gRegister.Name = "gRegister";
            //
            // btnHelp
            //
            this.btnHelp.Image = Properties.Resources.help_16x16;
            this.btnHelp.KeyTip = "H";
            this.btnHelp.Label = "Help/About";
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ScreenTip = "Help";
            this.btnHelp.ShowImage = true;
            this.btnHelp.Click += this.btnHelp_Click;
            //
            // btnRegister
            //
            this.btnRegister.Image = Properties.Resources.register_16x16;
            this.btnRegister.KeyTip = "J";
            this.btnRegister.Label = "Register";
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.ScreenTip = "Register license.";
            this.btnRegister.ShowImage = true;
            this.btnRegister.SuperTip = "Product registration and displays Lantalio version information.";
            this.btnRegister.Click += this.btnRegister_Click;
            //
            // btnLog
            //
            this.btnLog.Image = Properties.Resources.log_16x16;
            this.btnLog.KeyTip = "I";
            this.btnLog.Label = "Log";
            this.btnLog.Name = "btnLog";
            this.btnLog.ScreenTip = "Log";
            this.btnLog.ShowImage = true;
            this.btnLog.SuperTip = "Displays information about events, run execution times, and errors.";
            this.btnLog.Click += this.btnLog_Click;
            //
            // LantaLioRibbon
            //
            this.Name = "LantaLioRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tabRepoStudio);
            this.Load += this.RepoRibbon_Load;
            this.tabRepoStudio.ResumeLayout(false);
            this.tabRepoStudio.PerformLayout();
            this.gUserActions.ResumeLayout(false);
            this.gUserActions.PerformLayout();
            this.gDocuments.ResumeLayout(false);
            this.gDocuments.PerformLayout();
            this.gDeveloperTools.ResumeLayout(false);
            this.gDeveloperTools.PerformLayout();
            this.gSettings.ResumeLayout(false);
            this.gSettings.PerformLayout();
            this.gRegister.ResumeLayout(false);
            this.gRegister.PerformLayout();
            this.ResumeLayout(false);
        }

        internal RibbonTab tabRepoStudio;
        internal RibbonGroup gUserActions;
        internal RibbonButton btnSelection;
        internal RibbonSplitButton sbtnLoadData;
        internal RibbonButton btnUpdateReport;
        internal RibbonButton btnUpdateWorkbook;
        internal RibbonSplitButton sbtnDrillDown2;
        internal RibbonButton btnDrillDown2;
        internal RibbonButton btnDrillToPivotEmpty;
        internal RibbonButton btnDrillToPivotPopulated;
        internal RibbonSplitButton sbtnStoreData;
        internal RibbonButton btnSave;
        internal RibbonButton btnStoreDataWorkbook;
        internal RibbonGroup gDocuments;
        internal RibbonButton btnOpenDocument;
        internal RibbonButton btnSaveDocument;
        internal RibbonButton btnManageDocument;
        internal RibbonGroup gDeveloperTools;
        internal RibbonButton btnGuide;
        internal RibbonSeparator separator2;
        internal RibbonSplitButton sbtnExecFunc;
        internal RibbonButton btnExecFunc;
        internal RibbonButton btnExecFuncStore;
        internal RibbonButton btnEvaluateSQL;
        internal RibbonButton btnTraceFunction;
        internal RibbonButton btnExecSql;
        internal RibbonSeparator separator3;
        internal RibbonMenu menuTools;
        internal RibbonButton btnCompareM;
        internal RibbonButton btnMiscTools;
        internal RibbonButton ValidationList;
        internal RibbonButton btnGenInit;
        internal RibbonButton btnConvert;
        internal RibbonButton btnConvertAoS;
        internal RibbonButton btnListDatabase;
        internal RibbonButton btn_helpeditor;
        internal RibbonSplitButton sbtnTogglePublishOptions;
        internal RibbonButton btnDoPublishOptions;
        internal RibbonButton btnUndoPublishOptions;
        internal RibbonToggleButton btnTestEnvironment;
        internal RibbonGroup gSettings;
        internal RibbonButton btnLogin;
        internal RibbonMenu menuSetup;
        internal RibbonButton btnSettings;
        internal RibbonButton btnConnections;
        internal RibbonButton btnGroups;
        internal RibbonButton btnUsers;
        internal RibbonButton btnReportRights;
        internal RibbonButton btnDimensions;
        internal RibbonButton btnAccObj;
        internal RibbonButton btnAccObjRights;
        internal RibbonButton btnViews;
        internal RibbonSeparator separator1;
        internal RibbonButton btnAdminMode;
        internal RibbonButton btnDevMode;
        internal RibbonButton btnChangeAdminPassword;
        internal RibbonButton btnRepoDBConnections;
        internal RibbonSeparator separator4;
        internal RibbonMenu menuServers;
        internal RibbonMenu menuRdi;
        internal RibbonButton btnLogDb;
        internal RibbonButton btnJobs;
        internal RibbonMenu menuAnalysis;
        internal RibbonButton btnAnaViewRights;
        internal RibbonButton btnRegisterSpreadsheet;
        internal RibbonButton btnLogDb1;
        internal RibbonGroup gRegister;
        internal RibbonButton btnHelp;
        internal RibbonButton btnRegister;
        internal RibbonButton btnLog;
    }
}
