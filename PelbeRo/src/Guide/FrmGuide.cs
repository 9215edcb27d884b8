/*
 * Switches the guide's current function object to match the name picked in the function combo box,
 * calls that function's activation and setup routines, and binds the function to the active
 * worksheet. The handler does nothing unless the combo box or one of the category radio buttons
 * has focus, or InitializingEmpty is set. After the switch it may fill in a default query area:
 * the column of the function cell, from row 1 down to the row just above that cell. Every path
 * that gets past the focus guard ends in ValidateFunctions, so validation always reflects the
 * newly chosen function.
 */
using LanteNor.Providers.LantaLioSystems;
using PelbeRo.Classes;
using System;
using System.Windows.Forms;
using LanteNor.Providers;
using Newtonsoft.Json;
using Microsoft.Office.Tools;
using static LanteNor.Providers.LantaLioSystems.AProviderFunction;
using PelbeRo.Properties;
using MSExcel = Microsoft.Office.Interop.Excel;

namespace PelbeRo.Guide
{
    public partial class FrmGuide : Form
    {
        /// <summary>
        /// Raises validation on the form's child controls so their checks run against the current
        /// function; the handler below calls it as its last step.
        /// </summary>
        public void ValidateFunctions()
        {
            // With ValidationConstraints.Enabled, disabled controls are skipped and only enabled
            // ones are validated.
            ValidateChildren(ValidationConstraints.Enabled);
        }



        /// <summary>
        /// Maps the selected function name to a function instance in _func, then calls the
        /// activation and setup routines named for it; later code reads the result through _func.
        /// </summary>
        private void cbFunction_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when the selection is changed in code. This guard
            // ignores such changes unless one of the listed controls has focus or
            // InitializingEmpty is set, so refilling or re-selecting the list in code does not
            // rebuild _func.
            if (!(
                  cbFunction.Focused ||
                  rbtnAll.Focused ||
                  rbtnIn.Focused ||
                  rbtnOut.Focused ||
                  rbtnQuery.Focused ||
                  rbtnFilter.Focused ||
                  rbtnOther.Focused ||
                  InitializingEmpty))
                return;

            // Resets the combo box background to white once a function has been chosen, clearing
            // any other colour set on it elsewhere.
            cbFunction.BackColor = System.Drawing.Color.White;

