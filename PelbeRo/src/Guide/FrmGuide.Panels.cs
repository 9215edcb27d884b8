using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo.DataService;
using MSExcel = Microsoft.Office.Interop.Excel;

namespace PelbeRo.Guide
{
    /// <summary>
    /// The function wizard, opened on a cell: the list of functions (filtered by kind), the chosen function's panel
    /// of argument slots and its query area. A cell that holds a function opens with it chosen and its arguments
    /// shown; OK writes the function into the cell as its formula, unless the function refuses its arguments.
    /// </summary>
    public partial class FrmGuide
    {
        /// <summary>
        /// The function kind of each radio button: In the store functions, Out the load functions, Query the query
        /// functions, Filter the selections; Other the functions of no such kind.
        /// </summary>
        private static readonly string[] Kinds =
        {
            AProviderFunction.StoreFunctionType, AProviderFunction.LoadFunctionType, AProviderFunction.QueryFunctionType,
            AProviderFunction.SelectionFunctionType
        };

        public MSExcel.Range FuncCell;

        private AProviderFunction _func;

        /// <summary>
        /// Set while the form opens on the cell's function, so that choosing it in the list shows its panel.
        /// </summary>
        private bool InitializingEmpty;

        private readonly Tuple<string, string>[] _functions;

        private UcFunction _panel;

        private string _refusal;

        private UcFunction _ucSolverenHyperlink;
        private UcFunction _ucSolverenColumnReplaceLoad;
        private UcFunction _ucSolverenFormatValue;
        private UcFunction _ucSolverenInRange;
        private UcFunction _ucSolverenInPermission;
        private UcFunction _ucSolverenInQuery;
        private UcFunction _ucSolverenPublish;
        private UcFunction _ucSolverenVerify;
        private UcFunction _ucSolverenVerifyQuery;
        private UcFunction _ucSolverenListSummation;
        private UcFunction _ucSolverenInfoSet;
        private UcFunction _ucSolverenMatrixImport;
        private UcFunction _ucSolverenRowImport;
        private UcFunction _ucSolverenColumnImport;
        private UcFunction _ucSolverenRecordImport;
        private UcFunction _ucSolverenSingleRecordImport;
        private UcFunction _ucSolverenSinglePictureLoad;
        private UcFunction _ucSolverenSinglePictureStore;
        private UcFunction _ucSolverenSinglePictureDelete;

        public FrmGuide(MSExcel.Range funcCell)
        {
            InitializeComponent();
            // Each function of the list with its kind, read from a new function of that name.
            _functions = cbFunction.Items.Cast<string>()
                .Select(name => Tuple.Create(name, ((AProviderFunction)Activator.CreateInstance(typeof(AProviderFunction).Assembly
                    .GetType(typeof(AProviderFunction).Namespace + "." + name))).FunctionType))
                .ToArray();
            FuncCell = funcCell;
            Globals.PelbeRo.SolverenSpreadSheet.setWorksheet(funcCell.Worksheet);
            _func = SolverenCore.IsProviderFunction(funcCell.Formula?.ToString() ?? "", Globals.PelbeRo.SolverenSpreadSheet,
                new SolverenConnectionServiceExcel());
            if (_func != null)
            {
                InitializingEmpty = true;
                cbFunction.SelectedItem = _func.FunctionName;
                InitializingEmpty = false;
            }
        }

