/*
 * A leveled diagnostic log that writes prefixed lines to a Storage and rotates it when it grows
 * past the configured size. Every Message, Warning, Error and Exception overload funnels into the
 * virtual LogIt with a level and a severity. LogIt filters by Options.LogLevel, prefixes each
 * line, appends the entry, then shifts the storage and repeats the declaration that AddDeclaration
 * built. Failures inside logging are caught and routed to LoggingError. LoggingError raises
 * LoggingErrorOccured and, unless a handler marks the error handled, writes it to the event log up
 * to a configured count. Synchronized wraps a log so that LogIt calls are serialized.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Cyleno.Common
{
    public class VLog
    {
        #region VLog.SynchronizedVLog

        /// <summary>
        /// Shares the inner log's storage and options and serializes each LogIt call behind its own
        /// lock. The lock belongs to the wrapper instance, so two wrappers around the same log do
        /// not exclude each other. The inner log's logging errors are raised on the wrapper too.
        /// </summary>
        private class SynchronizedVLog : VLog
        {
            private VLog   m_innerLog;
            private object m_syncLocker = new object();

            public SynchronizedVLog(VLog log)
                :base(log.Storage, log.Options)
            {
                m_innerLog = log;
                log.LoggingErrorOccured += delegate(object sender, LoggingErrorEventArgs args) { OnLoggingErrorOccured(args); };
            }

            protected override void LogIt(LogLevels level, Severity sev, string text, string desc)
            {
                lock(m_syncLocker)
                {
                    // Delegating means the inner log's offsets, time format and declaration are
                    // used, not the wrapper's own.
                    m_innerLog.LogIt(level, sev, text, desc);
                }
            }
        }
        #endregion

        #region Public nested classes & structs
        /// <summary>
        /// Handlers receive this from LoggingError. Setting Handled suppresses the event log entry,
        /// and Text is what gets written there, so a handler may replace it.
        /// </summary>
        public class LoggingErrorEventArgs : EventArgs
        {
            public bool   Handled;
            public string Text;

            public LoggingErrorEventArgs(string text)
            {
                Text = text;
            }
        }
        #endregion

        #region Private fields
        LogOptions      m_options;
        /// <summary>
        /// Counts internal failures for the life of the instance; LoggingError compares it with the
        /// configured maximum.
        /// </summary>
        int             m_internalErrorsOccured;
        Storage         m_storage;
        /// <summary>
        /// Environment description written by AddDeclaration and repeated after each rotation; it
        /// stays empty until AddDeclaration runs.
        /// </summary>
        string          m_decl;
        string          m_timeFormat;
        string[]        m_offsets;
        #endregion

        #region Constructors
        public VLog(Storage storage)
            :this(storage, LogOptions.Defaults)
        {
        }

        public VLog(Storage storage, LogOptions options)
        {
            Init(storage, options);
        }

        /// <summary>
        /// Any failure here is reported through LoggingError instead of escaping the constructor.
        /// </summary>
        private void Init(Storage storage, LogOptions options)
        {
            try
            {
                m_storage = storage;
                m_options = options;

                m_decl = String.Empty;
                m_timeFormat = "dd.MM.yyyy HH:mm:ss";
                
                //Calc layout variables
                Array enums = Enum.GetValues(typeof(LogLevels));
                // The array is indexed by enum value, so level values must lie between 0 and the
                // member count. Each level gets two spaces per unit, so level 2 indents four
                // spaces.
                m_offsets = new string[enums.Length + 1];
                
                foreach (int value in enums)
                    m_offsets[value] = new string(' ', value * 2);
            }
            catch (Exception exc)
            {
                LoggingError("Failed to initialize log{0}{1}", Environment.NewLine, exc.ToString());
            }

        }
        #endregion

        #region Public properties

        public bool IsSynchronized
        {
            get
            {
                return this is SynchronizedVLog;
            }
        }

        public LogOptions Options
        {
            get
            {
                return m_options;
            }
        }

        public Storage Storage
        {
            get
            {
                return m_storage;
            }
        }

        public string TimeFormat
        {
            get
            {
                return m_timeFormat;
            }
            set
            {
                m_timeFormat = value;
            }
        }
        #endregion

        #region Events
        public event EventHandler<LoggingErrorEventArgs> LoggingErrorOccured;
        /// <summary>
        /// Raised synchronously from LoggingError, before it decides whether to write to the event
        /// log.
        /// </summary>
        protected void OnLoggingErrorOccured(LoggingErrorEventArgs args)
        {
            if (LoggingErrorOccured != null)
                LoggingErrorOccured(this, args);
        }
        #endregion

        #region Public methodes
        /// <summary>
        /// Stores the declaration, then writes a start marker and the declaration to storage. Call
        /// it before logging so that rotations have a declaration to repeat.
        /// </summary>
        public void AddDeclaration()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                BuildDeclaration(sb);

                m_decl = sb.ToString();

                m_storage.AppendLine("Starting new log");
                m_storage.AppendLine(m_decl);
            }
            catch (Exception exc)
            {
                LoggingError("Failed to add declaration{0}{1}", Environment.NewLine, exc.ToString());
            }
        }
        //Message
        public void Message(string text)
        {
            Message(text, null);
        }
        public void Message(string text, string desc)
        {
            Message(LogLevels.LowDetailed, text, desc);
        }
        public void Message(LogLevels level, string text)
        {
            Message(level, text, null);
        }
        public void Message(LogLevels level, string text, string desc)
        {
            this.LogIt(level, Severity.Message, text, desc);
        }
        //Warning
        public void Warning(string text)
        {
            Warning(text, null);
        }
        public void Warning(string text, string desc)
        {
            Warning(LogLevels.LowDetailed, text, desc);
        }
        public void Warning(LogLevels level, string text)
        {
            Warning(level, text, null);
        }
        public void Warning(LogLevels level, string text, string desc)
        {
            this.LogIt(level, Severity.Warning, text, desc);
        }
        //Error
        public void Error(string text)
        {
            Error(text, null);
        }
        public void Error(string text, string desc)
        {
            Error(LogLevels.LowDetailed, text, desc);
        }
        public void Error(LogLevels level, string text)
        {
            Error(level, text, null);
        }
        public void Error(LogLevels level, string text, string desc)
        {
            this.LogIt(level, Severity.Error, text, desc);
        }
        //Exception
        public void Exception(Exception exc)
        {
            Exception(exc, null);
        }
        public void Exception(Exception exc, string text)
        {
            Exception(LogLevels.LowDetailed, exc, text);
        }
        /// <summary>
        /// exc.ToString(), stack trace included, becomes the description; a null exc throws here,
        /// before LogIt's error handling.
        /// </summary>
        public void Exception(LogLevels level, Exception exc, string text)
        {
            this.LogIt(level, Severity.Error, text, exc.ToString());
        }

        /// <summary>
        /// Wrapping is idempotent: an already synchronized log is returned as is.
        /// </summary>
        public static VLog Synchronized(VLog log)
        {
            if (log == null)
                throw new ArgumentNullException("log");

            if (log is SynchronizedVLog)
                return log;

            return new SynchronizedVLog(log);
        }
        #endregion

        #region VLog Implementation
        /// <summary>
        /// Example: with LogsMaxSize 1000 and a 200-character declaration, rotation starts once the
        /// storage length exceeds 1202.
        /// </summary>
        bool IsShiftNeeded()
        {
            return m_storage.Length > Options.LogsMaxSize + m_decl.Length + 2;
        }
        #endregion

        #region Virtual methodes
        /// <summary>
        /// Spam to the log
        /// </summary>
        protected virtual void LogIt(LogLevels level, Severity sev, string text, string desc)
        {
            try
            {
                // An entry is written only when its level value is at or below the configured
                // LogLevel, so lower values pass more easily.
                if (level <= Options.LogLevel)
                {
                    string textToBeWritten = text + (desc == null ? string.Empty : Environment.NewLine + desc);
                    // Prefix shared by every line of the entry: time in brackets, thread id in
                    // angle brackets, severity left-aligned in seven characters (the width of
                    // 'Warning'), then the level indentation.
                    string linePrefix = string.Format("[{1}] <{2}> {3,-7}{4}",
                        Environment.NewLine, DateTime.Now.ToString(m_timeFormat), Thread.CurrentThread.ManagedThreadId,
                        SeverityToString(sev), m_offsets[(int)level]);

                    // Empty lines are dropped, so a description never produces bare prefixes; if
                    // nothing remains, the else branch appends an empty string.
                    string[] lines = textToBeWritten.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    //Try to optimize string allocations
                    if (lines.Length == 1)
                    {
                        m_storage.AppendLine(linePrefix + lines[0]);
                    }
                    else
                    {
                        // Multi-line entries are buffered and handed to storage in one Append,
                        // keeping their lines together.
                        StringBuilder sb = new StringBuilder();
                        foreach (string line in lines)
                        {
                            sb.Append(linePrefix);
                            sb.AppendLine(line);
                        }

                        m_storage.Append(sb.ToString());
                    }

                    // After the size check trips, a continuation marker is appended and Shift
                    // receives LogsMaxCount. A resume marker and the stored declaration follow.
                    if (IsShiftNeeded())
                    {
                        m_storage.AppendFormat("{0}{1}{0}", Environment.NewLine, "To be continue...");

                        m_storage.Shift(Options.LogsMaxCount);

                        m_storage.AppendLine("Continue previous log...");
                        m_storage.AppendLine(m_decl);
                    }
                }
            }
            catch (Exception exc)
            {
                // Storage failures are reported with the storage name, text, description and
                // severity instead of reaching the caller.
                LoggingError("Cannot write into storage {1}.{0} Text: {2}{0}Description: {3}{0}Severity: {4}{0}{5}",
                    Environment.NewLine, m_storage.FullName, text, desc, sev, exc.ToString());
            }
        }

        /// <summary>
        /// Unlisted severity values render as Unknown; an override changes the text in every
        /// prefix.
        /// </summary>
        protected virtual string SeverityToString(Severity sev)
        {
            switch (sev)
            {
                case Severity.Message:
                    return "Info";
                case Severity.Warning:
                    return "Warning";
                case Severity.Error:
                    return "Error";
            }
            return "Unknown";
        }


        /// <summary>
        /// Collects the user and interactivity, log level, OS, entry assembly location and
        /// versions, cultures, and each network interface with its unicast and gateway addresses.
        /// GetEntryAssembly returns null without a managed entry assembly, and the resulting
        /// exception is caught by AddDeclaration.
        /// </summary>
        protected virtual void BuildDeclaration(StringBuilder sb)
        {
            //Declare
            sb.AppendFormat("Log has been started by '{1}\\{2}' user ({3}){0}",
                Environment.NewLine,
                Environment.UserDomainName,
                Environment.UserName,
                Environment.UserInteractive ? "Interactive" : "Non-interactive");
            LogLevels level = Options.LogLevel;
            sb.AppendFormat("Logging level is {1} ({2}){0}", Environment.NewLine, (int)level, level.ToString());
            sb.AppendLine("OS: " + Environment.OSVersion.VersionString);
            Assembly module = Assembly.GetEntryAssembly();
            sb.AppendFormat("Module: {1}. File version: {2}, Assembly version: {3}{0}",
                Environment.NewLine, module.Location, FileVersionInfo.GetVersionInfo(module.Location).FileVersion, module.GetName().Version.ToString());
            sb.AppendFormat("Current culture: {1} (UI: {2}){0}", Environment.NewLine, CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                sb.AppendFormat("Network Interface, Name: {1}, Description: {2}, Interface Type: {3}, Operational Status: {4};{0}",
                    Environment.NewLine, ni.Name, ni.Description, ni.NetworkInterfaceType.ToString(), ni.OperationalStatus.ToString());
                IPInterfaceProperties ipif = ni.GetIPProperties();
                if (ipif.UnicastAddresses.Count > 0)
                {
                    sb.Append("\tUnicast IPAddresses:");
                    foreach (UnicastIPAddressInformation uipai in ipif.UnicastAddresses)
                        sb.AppendFormat(" {0};", uipai.Address.ToString());
                    sb.AppendLine();
                }

                if (ipif.GatewayAddresses.Count > 0)
                {
                    sb.Append("\tGateway IPAddresses:");
                    foreach (GatewayIPAddressInformation gipai in ipif.GatewayAddresses)
                        sb.AppendFormat(" {0};", gipai.Address.ToString());
                    sb.AppendLine();
                }
            }
        }
        #endregion

        #region Internals
        /// <summary>
        /// Uses string.Format, so any brace in text must be a placeholder or escaped.
        /// </summary>
        void LoggingError(string text, params object[] args)
        {
            LoggingError(string.Format(text, args));
        }

        void LoggingError(string text)
        {
            // The counter is raised before handlers run, so it includes errors they handle.
            m_internalErrorsOccured++;
            LoggingErrorEventArgs args = new LoggingErrorEventArgs(text);
            OnLoggingErrorOccured(args);

            // Example: with LoggingInternalErrorsMaxCount 3, the third failure is still written and
            // the fourth is not. Entries use source CylenoLog, event id 1 and type Error.
            if (!args.Handled && Options.LoggingInternalErrors && Options.LoggingInternalErrorsMaxCount >= m_internalErrorsOccured)
                EventLog.WriteEvent("CylenoLog", new EventInstance(1, 0, EventLogEntryType.Error), args.Text);
        }
        #endregion
    }
}
