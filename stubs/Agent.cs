/*
 * Stand-in for the backup agent, a program that runs on other machines and can't be had here.
 * The protocols are named for the agent factories; BackupClient works on one host's files,
 * kept in its folder under StubHosts.Root, and reads backup files (.vbk, .vrb) on a second host
 * (or the same), which here are zip archives holding one folder per VM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Stubs;

namespace AgentProvider
{
    public class AgentClientProtocol
    {
        /// <summary>
        /// Statistics of a backup file: sizes in bytes, ratios in percent.
        /// </summary>
        public class StatInfo
        {
            public long FileSize;
            public long DataSize;
            public int DedupRatio;
            public int CompressRatio;
        }
    }

    public class AgentServerProtocol
    {
    }

    public class WinRcmdProtocol
    {
    }

    /// <summary>
    /// One entry of a backup file, named " <VM folder>\<file>".
    /// </summary>
    public class BackupFileInfo
    {
        public readonly string Name;
        public readonly long Size;

        public BackupFileInfo(string name, long size)
        {
            Name = name;
            Size = size;
        }
    }

    public class BackupClient : IDisposable
    {
        private string _hostName;
        private string _backupHostName;

        public BackupClient(string hostName, string backupHostName)
        {
            _hostName = hostName;
            _backupHostName = backupHostName;
        }

        private string LocalPath(string hostPath)
        {
            return StubHosts.LocalPath(_hostName, hostPath);
        }

        private ZipArchive OpenBackup(string backupFile)
        {
            return ZipFile.OpenRead(StubHosts.LocalPath(_backupHostName, backupFile));
        }

        /// <summary>
        /// The entry of fileName in the VM folder insideDir; with no insideDir, the first entry of
        /// that file name in any folder.
        /// </summary>
        private static ZipArchiveEntry FindEntry(ZipArchive archive, string insideDir, string fileName)
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string name = entry.FullName.Replace('\\', '/');
                if (string.IsNullOrEmpty(insideDir) ? entry.Name == fileName
                    : name == insideDir.Replace('\\', '/').Trim('/') + "/" + fileName)
                {
                    return entry;
                }
            }
            throw new FileNotFoundException("No \"" + fileName + "\" in \"" + insideDir + "\" of the backup file");
        }

        /// <summary>
        /// Reads a file inside the backup file as text.
        /// </summary>
        public string Tar2Text(string backupFile, string insideDir, string fileName)
        {
            using (ZipArchive archive = OpenBackup(backupFile))
            using (StreamReader reader = new StreamReader(FindEntry(archive, insideDir, fileName).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Extracts a file of the backup file to targetPath on the host. The stand-in keeps the
        /// host's own file modes, so mode is not applied.
        /// </summary>
        public void RestoreLocalFile(string backupFile, string insideDir, string fileName, string targetPath, string mode)
        {
            using (ZipArchive archive = OpenBackup(backupFile))
            {
                FindEntry(archive, insideDir, fileName).ExtractToFile(LocalPath(targetPath), true);
            }
        }

        /// <summary>
        /// Reads a host file as text; a file larger than maxSize bytes is refused.
        /// </summary>
        public string File2Text(string path, int maxSize)
        {
            string local = LocalPath(path);
            if (new FileInfo(local).Length > maxSize)
            {
                throw new IOException("File \"" + path + "\" is larger than " + maxSize + " bytes");
            }
            return File.ReadAllText(local);
        }

        public void Text2File(string path, string text)
        {
            File.WriteAllText(LocalPath(path), text);
        }

        /// <summary>
        /// The format version of the backup file, a number kept in its entry "version".
        /// </summary>
        public int GetVersion(string backupFile)
        {
            return int.Parse(Tar2Text(backupFile, "", "version").Trim());
        }

        /// <summary>
        /// The files inside the backup file.
        /// </summary>
        public List<BackupFileInfo> GetFileDirectory(string backupFile)
        {
            List<BackupFileInfo> result = new List<BackupFileInfo>();
            using (ZipArchive archive = OpenBackup(backupFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.Name.Length > 0)
                    {
                        result.Add(new BackupFileInfo(" " + entry.FullName.Replace('/', '\\'), entry.Length));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sizes of the backup file and of the data it holds; the archive shares no blocks
        /// between files, so nothing is deduplicated (100 %).
        /// </summary>
        public AgentClientProtocol.StatInfo GetStats(string backupFile)
        {
            AgentClientProtocol.StatInfo stats = new AgentClientProtocol.StatInfo();
            stats.FileSize = new FileInfo(StubHosts.LocalPath(_backupHostName, backupFile)).Length;
            long compressed = 0;
            using (ZipArchive archive = OpenBackup(backupFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    stats.DataSize += entry.Length;
                    compressed += entry.CompressedLength;
                }
            }
            stats.DedupRatio = 100;
            stats.CompressRatio = stats.DataSize == 0 ? 100 : (int)(compressed * 100 / stats.DataSize);
            return stats;
        }

        public void Dispose()
        {
        }
    }
}
