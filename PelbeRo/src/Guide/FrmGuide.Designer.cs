using System.Windows.Forms;

namespace PelbeRo.Guide
{
    public partial class FrmGuide
    {
        private void InitializeComponent()
        {
            this.grpKind = new GroupBox();
            this.rbtnAll = new RadioButton();
            this.rbtnIn = new RadioButton();
            this.rbtnOut = new RadioButton();
            this.rbtnQuery = new RadioButton();
            this.rbtnFilter = new RadioButton();
            this.rbtnOther = new RadioButton();
            this.lblFunction = new Label();
            this.cbFunction = new ComboBox();
            this.lblQueryArea = new Label();
            this.tbQueryArea = new TextBox();
            this.pnlFunction = new Panel();
            this.lblRefusal = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.grpKind.SuspendLayout();
            this.SuspendLayout();
            //
            // grpKind
            //
            this.grpKind.Controls.Add(this.rbtnAll);
            this.grpKind.Controls.Add(this.rbtnIn);
            this.grpKind.Controls.Add(this.rbtnOut);
            this.grpKind.Controls.Add(this.rbtnQuery);
            this.grpKind.Controls.Add(this.rbtnFilter);
            this.grpKind.Controls.Add(this.rbtnOther);
            this.grpKind.Location = new System.Drawing.Point(12, 6);
            this.grpKind.Name = "grpKind";
            this.grpKind.Size = new System.Drawing.Size(520, 46);
            this.grpKind.Text = "Functions";
            //
            // rbtnAll
            //
            this.rbtnAll.Checked = true;
            this.rbtnAll.Location = new System.Drawing.Point(8, 18);
            this.rbtnAll.Name = "rbtnAll";
            this.rbtnAll.Size = new System.Drawing.Size(50, 22);
            this.rbtnAll.Text = "All";
            this.rbtnAll.CheckedChanged += this.rbtnKind_CheckedChanged;
            //
            // rbtnIn
            //
            this.rbtnIn.Location = new System.Drawing.Point(60, 18);
            this.rbtnIn.Name = "rbtnIn";
            this.rbtnIn.Size = new System.Drawing.Size(90, 22);
            this.rbtnIn.Text = "In (store)";
            this.rbtnIn.CheckedChanged += this.rbtnKind_CheckedChanged;
            //
            // rbtnOut
            //
            this.rbtnOut.Location = new System.Drawing.Point(152, 18);
            this.rbtnOut.Name = "rbtnOut";
            this.rbtnOut.Size = new System.Drawing.Size(90, 22);
            this.rbtnOut.Text = "Out (load)";
            this.rbtnOut.CheckedChanged += this.rbtnKind_CheckedChanged;
            //
            // rbtnQuery
            //
            this.rbtnQuery.Location = new System.Drawing.Point(244, 18);
            this.rbtnQuery.Name = "rbtnQuery";
            this.rbtnQuery.Size = new System.Drawing.Size(64, 22);
            this.rbtnQuery.Text = "Query";
            this.rbtnQuery.CheckedChanged += this.rbtnKind_CheckedChanged;
            //
            // rbtnFilter
            //
            this.rbtnFilter.Location = new System.Drawing.Point(310, 18);
            this.rbtnFilter.Name = "rbtnFilter";
            this.rbtnFilter.Size = new System.Drawing.Size(130, 22);
            this.rbtnFilter.Text = "Filter (selection)";
            this.rbtnFilter.CheckedChanged += this.rbtnKind_CheckedChanged;
            //
            // rbtnOther
            //
            this.rbtnOther.Location = new System.Drawing.Point(442, 18);
            this.rbtnOther.Name = "rbtnOther";
            this.rbtnOther.Size = new System.Drawing.Size(70, 22);
            this.rbtnOther.Text = "Other";
            this.rbtnOther.CheckedChanged += this.rbtnKind_CheckedChanged;
            //
            // lblFunction
            //
            this.lblFunction.Location = new System.Drawing.Point(12, 64);
            this.lblFunction.Name = "lblFunction";
            this.lblFunction.Size = new System.Drawing.Size(150, 20);
            this.lblFunction.Text = "Function";
            //
            // cbFunction
            //
            this.cbFunction.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbFunction.Items.AddRange(new object[]
            {
                "SolverenListLoad", "SolverenListStore", "SolverenRowLoad", "SolverenFormatArea", "SolverenRowStore",
                "SolverenHyperlink", "SolverenColumnLoad", "SolverenColumnReplaceLoad", "SolverenColumnStore",
                "SolverenMatrixLoad", "SolverenMatrixStore", "SolverenMatrixMultiLoad", "SolverenSingleRecordLoad",
                "SolverenGroupedListLoad", "SolverenInputText", "SolverenInputCalendar", "SolverenInputFilter",
                "SolverenInputFilterMulti", "SolverenClearArea", "SolverenFormatValue", "SolverenHide", "SolverenInRange",
                "SolverenInPermission", "SolverenInQuery", "SolverenPublish", "SolverenDrillDown", "SolverenTimeStamp",
                "SolverenActiveUser", "SolverenProtect", "SolverenVerify", "SolverenVerifyQuery", "SolverenListSummation",
                "SolverenInfoSet", "SolverenMatrixImport", "SolverenRowImport", "SolverenColumnImport",
                "SolverenRecordImport", "SolverenSingleRecordImport", "SolverenSinglePictureLoad",
                "SolverenSinglePictureStore", "SolverenSinglePictureDelete"
            });
            this.cbFunction.Location = new System.Drawing.Point(172, 60);
            this.cbFunction.Name = "cbFunction";
            this.cbFunction.Size = new System.Drawing.Size(300, 24);
            this.cbFunction.SelectedIndexChanged += this.cbFunction_SelectedIndexChanged;
            this.cbFunction.Validating += this.cbFunction_Validating;
            //
            // lblQueryArea
            //
            this.lblQueryArea.Location = new System.Drawing.Point(12, 94);
            this.lblQueryArea.Name = "lblQueryArea";
            this.lblQueryArea.Size = new System.Drawing.Size(150, 20);
            this.lblQueryArea.Text = "QueryArea";
            //
            // tbQueryArea
            //
            this.tbQueryArea.Location = new System.Drawing.Point(172, 90);
            this.tbQueryArea.Name = "tbQueryArea";
            this.tbQueryArea.Size = new System.Drawing.Size(300, 24);
            //
            // pnlFunction
            //
            this.pnlFunction.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlFunction.Location = new System.Drawing.Point(9, 120);
            this.pnlFunction.Name = "pnlFunction";
            this.pnlFunction.Size = new System.Drawing.Size(526, 400);
            //
            // lblRefusal
            //
            this.lblRefusal.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblRefusal.ForeColor = System.Drawing.Color.Red;
            this.lblRefusal.Location = new System.Drawing.Point(12, 526);
            this.lblRefusal.Name = "lblRefusal";
            this.lblRefusal.Size = new System.Drawing.Size(350, 34);
            //
            // btnOK
            //
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(372, 530);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 26);
            this.btnOK.Text = "OK";
            this.btnOK.Click += this.btnOK_Click;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(457, 530);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 26);
            this.btnCancel.Text = "Cancel";
            //
            // FrmGuide
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(544, 566);
            this.Controls.Add(this.grpKind);
            this.Controls.Add(this.lblFunction);
            this.Controls.Add(this.cbFunction);
            this.Controls.Add(this.lblQueryArea);
            this.Controls.Add(this.tbQueryArea);
            this.Controls.Add(this.pnlFunction);
            this.Controls.Add(this.lblRefusal);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.Name = "FrmGuide";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Function Wizard";
            this.grpKind.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private GroupBox grpKind;
        private RadioButton rbtnAll;
        private RadioButton rbtnIn;
        private RadioButton rbtnOut;
        private RadioButton rbtnQuery;
        private RadioButton rbtnFilter;
        private RadioButton rbtnOther;
        private Label lblFunction;
        private ComboBox cbFunction;
        private Label lblQueryArea;
        private TextBox tbQueryArea;
        private Panel pnlFunction;
        private Label lblRefusal;
        private Button btnOK;
        private Button btnCancel;
    }
}
