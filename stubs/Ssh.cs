/*
 * Stand-in for the ESX host reached over SSH and its file system, which can't be had here.
 * CSshConnection names a host and accepts any credentials; ESXFileInfo and ESXDirectoryInfo
 * do the real work on that host's files, kept in its folder under StubHosts.Root, so
 * /vmfs/volumes/ds1/vm/a.vmx on host esx1 is <root>/esx1/vmfs/volumes/ds1/vm/a.vmx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CylenoSSH;
using Stubs;

namespace CylenoSSH
{
    [Serializable()]
    public class CSshConnection
    {
        private string _hostName;

        public CSshConnection(string hostName, int port, string user, string password,
            bool elevateRoot, string rootPassword, bool autoSudo)
        {
            _hostName = hostName;
        }

        public string HostName
        {
            get { return _hostName; }
        }

        /// <summary>
        /// The local path that serves a path of this host.
        /// </summary>
        public string LocalPath(string hostPath)
        {
            return StubHosts.LocalPath(_hostName, hostPath);
        }
    }

    public static class FileManager
    {
        public static void Delete(CSshConnection connection, string fullName)
        {
            File.Delete(connection.LocalPath(fullName));
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        /// <summary>
        /// Sets the access mode of a host file, as chmod on the host does.
        /// </summary>
        public static void Chmod(CSshConnection connection, string fullName, int mode)
        {
            if (chmod(connection.LocalPath(fullName), mode) != 0)
            {
                throw new IOException("Cannot change the mode of \"" + fullName + "\", error " + Marshal.GetLastWin32Error());
            }
        }
    }
}

namespace Cyleno.ESX.IO
{
    [Serializable()]
    public abstract class ESXFileSystemInfo
    {
        protected CSshConnection _connection;
        protected string _fullName;

        protected ESXFileSystemInfo(CSshConnection connection, string fullName)
        {
            _connection = connection;
            // Host paths use "/" and carry no trailing slash, the root being "/".
            _fullName = "/" + fullName.Replace('\\', '/').Trim('/');
        }

        protected string LocalPath
        {
            get { return _connection.LocalPath(_fullName); }
        }

        protected string ParentPath
        {
            get { return _fullName.Substring(0, _fullName.LastIndexOf('/') + 1); }
        }

        public CSshConnection GetParentConnection()
        {
            return _connection;
        }

        public string Name
        {
            get { return _fullName.Substring(_fullName.LastIndexOf('/') + 1); }
        }

        public string FullName
        {
            get { return _fullName; }
        }

        public abstract DateTime Changed { get; }

        public abstract void Rename(string newFullName);
    }

    [Serializable()]
    public class ESXFileInfo : ESXFileSystemInfo
    {
        public ESXFileInfo(CSshConnection connection, string fullName)
            : base(connection, fullName)
        {
        }

        public override DateTime Changed
        {
            get { return File.GetLastWriteTime(LocalPath); }
        }

        public long Size
        {
            get { return new FileInfo(LocalPath).Length; }
        }

        public ESXDirectoryInfo GetDirectory()
        {
            return new ESXDirectoryInfo(_connection, ParentPath);
        }

        public override void Rename(string newFullName)
        {
            File.Move(LocalPath, _connection.LocalPath(newFullName));
        }
    }

    [Serializable()]
    public class ESXDirectoryInfo : ESXFileSystemInfo
    {
        public ESXDirectoryInfo(CSshConnection connection, string fullName)
            : base(connection, fullName)
        {
        }

        public bool IsRootDirectory
        {
            get { return _fullName == "/"; }
        }

        public override DateTime Changed
        {
            get { return Directory.GetLastWriteTime(LocalPath); }
        }

        /// <summary>
        /// The parent folder; the root has none and gives null.
        /// </summary>
        public ESXDirectoryInfo GetParent()
        {
            return IsRootDirectory ? null : new ESXDirectoryInfo(_connection, ParentPath);
        }

        private string Combine(string name)
        {
            return _fullName.TrimEnd('/') + "/" + name;
        }

        public List<ESXDirectoryInfo> GetDirectories()
        {
            List<ESXDirectoryInfo> result = new List<ESXDirectoryInfo>();
            foreach (string dir in Directory.GetDirectories(LocalPath))
            {
                result.Add(new ESXDirectoryInfo(_connection, Combine(Path.GetFileName(dir))));
            }
            return result;
        }

        public List<ESXFileInfo> GetFiles()
        {
            List<ESXFileInfo> result = new List<ESXFileInfo>();
            foreach (string file in Directory.GetFiles(LocalPath))
            {
                result.Add(new ESXFileInfo(_connection, Combine(Path.GetFileName(file))));
            }
            return result;
        }

        public List<ESXFileSystemInfo> GetFileSystemItems()
        {
            List<ESXFileSystemInfo> result = new List<ESXFileSystemInfo>();
            foreach (ESXDirectoryInfo dir in GetDirectories())
            {
                result.Add(dir);
            }
            foreach (ESXFileInfo file in GetFiles())
            {
                result.Add(file);
            }
            return result;
        }

        public ESXDirectoryInfo CreateSubdirectory(string name)
        {
            ESXDirectoryInfo di = new ESXDirectoryInfo(_connection, Combine(name));
            Directory.CreateDirectory(di.LocalPath);
            return di;
        }

        /// <summary>
        /// Removes the named items, folders with all they hold. Names come as the shell reads
        /// them, so a doubled backslash stands for one.
        /// </summary>
        public void DeleteSubItems(string[] names)
        {
            foreach (string name in names)
            {
                string path = _connection.LocalPath(Combine(name.Replace(@"\\", @"\")));
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// The size of all files below this folder.
        /// </summary>
        public long GetSize()
        {
            long size = 0;
            foreach (string file in Directory.GetFiles(LocalPath, "*", SearchOption.AllDirectories))
            {
                size += new FileInfo(file).Length;
            }
            return size;
        }

        /// <summary>
        /// Free bytes of the local drive that holds this folder.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                string full = Path.GetFullPath(LocalPath);
                DriveInfo best = null;
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (full.StartsWith(drive.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase)
                        && (best == null || drive.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
                    {
                        best = drive;
                    }
                }
                return best.AvailableFreeSpace;
            }
        }

        public override void Rename(string newFullName)
        {
            Directory.Move(LocalPath, _connection.LocalPath(newFullName));
        }
    }
}