            // The chain matches cbFunction.Text exactly. A name that matches no branch leaves
            // _func as it was and goes straight to the worksheet binding below.
            if (cbFunction.Text == "SolverenListLoad")
            {
                // Each branch keeps the existing _func when its FunctionName already equals the
                // chosen name. For example, picking SolverenListLoad twice keeps the same instance
                // and its arguments instead of replacing it with a new one.
                if (_func == null || _func.FunctionName != "SolverenListLoad")
                    _func = new SolverenListLoad();
                // In every branch that has both calls, the activation call runs before the
                // matching setup call.
                ActivateSolverenListLoad();
                SetupRepoListFromGui();
            }
            else if (cbFunction.Text == "SolverenListStore")
            {
                // Same reuse rule as above: a different or missing function is replaced with a new
                // SolverenListStore.
                if (_func == null || _func.FunctionName != "SolverenListStore")
                    _func = new SolverenListStore();
                ActivateRepoListSave();
                SetupRepoListSaveFromGui();
            }
            else if (cbFunction.Text == "SolverenRowLoad")
            {
                if (_func == null || _func.FunctionName != "SolverenRowLoad")
                    _func = new SolverenRowLoad();
                ActivateRepoHorizontal();
                SetupRepoHorizontalFromGui();
            }
            else if (cbFunction.Text == "SolverenFormatArea")
            {
                if (_func == null || _func.FunctionName != "SolverenFormatArea")
                    _func = new SolverenFormatArea();
                ActivateRepoFormat();
                SetupRepoFormatFromGui();
            }
            else if (cbFunction.Text == "SolverenRowStore")
            {
                if (_func == null || _func.FunctionName != "SolverenRowStore")
                    _func = new SolverenRowStore();
                ActivateSolverenRowStore();
                SetupSolverenRowStoreFromGui();
            }
            else if (cbFunction.Text == "SolverenHyperlink")
            {
                // Some functions are taken from their user control's GetFunc when that control
                // exists. Otherwise the ?? falls back to a new instance. This lets a function
                // already built in that control be reused.
                if (_func == null || _func.FunctionName != "SolverenHyperlink")
                    _func = (_ucSolverenHyperlink?.GetFunc() ?? new SolverenHyperlink());
                ActivateRepoHyperlink();
                SetupGuiFromRepoHyperlink();
            }
            else if (cbFunction.Text == "SolverenColumnLoad")
            {
                if (_func == null || _func.FunctionName != "SolverenColumnLoad")
                    _func = new SolverenColumnLoad();
                ActivateRepoVertical();
                SetupRepoVerticalFromGui();
            }
            else if (cbFunction.Text == "SolverenColumnReplaceLoad")
            {
                // Same control-first pattern as the hyperlink branch; the column-replace load
                // comes from _ucSolverenColumnReplaceLoad when it is present.
                if (_func == null || _func.FunctionName != "SolverenColumnReplaceLoad")
                    _func = (_ucSolverenColumnReplaceLoad?.GetFunc() ?? new SolverenColumnReplaceLoad());
                ActivateSolverenColumnReplaceLoad();
                SetupSolverenColumnReplaceLoadFromGui();
            }
            else if (cbFunction.Text == "SolverenColumnStore")
            {
                if (_func == null || _func.FunctionName != "SolverenColumnStore")
                    _func = new SolverenColumnStore();
                ActivateRepoVerticalSave();
                SetupRepoVerticalSaveFromGui();
            }
            else if (cbFunction.Text == "SolverenMatrixLoad")
            {
                // A matrix load builds a new SolverenMatrixLoad only when the current function has
                // a different name, then activates and sets up its panel.
                if (_func == null || _func.FunctionName != "SolverenMatrixLoad")
                    _func = new SolverenMatrixLoad();

                ActivateRepoPivot();
                SetupRepoPivotFromGui();
            }
            else if (cbFunction.Text == "SolverenMatrixStore")
            {
                if (_func == null || _func.FunctionName != "SolverenMatrixStore")
                    _func = new SolverenMatrixStore();

                ActivateRepoPivotSave();
                SetupRepoPivotSaveFromGui();
            }
            else if (cbFunction.Text == "SolverenMatrixMultiLoad")
            {
                if (_func == null || _func.FunctionName != "SolverenMatrixMultiLoad")
                    _func = new SolverenMatrixMultiLoad();

                ActivateSolverenMatrixMultiLoad();
                SetupSolverenMatrixMultiLoadFromGui();
            }
            else if (cbFunction.Text == "SolverenSingleRecordLoad")
            {
                if (_func == null || _func.FunctionName != "SolverenSingleRecordLoad")
                    _func = new SolverenSingleRecordLoad();

                ActivateRepoSingle();
                SetupRepoSingleFromGui();
            }
            else if (cbFunction.Text == "SolverenGroupedListLoad")
            {
                if (_func == null || _func.FunctionName != "SolverenGroupedListLoad")
                    _func = new SolverenGroupedListLoad();
                ActivateRepoReport();
                SetupRepoReportFromGui();
            }
            else if (cbFunction.Text == "SolverenInputText")
            {
                if (_func == null || _func.FunctionName != "SolverenInputText")
                    _func = new SolverenInputText();
                ActivateSolverenInputText();
                SetupSolverenInputTextFromGui();
            }
            else if (cbFunction.Text == "SolverenInputCalendar")
            {
                if (_func == null || _func.FunctionName != "SolverenInputCalendar")
                    _func = new SolverenInputCalendar();
                ActivateSolverenInputCalendar();
                SetupSolverenInputCalendarFromGui();
            }
            else if (cbFunction.Text == "SolverenInputFilter")
            {
                if (_func == null || _func.FunctionName != "SolverenInputFilter")
                    _func = new SolverenInputFilter();
                ActivateSolverenInputFilter();
                SetupSolverenInputFilterFromGui();
            }
            else if (cbFunction.Text == "SolverenInputFilterMulti")
            {
                if (_func == null || _func.FunctionName != "SolverenInputFilterMulti")
                    _func = new SolverenInputFilterMulti();
                ActivateSolverenInputFilterMulti();
                SetupSolverenInputFilterMultiFromGui();
            }
            else if (cbFunction.Text == "SolverenClearArea")
            {
                // Clear area, format value, hide, timestamp, active user and protect call only
                // their activation routine and have no setup-from-GUI call.
                if (_func == null || _func.FunctionName != "SolverenClearArea")
                    _func = new SolverenClearArea();
                ActivateRepoErase();
            }
            else if (cbFunction.Text == "SolverenFormatValue")
            {
                // Format value reuses the function from _ucSolverenFormatValue when that control
                // exists.
                if (_func == null || _func.FunctionName != "SolverenFormatValue")
                    _func = (_ucSolverenFormatValue?.GetFunc() ?? new SolverenFormatValue());
                ActivateSolverenFormatValue();
            }
            else if (cbFunction.Text == "SolverenHide")
            {
                if (_func == null || _func.FunctionName != "SolverenHide")
                    _func = new SolverenHide();
                ActivateRepoHide();
            }
            else if (cbFunction.Text == "SolverenInRange")
            {
                if (_func == null || _func.FunctionName != "SolverenInRange")
                    _func = (_ucSolverenInRange?.GetFunc() ?? new SolverenInRange());
                ActivateRepoInRange();
                SetupRepoInRangeFromGui();
            }
            else if (cbFunction.Text == "SolverenInPermission")
            {
                // The permission function is reused from its user control when possible. Its
                // branch calls the routines ending in InDim.
                if (_func == null || _func.FunctionName != "SolverenInPermission")
                    _func = (_ucSolverenInPermission?.GetFunc() ?? new SolverenInPermission());
                ActivateRepoInDim();
                SetupRepoInDimFromGui();
            }
            else if (cbFunction.Text == "SolverenInQuery")
            {
                if (_func == null || _func.FunctionName != "SolverenInQuery")
                    _func = (_ucSolverenInQuery?.GetFunc() ?? new SolverenInQuery());
                ActivateRepoInQuery();
                SetupRepoInQueryFromGui();
            }
            else if (cbFunction.Text == "SolverenPublish")
            {
                // Publish follows the control-first pattern and calls the routines ending in
                // Settings.
                if (_func == null || _func.FunctionName != "SolverenPublish")
                    _func = (_ucSolverenPublish?.GetFunc() ?? new SolverenPublish());
                ActivateRepoSettings();
                SetupRepoSettingsFromGui();
            }
            else if (cbFunction.Text == "SolverenDrillDown")
            {
                if (_func == null || _func.FunctionName != "SolverenDrillDown")
                    _func = new SolverenDrillDown();
                ActivateSolverenDrillDown();
                SetupSolverenDrillDownFromGui();
            }
            else if (cbFunction.Text == "SolverenTimeStamp")
            {
                if (_func == null || _func.FunctionName != "SolverenTimeStamp")
                    _func = new SolverenTimeStamp();
                ActivateRepoNow();
            }
            else if (cbFunction.Text == "SolverenActiveUser")
            {
                if (_func == null || _func.FunctionName != "SolverenActiveUser")
                    _func = new SolverenActiveUser();
                ActivateRepoUserName();
            }

