using System;
using System.Collections.Generic;
using System.IO;
using LanteNor.Classes;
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
        public SolverenAdminConnection AdminConnection;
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

        public void TogglePublishOptions()
        {
            throw new NotImplementedException("Publish options are not implemented yet.");
        }

        public void DoPublishOptions()
        {
            throw new NotImplementedException("Publish options are not implemented yet.");
        }

        public void UndoPublishOptions()
        {
            throw new NotImplementedException("Publish options are not implemented yet.");
        }

        public void changePassword()
        {
            throw new NotImplementedException("Change password is not implemented yet.");
        }

        public void ChangeSystemDatabase()
        {
            throw new NotImplementedException("System database connections are not implemented yet.");
        }

        public void GoProduction(bool toggle)
        {
            throw new NotImplementedException("The test environment switch is not implemented yet.");
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
        internal static ThisAddIn PelbeRo => ThisAddIn;
        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory { get; } = new Microsoft.Office.Tools.Excel.ApplicationFactory();
    }
}
