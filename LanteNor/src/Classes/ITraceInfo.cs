namespace LanteNor.Classes
{
    /// <summary>
    /// What the host gives TraceInfo: status bar, message box, file log, the current user and the
    /// trace log in the system database.
    /// </summary>
    public interface ITraceInfo
    {
        void Log2File(string logMessage);
        void StatusBar(string s);
        void MessageBoxShow(string text, string caption, string buttons);
        string GetEosUserVariable();
        string GetEosUserVariableReal();
        SolverenConnection SolverenAdminConnection_Connection();
        bool GetSendTraceInfoRunningToDatabase();
        bool GetSendTraceInfoDataToDatabase();
        bool GetSendTraceInfoDebugToDatabase();
        void SetTraceLog(string uspName, string userName, string description);
        void FlushLogToDatabase(string log, string tableName);
        string GetProductName();
        bool TestNoData();
    }
}
