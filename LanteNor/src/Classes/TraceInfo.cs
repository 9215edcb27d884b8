/*
 * Collects trace output in memory and fans log messages out to NLog, to three trace sources and,
 * through traceInfoImp, to the database and the host's user interface. StringTraceListener appends
 * all it is given to a StringBuilder; the static constructor of TraceInfo ties each of the three
 * sources to its own listener and a switch. ClearTraceInfo flushes the running and data buffers to
 * the database when enabled and empties them. traceInfoImp must be set before any member that
 * calls it without a null check.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using NLog;

namespace LanteNor.Classes
{
    /// <summary>
    /// The base class routes trace events through Write and WriteLine, so the header, the message
    /// and the DateTime footer chosen by TraceOutputOptions all end up in the buffer.
    /// </summary>
    public class StringTraceListener : TraceListener
    {
        private readonly StringBuilder sb;

        public StringTraceListener()
        {
            sb = new StringBuilder();
        }

        /// <summary>
        /// Trace returns a new string of the buffer as it stands at the time of the call.
        /// </summary>
        public string Trace => sb.ToString();

        public override void Write(string message)
        {
            sb.Append(message);
        }

        public override void WriteLine(string message)
        {
            sb.Append(message + Environment.NewLine);
        }

        public void clear()
        {
            sb.Clear();
        }
    }

    /// <summary>
    /// Static front for logging: every message goes to NLog, and some also go to in-memory trace
    /// sources and the database through traceInfoImp. The sources are written with TraceEvent, as Mono's
    /// TraceInformation writes nothing.
    /// </summary>
    public static class TraceInfo
    {
        /// <summary>
        /// stlUser receives TsRunning, stlSuperUser TsData and stlDeveloper TsDebug; since running
        /// messages also go to TsData, stlSuperUser holds both running and data output.
        /// </summary>
        public static StringTraceListener stlUser;
        public static StringTraceListener stlSuperUser;
        public static StringTraceListener stlDeveloper;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly TraceSource TsRunning;
        private static readonly TraceSource TsData;
        private static readonly TraceSource TsDebug;
        public static SourceSwitch ssRunning;
        public static SourceSwitch ssData;
        public static SourceSwitch ssDebug;

        // Implementation of interface
        public static ITraceInfo traceInfoImp;

        static TraceInfo()
        {
            stlUser = new StringTraceListener();
            stlSuperUser = new StringTraceListener();
            stlDeveloper = new StringTraceListener();

            TsRunning = new TraceSource("RunningSource");
            TsData = new TraceSource("DataSource");
            TsDebug = new TraceSource("DebugSource");

            // Each switch starts at Verbose, so the Information events written here pass until a
            // caller lowers one of the public switches.
            ssRunning = new SourceSwitch("SourceSwitchRunning", SourceLevels.Verbose.ToString());
            ssData = new SourceSwitch("SourceSwitchData", SourceLevels.Verbose.ToString());
            ssDebug = new SourceSwitch("SourceSwitchDebug", SourceLevels.Verbose.ToString());

            stlUser.TraceOutputOptions = TraceOptions.DateTime;
            stlSuperUser.TraceOutputOptions = TraceOptions.DateTime;
            stlDeveloper.TraceOutputOptions = TraceOptions.DateTime;

            TsRunning.Listeners.Add(stlUser);
            TsData.Listeners.Add(stlSuperUser);
            TsDebug.Listeners.Add(stlDeveloper);

            TsRunning.Switch = ssRunning;
            TsData.Switch = ssData;
            TsDebug.Switch = ssDebug;
        }

       
        /// <summary>
        /// This method and the other plain forwarders below call traceInfoImp directly and throw
        /// NullReferenceException while it is unset.
        /// </summary>
        public static void Log2File(string logMessage)
        {
            traceInfoImp.Log2File(logMessage);
        }

        public static void StatusBar(string s)
        {
            traceInfoImp.StatusBar(s);
        }

        public static void MessageBoxShow(string text, string caption, string buttons)
        {
            traceInfoImp.MessageBoxShow(text, caption, buttons);
        }

        public static string GetEosUserVariable()
        {
            return traceInfoImp.GetEosUserVariable();
        }

        public static string GetEosUserVariableReal()
        {
            return traceInfoImp.GetEosUserVariableReal();
        }

        public static SolverenConnection SolverenAdminConnection_Connection()
        {
            return traceInfoImp.SolverenAdminConnection_Connection();
        }

        //Debug
        public static void DebugTraceInfo(string s)
		{
			// This overload logs to NLog at both Info and Debug, while the three-argument one logs
			// at Info only.
			Log.Log(LogLevel.Info, s);
            Log.Log(LogLevel.Debug, s);
            TsDebug.TraceEvent(TraceEventType.Information, 0, s);
            // The null-conditional call keeps debug tracing working before traceInfoImp is set;
            // the database write needs the implementation's debug flag to return true.
            if (traceInfoImp?.GetSendTraceInfoDebugToDatabase() == true)
            {
                traceInfoImp.SetTraceLog("SOLVEREN_uspSetTraceLogDebug", traceInfoImp.GetEosUserVariableReal(), s);
            }
        }

        public static void DebugTraceInfo(string functionName, string functionAddress, string message)
        {
            // The message is prefixed with the address in parentheses and the function name, for
            // example (B2) F, followed by a newline and the message.
            string s = "(" + functionAddress + ") " + functionName + Environment.NewLine + message;
			Log.Log(LogLevel.Info, s);
			TsDebug.TraceEvent(TraceEventType.Information, 0, s);
			if (traceInfoImp?.GetSendTraceInfoDebugToDatabase() == true)
			{
				traceInfoImp.SetTraceLog("SOLVEREN_uspSetTraceLogDebug", traceInfoImp.GetEosUserVariableReal(), s);
			}
        }

        // Running
        public static void RunningTraceInfo(string s)
		{
			Log.Log(LogLevel.Info, s);
            TsRunning.TraceEvent(TraceEventType.Information, 0, s);
            TsData.TraceEvent(TraceEventType.Information, 0, s);
        }

        public static void RunningTraceInfo(string functionName, string functionAddress, string message)
        {
            string s = "(" + functionAddress + ") " + functionName + Environment.NewLine + message;
			Log.Log(LogLevel.Info, s);
			TsRunning.TraceEvent(TraceEventType.Information, 0, s);
            TsData.TraceEvent(TraceEventType.Information, 0, s);
        }

        // Data
        public static void DataTraceInfo(string s, bool useTrace = true)
		{
			Log.Log(LogLevel.Info, s);
			// With useTrace false the message reaches NLog only and stays out of the data buffer.
			if (!useTrace)
			{
				return;
			}
			TsData.TraceEvent(TraceEventType.Information, 0, s);
        }

        public static void DataTraceInfo(string functionName, string functionAddress, string message)
        {
            string s = "(" + functionAddress + ") " + functionName + Environment.NewLine + message;
			Log.Log(LogLevel.Info, s);
			TsData.TraceEvent(TraceEventType.Information, 0, s);
        }

        /// <summary>
        /// Buffers are flushed only when non-empty and their database flag is on, yet the user and
        /// superuser buffers are both cleared either way; the developer buffer survives unless
        /// clearDeveloper is true. Unlike the debug methods, this needs traceInfoImp to be set.
        /// </summary>
        public static void ClearTraceInfo(bool clearDeveloper = false)
        {
            if ((traceInfoImp.GetSendTraceInfoRunningToDatabase()) && (stlUser.Trace.Length > 0))
            {
                traceInfoImp.FlushLogToDatabase(stlUser.Trace, "SOLVEREN_TraceLogRunning");
            }
            if ((traceInfoImp.GetSendTraceInfoDataToDatabase()) && (stlSuperUser.Trace.Length > 0))
            {
                traceInfoImp.FlushLogToDatabase(stlSuperUser.Trace, "SOLVEREN_TraceLogData");
            }
            stlUser.clear();
            stlSuperUser.clear();
            if (clearDeveloper)
            {
                stlDeveloper.clear();
            }
        }

        public static string GetProductName()
        {
            return traceInfoImp.GetProductName();
        }

        public static bool TestNoData()
        {
            return traceInfoImp.TestNoData();
        }
    }
}