            else if (cbFunction.Text == "SolverenProtect")
            {
                if (_func == null || _func.FunctionName != "SolverenProtect")
                    _func = new SolverenProtect();
                ActivateRepoLock();
            }

            else if (cbFunction.Text == "SolverenVerify")
            {
                // The verification functions, both plain and query-based, follow the control-first
                // pattern.
                if (_func == null || _func.FunctionName != "SolverenVerify")
                    _func = (_ucSolverenVerify?.GetFunc() ?? new SolverenVerify());
                ActivateSolverenVerify();
                SetupSolverenVerifyFromGui();
            }

            else if (cbFunction.Text == "SolverenVerifyQuery")
            {
                if (_func == null || _func.FunctionName != "SolverenVerifyQuery")
                    _func = (_ucSolverenVerifyQuery?.GetFunc() ?? new SolverenVerifyQuery());
                ActivateSolverenVerifyQuery();
                SetupSolverenVerifyQueryFromGui();
            }
            else if (cbFunction.Text == "SolverenListSummation")
            {
                if (_func == null || _func.FunctionName != "SolverenListSummation")
                    _func = (_ucSolverenListSummation?.GetFunc() ?? new SolverenListSummation());
                ActivateSolverenListSummation();
                SetupSolverenListSummationFromGui();
            }
            else if (cbFunction.Text == "SolverenInfoSet")
            {
                if (_func == null || _func.FunctionName != "SolverenInfoSet")
                    _func = (_ucSolverenInfoSet?.GetFunc() ?? new SolverenInfoSet());
                ActivateSolverenInfoSet();
                SetupSolverenInfoSetFromGui();
            }

            else if (cbFunction.Text == "SolverenMatrixImport")
            {
                // The import branches all obtain their function from the matching user control
                // when one exists, then call their activation and setup routines in order.
                if (_func == null || _func.FunctionName != "SolverenMatrixImport")
                    _func = (_ucSolverenMatrixImport?.GetFunc() ?? new SolverenMatrixImport());
                ActivateSolverenMatrixImport();
                SetupSolverenMatrixImportFromGui();
            }

            else if (cbFunction.Text == "SolverenRowImport")
            {
                if (_func == null || _func.FunctionName != "SolverenRowImport")
                    _func = (_ucSolverenRowImport?.GetFunc() ?? new SolverenRowImport());
                ActivateSolverenRowImport();
                SetupSolverenRowImportFromGui();
            }

