/*
 * Handles the clicks on the Excel workbook ribbon tab that InitializeComponent builds and wires,
 * turning each click into one call into the reporting, parsing, validation, analysis or RDI
 * helpers. Most handlers follow one of two patterns: a direct ReportingFunc or ThisAddIn call
 * inside try/catch that logs only the exception message under an action prefix, or a CommonRun
 * call with a delegate and a title string. Split buttons run a body action on their main part, and
 * their dropdown items run scoped variants. The ribbon keeps one piece of shared state:
 * setRepoDBButtons runs when the ribbon loads and again after the test-environment toggle, so
 * button states follow the active environment.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Windows.Forms;
using Lantalio.Report.Analytics;
using Lantalio.Report.Reporting;
using Lantalio.Report.Results;
using Lantalio.Report.Security;
using Lantalio.Library.Data;

namespace PelbeRo
{
    public partial class LantaLioRibbon
    {
        /// <summary>
        /// Wired to the ribbon's Load event in InitializeComponent, so setRepoDBButtons runs once
        /// before any click; several document and admin buttons are created with Enabled = false in
        /// the designer.
        /// </summary>
        private void RepoRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            setRepoDBButtons();
        }

        private void btnSelection_Click(object sender, RibbonControlEventArgs e)
        {
            // The catch keeps only ex.Message under a "Selection" prefix; the stack trace is
            // dropped and nothing is rethrown to Excel.
            try
            {
                Globals.ThisAddIn.ToggleSelectionsPane();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Selection: {0}", ex.Message));
            }
        }

        private void sbtnLoadData_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // The split button's main part passes no sheet or workbook, unlike its two
                // dropdown items, so the scope is decided inside ReportingFunc.LoadData.
                ReportingFunc.LoadData();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Load Data: {0}", ex.Message));
            }
        }

        private void btnUpdateReport_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Scopes the update to the active sheet; btnUpdateWorkbook_Click calls the same
                // UpdateReport name with the whole active workbook instead.
                ReportingFunc.UpdateReport(Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Load Data Sheet: {0}", ex.Message));
            }
        }

        private void btnUpdateWorkbook_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ReportingFunc.UpdateReport(Globals.ThisAddIn.Application.ActiveWorkbook);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Load Data Workbook: {0}", ex.Message));
            }
        }

        private void sbtnStoreData_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // As with Load Data, the main part calls the parameterless StoreData, and the
                // dropdown items pick sheet or workbook scope themselves.
                ReportingFunc.StoreData();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Store Data: {0}", ex.Message));
            }
        }

        private void btnSave_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Save gets the active sheet here and the whole active workbook in
                // btnStoreDataWorkbook_Click, mirroring the two UpdateReport calls.
                ReportingFunc.Save(Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Store Data Sheet: {0}", ex.Message));
            }
        }

        private void btnStoreDataWorkbook_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ReportingFunc.Save(Globals.ThisAddIn.Application.ActiveWorkbook);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Store Data Workbook: {0}", ex.Message));
            }
        }

        private void btnOpenDocument_Click(object sender, RibbonControlEventArgs e)
        {
            // The three document handlers go through CommonRun with a ParseFunc delegate and a
            // title, and their buttons start disabled in InitializeComponent.
            CommonRun(ParseFunc.execOpenDocument, "Open Document from SolverenSystem");
        }

        private void btnSaveDocument_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execSaveDocument, "Save Document to SolverenSystem");
        }

        private void btnManageDocument_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execManageDocument, "Manage Document in SolverenSystem");
        }

        private void btnGuide_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execWizard, "Wizard");
        }

        private void sbtnExecFunc_Click(object sender, RibbonControlEventArgs e)
        {
            // The split button's main part runs the same delegate and title as its Run Load Func
            // item.
            CommonRun(ParseFunc.execFunc, "Execute Selected Functions");
        }

        private void btnExecFunc_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execFunc, "Execute Selected Functions");
        }

        private void btnExecFuncStore_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execFunc, "Execute Selected Functions");
        }

        private void btnEvaluateSQL_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execEvaluateSQL, "Evaluate Query");
        }

        private void btnExecSql_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execShowDataSQL, "Execute Query");
        }

        private void btnDrillDown2_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execDrillDown2, "Drilldown");
        }

        private void sbtnDrillDown2_Click(object sender, RibbonControlEventArgs e)
        {
            // The main part of the Drill Down split button does the same as its first dropdown
            // item, so a plain click gives the list drilldown.
            CommonRun(ParseFunc.execDrillDown2, "Drilldown");
        }

        private void sbtnTogglePublishOptions_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // The CommonRun call is itself wrapped, so any exception that escapes it is logged
                // under the handler's own name and not raised to Excel.
                CommonRun(Globals.ThisAddIn.TogglePublishOptions, "Toggle Publish Options");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("sbtnTogglePublishOptions: {0}", ex.Message));
            }
        }

        private void btnDoPublishOptions_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                CommonRun(Globals.ThisAddIn.DoPublishOptions, "Do Publish Options");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("DoPublishOptions: {0}", ex.Message));
            }
        }

        private void btnUndoPublishOptions_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                CommonRun(Globals.ThisAddIn.UndoPublishOptions, "Undo Publish Options");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("UndoPublishOptions: {0}", ex.Message));
            }
        }

        private void btnCompareM_Click(object sender, RibbonControlEventArgs e)
        {
            // Runs one fixed query text through the "BQAnalytics" connection; the text does not
            // depend on the selection or the workbook.
            QueryDB dataset_test = new QueryDB();
            string result = dataset_test.QueryDataSet("BQAnalytics", "with boats as (SELECT 5 as sort, * FROM `demo-bq-sandbox.Solveren_Det2.boats` where poststed = '\"POSTSTED\":\"OSLO\"')select distinct *,max(\"Volum\") over(partition by 1) as \"Max_volum\" from (select kanaltype as \"KANALTYPE\",poststed as \"POSTSTED\",september_volum as \"Volum\",(september_volum /max(september_volum) over(PARTITION BY \"KANALTYPE\")) as \"OSLO_volum\",sort from boats WHERE \"KANALTYPE\"' = 'DKS123123' AND TIB_TRANSAKSJON_NR like '%1231231' and unix_seconds(TIB_TRANSAKSJON_TS) between unix_seconds(\"2114-03-30\") and unix_seconds(\"2122-03-30\")) order by sort limit 333");
            // The string returned by QueryDataSet goes to slickGridForm unchanged for display.
            slickGridForm myGrid = new slickGridForm();
            myGrid.showSlickGridForm(result);
        }

        private void btnMiscTools_Click(object sender, RibbonControlEventArgs e)
        {
            // Show opens the form modeless, so the handler returns at once and Excel stays usable
            // while the form is open.
            MiscToolsForm myMiscTools = new MiscToolsForm();
            myMiscTools.Show();
        }

        private void btnTraceFunction_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execTraceFunction, "Trace Function");
        }

        private void btnRegister_Click(object sender, RibbonControlEventArgs e)
        {
            // DoLicense is a member of this class passed as the delegate, unlike most handlers,
            // which pass ParseFunc statics.
            CommonRun(DoLicense, "License");
        }

        private void btnLogin_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execUserLogOnOff, "Login");
        }

        private void btnChangeAdminPassword_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                CommonRun(Globals.ThisAddIn.changePassword, "Change Password");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Change Password: {0}", ex.Message));
            }
        }

        private void btnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            // Unlike most handlers here, this one has no try/catch, so an exception from
            // Process.Start leaves this method.
            const string hURL = "https://docs.reportvendor.example/lantalio6/exogrid-function-guide-(ctrl+shift+f/Grid%20Functions/";
            // Process.Start hands the address to the shell's default handler.
            System.Diagnostics.Process.Start(hURL);
        }

        private void btnLog_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execLog, "Log");
        }

        private void btnConnections_Click(object sender, RibbonControlEventArgs e)
        {
            // The delegate is a static member of Configuration_Database, not ParseFunc.
            CommonRun(Configuration_Database.change_database, "Change Database/Connections");
        }

        private void btnRepoDBConnections_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // This menu item starts disabled in InitializeComponent, so this handler can only
                // run once the button has been enabled again.
                CommonRun(Globals.ThisAddIn.ChangeSystemDatabase, "Change System Database Connections");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("btnRepoDBConnections: {0}", ex.Message));
            }
        }

        private void btnSettings_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execSettings, "Change Settings");
        }

        /// <summary>
        /// The group, user, permission, dimension, object and infoset items in the Admin menu are
        /// all created with Enabled = false, so a disabled item can't be clicked and its handler
        /// does not fire.
        /// </summary>
        private void btnGroups_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execAdminGroup, "Admin Group");
        }

        private void btnUsers_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execAdminUser, "Admin User");
        }

        private void btnReportRights_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execReportRights, "Report Permissions");
        }

        private void btnDimensions_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execDimensions, "Dimensions");
        }

        private void btnAccObj_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execAccessObjects, "Access Objects");
        }

        private void btnViews_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execViews, "Infosets in SolverenSystem");
        }

        private void btnAccObjRights_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execAccessObjectsRights, "Access Objects Permissions");
        }

        private void sbtnPubOptions_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(Globals.ThisAddIn.ToggleSelectionsPane, "Misc Tools");
        }

        private void btnAdminMode_Click(object sender, RibbonControlEventArgs e)
        {
            // The Admin menu wires this to Local Admin Mode and BtnDevMode_Click to Developer
            // Mode; each passes its own ParseFunc delegate to CommonRun.
            CommonRun(ParseFunc.execLocalAdmin, "Change Local Admin Mode");
        }

        private void BtnDevMode_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execDeveloperMode, "Change Developer Mode");
        }

        private void btnGenInit_Click(object sender, RibbonControlEventArgs e)
        {
            CommonRun(ParseFunc.execGenInit, "Generate INI File");
        }

        private void btnRegisterSpreadsheet_Click(object sender, RibbonControlEventArgs e)
        {
            // Register Servers is also created disabled in the designer.
            CommonRun(ParseFunc.execRegisterSpreadsheet, "Register Server Spreadsheet");
        }

        private void btnDrillToPivotEmpty_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // true asks for an empty pivot table; btnDrillToPivotPopulated_Click passes false
                // for a table with fields and slicers set.
                ReportingFunc.DrillToPivotTable(true);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Drilldown Pivot Table (empty): {0}", ex.Message));
            }
        }

        private void btnDrillToPivotPopulated_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ReportingFunc.DrillToPivotTable(false);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Drilldown Pivot Table (populated): {0}", ex.Message));
            }
        }

        private void ValidationList_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // ShowValidationList is called on ValidationFunc itself, with no instance created
                // here, and failures are logged under the "btn_validation_list" prefix.
                ValidationFunc.ShowValidationList();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("btn_validation_list: {0}", ex.Message));
            }
        }

        private void BtnConvertAoS_Click(object sender, RibbonControlEventArgs e)
        {
            // Both convert buttons share the Convert method, and the only difference is which form
            // type's static Tag they pass.
            Convert(ConvertAoSForm.Tag);
        }

        private void btnConvert_Click(object sender, RibbonControlEventArgs e)
        {
            Convert(ConvertForm.Tag);
        }

        private void btn_helpeditor_Click(object sender, RibbonControlEventArgs e)
        {
            test_generic_grid test = new test_generic_grid();
            test.generated_query();
        }

        private void btnListDatabase_Click(object sender, RibbonControlEventArgs e)
        {
            ListDatabase f = new ListDatabase();
            // Also opened modeless with Show, and the handler keeps no reference to the form.
            f.Show();
        }

        private void btnAnaViewRights_Click(object sender, RibbonControlEventArgs e)
        {
            // The connection comes from ConnectionDB.GetInstance and is handed to a fresh
            // AnalysisFunc for each click.
            var cDB = ConnectionDB.GetInstance();
            AnalysisFunc analysisObj = new AnalysisFunc();
            analysisObj.ShowAnaViewRights(cDB);
        }

        private void btnJobs_Click(object sender, RibbonControlEventArgs e)
        {
            RdiFunc rdiFunc = new RdiFunc();
            // A new RdiFunc is created per click, and this Jobs item starts disabled in
            // InitializeComponent.
            rdiFunc.ShowJobs();
        }

        private void btnLogDb_Click(object sender, RibbonControlEventArgs e)
        {
            RdiFunc rdiFunc = new RdiFunc();
            // Passing "RDI" serves the Log item under the RDI menu, while btnLogDb1_Click calls
            // the parameterless ShowLog for the Log item under Servers.
            rdiFunc.ShowLog("RDI");
        }

        private void btnLogDb1_Click(object sender, RibbonControlEventArgs e)
        {
            RdiFunc rdiFunc = new RdiFunc();
            rdiFunc.ShowLog();
        }

        private void btnTestEnvironment_Click(object sender, RibbonControlEventArgs e)
        {
            // When Click fires, Checked already holds the new state, so checking the toggle gives
            // GoProduction(false) and unchecking it gives GoProduction(true).
            Globals.ThisAddIn.GoProduction(!btnTestEnvironment.Checked);
            // This runs after GoProduction, so the button states are set again for the environment
            // just chosen.
            setRepoDBButtons();
        }
    }
}
