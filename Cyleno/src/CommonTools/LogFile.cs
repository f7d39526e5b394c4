/*
 * Writes a timestamped text log shared through static state: _fileInfo names the current file and
 * logFailure limits Windows event log reports to one per run of failures. NewLog must be called
 * first, because until _fileInfo is set every append is silently skipped. NewLog rotates an
 * oversized file, creates the new one and writes a header describing the user, module, culture,
 * OS, CPUs, memory and network interfaces. Each append takes a machine-wide mutex named after the
 * file path, filters by logging level and writes one line. KeepNLogs separately prunes old log
 * files in a directory.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace CommonTools
{
	public class LogFile
	{
		public enum Severity
		{
			Info,
			Warning,
			Error
		}

		/// <summary>
		/// Set after the first failure is reported to the event log and cleared by the next
		/// successful write or NewLog, so repeated failures produce one event entry.
		/// </summary>
		public static bool logFailure = false;

		private static FileInfo _fileInfo;

        public static FileInfo Info
        {
            get { return _fileInfo; }
        }

        /// <summary>
        /// Deletes the file with the oldest last-write time, one at a time, until at most number
        /// files match the wildcard. The directory listing is re-read after each deletion. A number
        /// above 99 throws before anything is touched.
        /// </summary>
        public static void KeepNLogs(string dir, string wildcardForLog, string logFilename, int number)
        {
            if (number > 99)
            { //since we will have to rename all new generated files this render process slow. We using data model for names which limited by 99 max value
                throw new System.ArgumentException("Max number of logs supported is 99");
            }

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            string[] file_list = Directory.GetFiles(dir, wildcardForLog, SearchOption.TopDirectoryOnly);
            while (file_list.Length > number)
            { //remove only one oldest 
                DateTime oldest = DateTime.MaxValue;
                string nameOfDelete = string.Empty;
                foreach (string file in file_list)
                {
                    DateTime dt = Directory.GetLastWriteTime(file);
                    if (oldest > dt)
                    {
                        nameOfDelete = file;
                        oldest = dt;
                    }
                }
                File.Delete(nameOfDelete);
                file_list = Directory.GetFiles(dir, wildcardForLog, SearchOption.TopDirectoryOnly);
            }
        }

		public static void NewLog(string filePath)
		{
			NewLog(filePath, true);
		}

		public static void NewLog(string filePath, bool logDeclaration)
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(filePath));
				if (!di.Exists)
				{
					Directory.CreateDirectory(di.FullName);
				}

				if (File.Exists(filePath))
				{
                    FileInfo file = new FileInfo(filePath);
					// MaxLogSize is multiplied by 1024 before it is compared with the byte length.
					// For example, a value of 512 shifts the file once it passes 524288 bytes.
					if (file.Length > SOptions.Instance.MaxLogSize * 1024)
    				{
						CLogGeneration.ShiftGenerationSafe(filePath);
					}
				}

				_fileInfo = new FileInfo(filePath);
				// The mutex name is the full path with backslashes removed, so every process
				// writing the same file uses the same name.
				using (new MachineMutex("log", _fileInfo.FullName.Replace("\\", ""), true, 10))
				{
					lock (_fileInfo)
					{
						using (StreamWriter W = _fileInfo.AppendText())
						{
							// Writing an empty string through AppendText creates the file if it
							// does not exist yet, without changing an existing one.
							W.Write("");
						}
					}
				}
				logFailure = false;
				if (logDeclaration)
				{
					LogDeclarationNoThrow();
				}
			}
			catch (Exception e)
			{
				if (!logFailure)
				{
					EventLog.WriteEvent(
						"CylenoLog",
						new EventInstance(1, 0, EventLogEntryType.Error),
                        String.Format("Log file error: {0}", CCatcher.FormatMessage(e)));
					logFailure = true;
				}
			}
		}

		private static void LogDeclarationNoThrow()
		{
			try
			{
				LogDeclaration();
			}
			catch (Exception e)
			{
				CCatcher.Write(e);
			}
		}

		private static void LogDeclaration()
		{
			// Each header line goes through the public appenders and so obeys the same level
			// filter and format as any other entry.
			AppendToLog(String.Format("Log has been started by {0}\\{1} user ({2})", 
				System.Environment.UserDomainName,
				System.Environment.UserName,
				System.Environment.UserInteractive ? "Interactive" : "Non-interactive"), Severity.Info);

			AppendToLog(String.Format("Logging level is {0}",
				SOptions.Instance.Logginglevel));

			AppendToLog(String.Format("Module: {0} version: {1}",
				Assembly.GetEntryAssembly().Location,
				FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion));

			AppendToLog(String.Format("Current culture: {0} (UI: {1})",
				CultureInfo.CurrentCulture,
				CultureInfo.CurrentUICulture));

			AppendToLog(String.Format("OS: {0}", System.Environment.OSVersion.ToString()));

			foreach (CpuInfo info in EnvironmentEx.GetCpuInfo())
			{
				AppendToLog(1, "CPU: {0}", info.Name);
			}
				
			AppendToLog(1, "Memory: {0}",
				CHumanReadable.FormatSize(EnvironmentEx.GetPhysicalMemorySize()));

			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				string logLine = String.Format("Network: {0}, {1}, {2}, {3};",
					networkInterface.Name,
					networkInterface.Description,
					networkInterface.NetworkInterfaceType.ToString(),
					networkInterface.OperationalStatus.ToString());

				IPInterfaceProperties properties = networkInterface.GetIPProperties();
				if (properties.UnicastAddresses.Count > 0)
				{
					logLine += String.Format(" Unicast IPs:");
					foreach (var address in properties.UnicastAddresses)
					{
						logLine += String.Format(" {0};", address.Address.ToString());
					}
				}
				
				if (properties.GatewayAddresses.Count > 0)
				{
					logLine += String.Format(" Gateway IPs:");
					foreach (var address in properties.GatewayAddresses)
					{
						logLine += String.Format(" {0};", address.Address.ToString());
					}
				}

				AppendToLog(logLine);
			}
		}

		public static void ResetLogFile(string filePath)
		{
			// Only repoints the log at another path; unlike NewLog it neither creates, rotates nor
			// writes a header.
			_fileInfo = new FileInfo(filePath);
		}
		private LogFile()
		{
		}

		/// <summary>
		/// Passes just the text, so the private appender falls back to severity Info and level 1.
		/// </summary>
		public static void AppendToLog(string str)
		{
			AppendToLog((object)str);
		}

		public static void AppendToLog(string str, int level)
		{
			AppendToLog((object)str, (object)Severity.Info, (object)level);
		}
		public static void AppendToLog(string str, Severity severity)
		{
			AppendToLog((object)str, (object)severity, (object)1);
		}
		public static void AppendToLog(string str, int level, Severity severity)
		{
			AppendToLog((object)str, (object)severity, (object)level);
		}

		public static void AppendToLog(Severity severity, string format, params object[] args)
		{
			// The text is used literally when no arguments are given, so braces in a plain message
			// are never parsed as placeholders.
			format = (args == null || args.Length == 0) ? format : string.Format(format, args);

			AppendToLog(format, severity);
		}
		public static void AppendToLog(int level, string format, params object[] args)
		{
			format = (args == null || args.Length == 0) ? format : string.Format(format, args);

			AppendToLog(format, level);
		}
		public static void AppendToLog(int level, Severity severity, string format, params object[] args)
		{
			format = (args == null || args.Length == 0) ? format : string.Format(format, args);

			AppendToLog(format, level, severity);
		}

		/// <summary>
		/// Decodes a positional array of text, then optional severity and optional level. Missing
		/// entries default to Info and level 1.
		/// </summary>
		private static void AppendToLog(params object[] args)
		{
			try
			{
				if (_fileInfo == null)
				{
					return;
				}

				// data
				// 0: string str
				// 1: Severity severity
				// 2: int level
				using (new MachineMutex("log", _fileInfo.FullName.Replace("\\", ""), true, 10))
				{ // need threads synchronization but let it be
					string str = (string)args[0];
					Severity severity = Severity.Info;
					int level = 1;

					if (args.Length > 1)
					{
						severity = (Severity)args[1];
					}
					if (args.Length > 2)
					{
						level = (int)args[2];
					}

					// Entries whose level is above the configured Logginglevel are dropped; a
					// higher level means more detail is needed to be logged.
					if (level <= SOptions.Instance.Logginglevel)
					{
						// Recreates the file with a fresh header if it was deleted while the log
						// was in use.
						if (!File.Exists(_fileInfo.FullName))
						{
							NewLog(_fileInfo.FullName);
						}

						using (StreamWriter W = _fileInfo.AppendText())
						{
							// Produces lines like "[dd.MM.yyyy HH:mm:ss] <07> Info  text": thread
							// ID 7 is padded to two digits and level 1 indents by two spaces. LF
							// in the text becomes a literal \n and CR is removed, so every entry
							// stays on one line.
							W.Write(String.Format("[{0}] <{1:D2}> {2}{3}{4}\r\n",
								DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"),
								Thread.CurrentThread.ManagedThreadId,
								severity.ToString(),
								new string(' ', level * 2),
								str.Replace("\n", "\\n").Replace("\r", "")));
						}
					}
				}
				logFailure = false;
			}
			catch (Exception e)
			{
				if (!logFailure)
				{
					EventLog.WriteEvent(
						"CylenoLog",
						new EventInstance(1, 0, EventLogEntryType.Error),
						String.Format("Cannot write into log file: {0}", CCatcher.FormatMessage(e)));
					logFailure = true;
				}
			}
		}
    }
}