            else if (cbFunction.Text == "SolverenColumnImport")
            {
                if (_func == null || _func.FunctionName != "SolverenColumnImport")
                    _func = (_ucSolverenColumnImport?.GetFunc() ?? new SolverenColumnImport());
                ActivateSolverenColumnImport();
                SetupSolverenColumnImportFromGui();
            }

            else if (cbFunction.Text == "SolverenRecordImport")
            {
                if (_func == null || _func.FunctionName != "SolverenRecordImport")
                    _func = (_ucSolverenRecordImport?.GetFunc() ?? new SolverenRecordImport());
                ActivateSolverenRecordImport();
                SetupSolverenRecordImportFromGui();
            }

            else if (cbFunction.Text == "SolverenSingleRecordImport")
            {
                if (_func == null || _func.FunctionName != "SolverenSingleRecordImport")
                    _func = (_ucSolverenSingleRecordImport?.GetFunc() ?? new SolverenSingleRecordImport());
                ActivateSolverenSingleRecordImport();
                SetupSolverenSingleRecordImportFromGui();
            }

            else if (cbFunction.Text == "SolverenSinglePictureLoad")
            {
                // The picture load, store and delete branches use the same control-first lookup.
                if (_func == null || _func.FunctionName != "SolverenSinglePictureLoad")
                    _func = (_ucSolverenSinglePictureLoad?.GetFunc() ?? new SolverenSinglePictureLoad());
                ActivateSolverenSinglePictureLoad();
                SetupSolverenSinglePictureLoadFromGui();
            }

            else if (cbFunction.Text == "SolverenSinglePictureStore")
            {
                if (_func == null || _func.FunctionName != "SolverenSinglePictureStore")
                    _func = (_ucSolverenSinglePictureStore?.GetFunc() ?? new SolverenSinglePictureStore());
                ActivateSolverenSinglePictureStore();
                SetupSolverenSinglePictureStoreFromGui();
            }

            else if (cbFunction.Text == "SolverenSinglePictureDelete")
            {
                if (_func == null || _func.FunctionName != "SolverenSinglePictureDelete")
                    _func = (_ucSolverenSinglePictureDelete?.GetFunc() ?? new SolverenSinglePictureDelete());
                ActivateSolverenSinglePictureDelete();
                SetupSolverenSinglePictureDeleteFromGui();
            }

            // Rebinds the shared spreadsheet wrapper to whichever sheet is active now, then hands
            // it to _func, so the function works against the current sheet. This step requires
            // _func to be non-null, either set by a matching branch or left from an earlier
            // selection.
            Globals.PelbeRo.SolverenSpreadSheet.setWorksheet(Globals.PelbeRo.Application.ActiveSheet);
            _func.SolverenSpreadSheet = Globals.PelbeRo.SolverenSpreadSheet;

            // Defaulting of the query area is skipped for functions whose IdxQueryArea is 1000. It
            // also needs an empty query area and a known FuncCell.
            if (_func.IdxQueryArea != 1000)
                if (_func.GetQueryArea() == "" && FuncCell != null)
                {
                    // Any failure while parsing the address is swallowed and no default is set.
                    // For example, an address with no digit gives IndexOfAny a result of -1, and
                    // Substring(0, -1) then throws.
                    try
                    {
                        // Removes the absolute markers from the function cell's address, so
                        // "$C$12" becomes "C12".
                        var qaA1 = new SolverenRangeExcel(FuncCell).GetAddress().Replace("$", "");
                        // Finds where the column letters end and the row digits begin. For "C12"
                        // the index is 1.
                        var idxFirstDigit = qaA1.IndexOfAny("0123456789".ToCharArray());
                        string column = qaA1.Substring(0, idxFirstDigit);
                        // The row number is reduced by one so the default range stops just above
                        // the function cell. For "C12", column is "C" and row is 11.
                        var row = Convert.ToInt32(qaA1.Substring(idxFirstDigit)) - 1;
                        // Only rows from 1 to 999 produce a default. A function cell in row 1
                        // gives 0 and is skipped, and a cell in row 1001 or below gives 1000 or
                        // more and is skipped.
                        if (row > 0 && row < 1000)
                        {
                            // Builds an absolute range from row 1 to the computed row in the same
                            // column. For "C12" this gives "$C$1:$C$11".
                            string qaDefaultRange = "$" + column + "$1:$" + column + "$" + row.ToString();
                            // The same default is written to the function's argument list and to
                            // the query-area text box, so the stored argument and the GUI agree.
                            _func.ArgumentList[_func.IdxQueryArea] = qaDefaultRange;
                            tbQueryArea.Text = qaDefaultRange;
                        }
                    } catch { }
                }

            // Validation runs after the function switch and any query-area default, so the checks
            // see the final state of the form.
            ValidateFunctions();
        }
    }
}
