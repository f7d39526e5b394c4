/*
 * Checks two loggers. The static LogFile writes a header, filters lines by level, and shifts a
 * grown log to a numbered file. VLog writes through a FileStorage, rotates past its size limit,
 * repeats its declaration in each new file, and reports write failures through an event. Each test
 * works in a new temporary folder of its own.
 */
using System;
using System.IO;
using CommonTools;
using Cyleno.Common;
using Xunit;

namespace Tests.Cyleno
{
    public class LogTests
    {
        /// <summary>
        /// A GUID in the name gives each test a folder that no other run shares.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LogFileWritesHeaderFiltersLevelsAndRotatesPastMaxLogSize()
        {
            string dir = NewFolder();
            string path = Path.Combine(dir, "app.log");
            // NewLog starts the file with a header that names the logging level, 1 here, and gives
            // memory figures.
            LogFile.NewLog(path);
            LogFile.AppendToLog(LogFile.Severity.Warning, "disk {0}", "full");
            // Level 1 is within the logging level, so this line is written with its braces
            // untouched. Level 2 is above the logging level and is dropped.
            LogFile.AppendToLog("kept {braces}", 1);
            LogFile.AppendToLog("dropped", 2);
            string text = File.ReadAllText(path);
            Assert.Contains("Log has been started by", text);
            Assert.Contains("Logging level is 1", text);
            Assert.Contains("Memory: ", text);
            Assert.Contains("> Warning  disk full\r\n", text);
            Assert.Contains("> Info  kept {braces}", text);
            Assert.DoesNotContain("dropped", text);

            // Past MaxLogSize (10240 KB by default) the next NewLog shifts the log to app.01.log.
            LogFile.AppendToLog(new string('x', 10240 * 1024));
            // With false, the new log is left empty with no header. The shifted file keeps the old
            // header, the earlier lines and the long x line.
            LogFile.NewLog(path, false);
            string shifted = File.ReadAllText(Path.Combine(dir, "app.01.log"));
            Assert.True(shifted.StartsWith(text) && shifted.EndsWith("xx\r\n"));
            Assert.Equal(0, new FileInfo(path).Length);

            // Keeping one log of the app*.log pattern deletes the extra file and leaves a single
            // file in the folder.
            LogFile.KeepNLogs(dir, "app*.log", path, 1);
            Assert.Single(Directory.GetFiles(dir));
            Assert.Throws<ArgumentException>(() => LogFile.KeepNLogs(dir, "*", path, 100));
        }

        /// <summary>
        /// Throws on every append, so any VLog over it fails to write and must raise its error
        /// event.
        /// </summary>
        private class FailingStorage : FileStorage
        {
            public FailingStorage(string fileName) : base(fileName) { }

            public override void Append(string text)
            {
                throw new IOException("disk gone");
            }
        }

        [Fact]
        public void VLogRotatesPastLogsMaxSizeAndRepeatsTheDeclaration()
        {
            string dir = NewFolder();
            FileStorage storage = new FileStorage(Path.Combine(dir, "v.log"));
            LogOptions options = LogOptions.Defaults;
            options.LogLevel = LogLevels.MediumDetailed;
            // Each 400-character error below goes past a LogsMaxSize of 300, so each one rotates
            // the log.
            options.LogsMaxSize = 300;
            options.LogsMaxCount = 1;
            VLog inner = new VLog(storage, options);
            // AddDeclaration makes the log open with the "Log has been started by" header, which
            // is written again after each rotation.
            inner.AddDeclaration();
            // Synchronized returns a wrapper over the inner log, and all writes below go through
            // the wrapper.
            VLog log = VLog.Synchronized(inner);
            Assert.True(log.IsSynchronized);
            // HighDetailed is more detailed than the MediumDetailed level set above, so this
            // message is dropped.
            log.Message(LogLevels.HighDetailed, "too detailed");
            log.Warning(LogLevels.MediumDetailed, "first", "line one" + Environment.NewLine + "line two");
            // The file starts with a byte order mark, which is trimmed before comparing.
            string first = File.ReadAllText(storage.FullName).TrimStart('\uFEFF');
            Assert.StartsWith("Starting new log" + Environment.NewLine + "Log has been started by", first);
            Assert.DoesNotContain("too detailed", first);
            // Each line of a multi-line text gets its own Warning prefix.
            Assert.Contains("> Warning    line two", first);

            for (int i = 0; i < 2; i++)
            {
                log.Error(new string('e', 400));
            }
            // Two rotations with LogsMaxCount 1 keep the log and one older generation.
            string[] names = Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName);
            Array.Sort(names, StringComparer.Ordinal);
            Assert.Equal(new[] { "v.01.log", "v.log" }, names);
            // The rotated file closes with a continuation note. The new file opens with one and
            // then repeats the declaration.
            Assert.EndsWith("To be continue..." + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "v.01.log")));
            Assert.StartsWith("Continue previous log..." + Environment.NewLine + "Log has been started by", File.ReadAllText(storage.FullName).TrimStart('\uFEFF'));

            VLog failing = new VLog(new FailingStorage(Path.Combine(dir, "f.log")));
            string reported = null;
            // The handler receives the failure as text that holds both the lost message and the
            // IOException's message.
            failing.LoggingErrorOccured += (s, e) => { reported = e.Text; e.Handled = true; };
            failing.Message("lost");
            Assert.Contains("Text: lost", reported);
            Assert.Contains("disk gone", reported);
        }
    }
}