        /// <summary>
        /// Lists the functions of the checked kind; the chosen function stays chosen where it is listed.
        /// </summary>
        private void rbtnKind_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked)
                return;
            var chosen = cbFunction.SelectedItem;
            var kind = new[] { rbtnIn, rbtnOut, rbtnQuery, rbtnFilter }.Select((r, i) => r.Checked ? Kinds[i] : null).FirstOrDefault(k => k != null);
            cbFunction.Items.Clear();
            cbFunction.Items.AddRange(_functions
                .Where(f => rbtnAll.Checked || (rbtnOther.Checked ? !Kinds.Contains(f.Item2) : f.Item2 == kind))
                .Select(f => (object)f.Item1).ToArray());
            cbFunction.SelectedItem = chosen;
        }

        /// <summary>
        /// Shows the panel of _func: the given or the shown one where it is the panel of that function (its fields
        /// copied into it), else a new one; fills the query area from _func.
        /// </summary>
        private UcFunction Activate(UcFunction panel = null)
        {
            panel = panel ?? _panel;
            if (panel == null || panel.GetFunc() != _func)
                panel = new UcFunction(_func);
            pnlFunction.Controls.Clear();
            pnlFunction.Controls.Add(panel);
            _panel = panel;
            tbQueryArea.Enabled = _func.IdxQueryArea != 1000;
            tbQueryArea.Text = tbQueryArea.Enabled ? _func.GetQueryArea() : "";
            return panel;
        }

        /// <summary>
        /// Copies the panel's fields and the query area into _func's arguments.
        /// </summary>
        private void SetupFromGui()
        {
            _panel.GetFunc();
            if (tbQueryArea.Enabled)
                _func.SetQueryArea(tbQueryArea.Text.Trim());
        }

        private void ActivateSolverenListLoad() => Activate();
        private void ActivateRepoListSave() => Activate();
        private void ActivateRepoHorizontal() => Activate();
        private void ActivateRepoFormat() => Activate();
        private void ActivateSolverenRowStore() => Activate();
        private void ActivateRepoHyperlink() => _ucSolverenHyperlink = Activate(_ucSolverenHyperlink);
        private void ActivateRepoVertical() => Activate();
        private void ActivateSolverenColumnReplaceLoad() => _ucSolverenColumnReplaceLoad = Activate(_ucSolverenColumnReplaceLoad);
        private void ActivateRepoVerticalSave() => Activate();
        private void ActivateRepoPivot() => Activate();
        private void ActivateRepoPivotSave() => Activate();
        private void ActivateSolverenMatrixMultiLoad() => Activate();
        private void ActivateRepoSingle() => Activate();
        private void ActivateRepoReport() => Activate();
        private void ActivateSolverenInputText() => Activate();
        private void ActivateSolverenInputCalendar() => Activate();
        private void ActivateSolverenInputFilter() => Activate();
        private void ActivateSolverenInputFilterMulti() => Activate();
        private void ActivateRepoErase() => Activate();
        private void ActivateSolverenFormatValue() => _ucSolverenFormatValue = Activate(_ucSolverenFormatValue);
        private void ActivateRepoHide() => Activate();
        private void ActivateRepoInRange() => _ucSolverenInRange = Activate(_ucSolverenInRange);
        private void ActivateRepoInDim() => _ucSolverenInPermission = Activate(_ucSolverenInPermission);
        private void ActivateRepoInQuery() => _ucSolverenInQuery = Activate(_ucSolverenInQuery);
        private void ActivateRepoSettings() => _ucSolverenPublish = Activate(_ucSolverenPublish);
        private void ActivateSolverenDrillDown() => Activate();
        private void ActivateRepoNow() => Activate();
        private void ActivateRepoUserName() => Activate();
        private void ActivateRepoLock() => Activate();
        private void ActivateSolverenVerify() => _ucSolverenVerify = Activate(_ucSolverenVerify);
        private void ActivateSolverenVerifyQuery() => _ucSolverenVerifyQuery = Activate(_ucSolverenVerifyQuery);
        private void ActivateSolverenListSummation() => _ucSolverenListSummation = Activate(_ucSolverenListSummation);
        private void ActivateSolverenInfoSet() => _ucSolverenInfoSet = Activate(_ucSolverenInfoSet);
        private void ActivateSolverenMatrixImport() => _ucSolverenMatrixImport = Activate(_ucSolverenMatrixImport);
        private void ActivateSolverenRowImport() => _ucSolverenRowImport = Activate(_ucSolverenRowImport);
        private void ActivateSolverenColumnImport() => _ucSolverenColumnImport = Activate(_ucSolverenColumnImport);
        private void ActivateSolverenRecordImport() => _ucSolverenRecordImport = Activate(_ucSolverenRecordImport);
        private void ActivateSolverenSingleRecordImport() => _ucSolverenSingleRecordImport = Activate(_ucSolverenSingleRecordImport);
        private void ActivateSolverenSinglePictureLoad() => _ucSolverenSinglePictureLoad = Activate(_ucSolverenSinglePictureLoad);
        private void ActivateSolverenSinglePictureStore() => _ucSolverenSinglePictureStore = Activate(_ucSolverenSinglePictureStore);
        private void ActivateSolverenSinglePictureDelete() => _ucSolverenSinglePictureDelete = Activate(_ucSolverenSinglePictureDelete);

        private void SetupRepoListFromGui() => SetupFromGui();
        private void SetupRepoListSaveFromGui() => SetupFromGui();
        private void SetupRepoHorizontalFromGui() => SetupFromGui();
        private void SetupRepoFormatFromGui() => SetupFromGui();
        private void SetupSolverenRowStoreFromGui() => SetupFromGui();
        private void SetupGuiFromRepoHyperlink() => Activate(_ucSolverenHyperlink);
        private void SetupRepoVerticalFromGui() => SetupFromGui();
        private void SetupSolverenColumnReplaceLoadFromGui() => SetupFromGui();
        private void SetupRepoVerticalSaveFromGui() => SetupFromGui();
        private void SetupRepoPivotFromGui() => SetupFromGui();
        private void SetupRepoPivotSaveFromGui() => SetupFromGui();
        private void SetupSolverenMatrixMultiLoadFromGui() => SetupFromGui();
        private void SetupRepoSingleFromGui() => SetupFromGui();
        private void SetupRepoReportFromGui() => SetupFromGui();
        private void SetupSolverenInputTextFromGui() => SetupFromGui();
        private void SetupSolverenInputCalendarFromGui() => SetupFromGui();
        private void SetupSolverenInputFilterFromGui() => SetupFromGui();
        private void SetupSolverenInputFilterMultiFromGui() => SetupFromGui();
        private void SetupRepoInRangeFromGui() => SetupFromGui();
        private void SetupRepoInDimFromGui() => SetupFromGui();
        private void SetupRepoInQueryFromGui() => SetupFromGui();
        private void SetupRepoSettingsFromGui() => SetupFromGui();
        private void SetupSolverenDrillDownFromGui() => SetupFromGui();
        private void SetupSolverenVerifyFromGui() => SetupFromGui();
        private void SetupSolverenVerifyQueryFromGui() => SetupFromGui();
        private void SetupSolverenListSummationFromGui() => SetupFromGui();
        private void SetupSolverenInfoSetFromGui() => SetupFromGui();
        private void SetupSolverenMatrixImportFromGui() => SetupFromGui();
        private void SetupSolverenRowImportFromGui() => SetupFromGui();
        private void SetupSolverenColumnImportFromGui() => SetupFromGui();
        private void SetupSolverenRecordImportFromGui() => SetupFromGui();
        private void SetupSolverenSingleRecordImportFromGui() => SetupFromGui();
        private void SetupSolverenSinglePictureLoadFromGui() => SetupFromGui();
        private void SetupSolverenSinglePictureStoreFromGui() => SetupFromGui();
        private void SetupSolverenSinglePictureDeleteFromGui() => SetupFromGui();

        /// <summary>
        /// Refuses a list that names no function of the wizard, and arguments that the chosen function's own check
        /// refuses; a refused choice is marked, and the reason shown.
        /// </summary>
        private void cbFunction_Validating(object sender, CancelEventArgs e)
        {
            _refusal = _func == null || _panel == null || cbFunction.Text != _func.FunctionName ? "Choose a function." : null;
            if (_refusal == null)
            {
                try
                {
                    _func.FunctionAddress = FuncCell.get_Address(false, false);
                    _func.CheckOfArguments = true;
                    _func.CheckArgumentList();
                }
                catch (Exception ex)
                {
                    _refusal = ex.Message;
                }
            }
            cbFunction.BackColor = _refusal == null ? Color.White : Color.LightPink;
            lblRefusal.Text = _refusal;
        }

        /// <summary>
        /// Writes the function into the cell and closes, unless the function is refused.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (_panel != null)
                SetupFromGui();
            ValidateFunctions();
            if (_refusal != null)
                return;
            FuncCell.Formula = _func.ToSolverenString();
            DialogResult = DialogResult.OK;
        }
    }
}
