using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantalio.Report.Security;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using NLog;
using NLog.Config;
using NLog.Targets;
using PelbeRo.Classes;
using PelbeRo.DataService;
using Excel = Microsoft.Office.Interop.Excel;

namespace PelbeRo
{
    /// <summary>
    /// The add-in object that Excel creates; Globals.PelbeRo and Globals.ThisAddIn both name it.
    /// </summary>
    public partial class ThisAddIn : AddInBase
    {
        internal Excel.Application Application;

        public string DataDirectory;
        public Settings Settings = new Settings();
        public List<SolverenConnection> Connections = new List<SolverenConnection>();
        public List<SolverenAdminConnection> AdminConnections = new List<SolverenAdminConnection>();
        // The login to SolverenSystem: the chosen system connection with the user, and that user; null when logged out.
        public SolverenAdminConnection AdminConnection;
        public SolverenDbUser DbUser;
        // Test Env.: every function runs on the fixed test connection (TraceInfo.TestNoData).
        public bool UseTestEnvironment;
        public List<SolverenHelp> HelpIndex = new List<SolverenHelp>();
        public SolverenSpreadSheetExcel SolverenSpreadSheet = new SolverenSpreadSheetExcel();

        protected override void Initialize()
        {
            base.Initialize();
            Application = HostApplication;
            Globals.ThisAddIn = this;
        }

        protected override void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
        }

        protected override IRibbonExtension[] CreateRibbonObjects()
        {
            return new IRibbonExtension[] { new LantaLioRibbon() };
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            SolverenCore.listSeparator = ",";
            SolverenCore.listSeparator_intern = ",";
            TraceInfo.traceInfoImp = new TraceInfoExcel();

            DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lantalio");
            Directory.CreateDirectory(DataDirectory);
            var logConfig = new LoggingConfiguration();
            logConfig.AddRule(LogLevel.Info, LogLevel.Fatal, new FileTarget("file") { FileName = Path.Combine(DataDirectory, "PelbeRo.log") });
            LogManager.Configuration = logConfig;

            SolverenSettingService.ReadOrCreateSettingsFromFileWithDecryption();
            new SolverenConnectionServiceExcel().ReadConnectionsFromFile();
            SolverenAdminConnectionService.ReadConnectionsFromFile();
            SolverenHelpService.ReadHelpFromFile();
            Application.WorkbookOpen += Lantalio.Report.Reporting.ReportingFunc.LoadOnOpen;
        }

        private CustomTaskPane _selectionsPane;

        /// <summary>
        /// Shows the Selections pane, filled anew from the active sheet, or hides it when it is shown.
        /// </summary>
        public void ToggleSelectionsPane()
        {
            if (_selectionsPane == null)
            {
                _selectionsPane = CustomTaskPanes.Add(new SelectionsPane(), "Selections");
            }
            if (!_selectionsPane.Visible)
            {
                ((SelectionsPane)_selectionsPane.Control).Fill(Application.ActiveSheet);
            }
            _selectionsPane.Visible = !_selectionsPane.Visible;
        }

        /// <summary>
        /// Whether the publish options are applied, so that the toggle takes them back next: its designed label,
        /// "Undo Pub.Opt.", starts so.
        /// </summary>
        private bool _publishOptionsDone = true;

        public void TogglePublishOptions()
        {
            SetPublishOptions(!_publishOptionsDone);
        }

        public void DoPublishOptions()
        {
            SetPublishOptions(true);
        }

        public void UndoPublishOptions()
        {
            SetPublishOptions(false);
        }

        /// <summary>
        /// Applies the SolverenPublish settings of the active sheet (hidden gridlines and headers, freeze panes,
        /// protection, collapsed groupings), or takes them back; the toggle's label then names what comes next.
        /// </summary>
        private void SetPublishOptions(bool apply)
        {
            Excel.Worksheet sheet = Application.ActiveSheet;
            SolverenPublish publish = Lantalio.Report.Reporting.ReportingFunc.PublishOf(sheet);
            if (publish == null)
            {
                throw new InvalidOperationException("The sheet " + sheet.Name + " has no SolverenPublish function.");
            }
            Excel.Window window = Application.ActiveWindow;
            if (publish.IsSet(publish.IdxHideGridlines))
            {
                window.DisplayGridlines = !apply;
            }
            if (publish.IsSet(publish.IdxHideHeaders))
            {
                window.DisplayHeadings = !apply;
            }
            if (publish.GetFreezePanes() != "")
            {
                Excel.Range cell = sheet.Range[publish.GetFreezePanes()];
                window.FreezePanes = false;
                window.SplitRow = apply ? cell.Row - 1 : 0;
                window.SplitColumn = apply ? cell.Column - 1 : 0;
                window.FreezePanes = apply;
            }
            if (publish.IsSet(publish.IdxProtectSheet))
            {
                if (apply)
                {
                    SolverenSpreadSheet.Protect("");
                }
                else
                {
                    sheet.Unprotect();
                }
            }
            if (publish.IsSet(publish.IdxCollapseGroupings))
            {
                sheet.Outline.ShowLevels(apply ? 1 : 8, apply ? 1 : 8);
            }
            _publishOptionsDone = apply;
            Globals.Ribbons.LantaLioRibbon.sbtnTogglePublishOptions.Label = apply ? "Undo Pub.Opt." : "Do Pub.Opt.";
        }

        public void changePassword()
        {
            SystemLogin.ChangePassword();
        }

        public void ChangeSystemDatabase()
        {
            using (var form = new SystemConnectionsForm())
            {
                form.ShowDialog(new LantaLioRibbon.ParentWnd());
            }
        }

        /// <summary>
        /// true goes to production, false to the test environment.
        /// </summary>
        public void GoProduction(bool toggle)
        {
            UseTestEnvironment = !toggle;
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
        internal static ThisAddIn PelbeRo => ThisAddIn;
        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory { get; } = new Microsoft.Office.Tools.Excel.ApplicationFactory();
        internal static ThisRibbonCollection Ribbons { get; } = new ThisRibbonCollection();
    }

    /// <summary>
    /// The add-in's ribbons by name.
    /// </summary>
    internal class ThisRibbonCollection
    {
        internal LantaLioRibbon LantaLioRibbon => Globals.ThisAddIn.Ribbons.OfType<LantaLioRibbon>().Single();
    }
}
