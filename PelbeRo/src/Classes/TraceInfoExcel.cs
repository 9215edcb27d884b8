using System;
using System.Windows.Forms;
using LanteNor.Classes;
using NLog;
using PelbeRo.DataService;

namespace PelbeRo.Classes
{
    /// <summary>
    /// The add-in's side of TraceInfo: Excel's status bar and message boxes, the NLog file log,
    /// the current user and the trace log in the system database.
    /// </summary>
    public class TraceInfoExcel : ITraceInfo
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public void Log2File(string logMessage)
        {
            Log.Info(logMessage);
        }

        public void StatusBar(string s)
        {
            Globals.PelbeRo.Application.StatusBar = s;
        }

        /// <summary>
        /// buttons names a MessageBoxButtons value, such as "OK" or "YesNo"; anything else shows OK.
        /// </summary>
        public void MessageBoxShow(string text, string caption, string buttons)
        {
            MessageBoxButtons messageBoxButtons;
            if (!Enum.TryParse(buttons, true, out messageBoxButtons))
            {
                messageBoxButtons = MessageBoxButtons.OK;
            }
            MessageBox.Show(new LantaLioRibbon.ParentWnd(), text, caption, messageBoxButtons);
        }

        /// <summary>
        /// The user logged in to the system database, else the Windows user of the settings.
        /// </summary>
        public string GetEosUserVariable()
        {
            return GetEosUserVariableReal();
        }

        public string GetEosUserVariableReal()
        {
            return Globals.PelbeRo.AdminConnection?.Username ?? Globals.PelbeRo.Settings.CurrentUser;
        }

        public SolverenConnection SolverenAdminConnection_Connection()
        {
            return Globals.PelbeRo.AdminConnection?.Connection;
        }

        // Sending the trace to the system database is switched on by the level bits of the
        // logged-in user's settings.
        public bool GetSendTraceInfoRunningToDatabase() => Globals.PelbeRo.DbUser?.SendTraceInfoRunningToDatabaseEwr() == true;

        public bool GetSendTraceInfoDataToDatabase() => Globals.PelbeRo.DbUser?.SendTraceInfoDataToDatabaseEwr() == true;

        public bool GetSendTraceInfoDebugToDatabase() => Globals.PelbeRo.DbUser?.SendTraceInfoDebugToDatabaseEwr() == true;

        public void SetTraceLog(string uspName, string userName, string description)
        {
            TraceLogService.SetTraceLog(uspName, userName, description);
        }

        public void FlushLogToDatabase(string log, string tableName)
        {
            var dt = TraceLogService.CreateDtBulk(tableName);
            TraceLogService.AddRowsToDtBulk(dt, GetEosUserVariableReal(), log, GetProductName(), 0);
            TraceLogService.BulkCopyDt(dt);
        }

        public string GetProductName()
        {
            return "Lantalio Report";
        }

        public bool TestNoData()
        {
            return Globals.PelbeRo.UseTestEnvironment;
        }
    }
}
