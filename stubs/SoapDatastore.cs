/*
 * Stand-in for the vSphere SOAP server (its datastore side), which can't be had here.
 * CSoapConnection names a host and accepts any credentials; the datastores of host H are the
 * folders /vmfs/volumes/<ds> of that host under StubHosts.Root, so the datastore path
 * "[ds1] vm/a.vmx" is the file <root>/H/vmfs/volumes/ds1/vm/a.vmx, the same file the SSH stand-in
 * serves as /vmfs/volumes/ds1/vm/a.vmx. Listing, size, delete, rename and copy (with progress
 * events and cancel) work on those files. A datastore's reference is its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Stubs;

namespace CylenoSoap
{
    public partial class CSoapConnection : IDisposable
    {
        private string _hostName;

        public CSoapConnection(string hostName)
        {
            _hostName = hostName;
        }

        public string HostName
        {
            get { return _hostName; }
        }

        /// <summary>
        /// The stand-in serves the file operations of every API version.
        /// </summary>
        public bool ExistFileOperations()
        {
            return true;
        }

        /// <summary>
        /// The datastore named datastoreRef in the datacenter datacenterRef.
        /// </summary>
        public CSoapDatastore GetDatastore(string datastoreRef, string datacenterRef)
        {
            if (datacenterRef != DatacenterRef)
                throw new ArgumentException("No datacenter " + datacenterRef + " on host " + _hostName);
            CSoapDatastore25 datastore = new CSoapDatastore25(this, datastoreRef);
            if (!Directory.Exists(LocalPath(datastore.GetRoot(null).Path)))
                throw new ArgumentException("No datastore " + datastoreRef + " on host " + _hostName);
            return datastore;
        }

        internal string LocalPath(CSoapPath path)
        {
            return StubHosts.LocalPath(_hostName, path.ScPath);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A datastore path: datastore name and a path relative to the datastore's root ("" for the
    /// root). FullName is "[ds1] vm/a.vmx", ScPath and the link form "/vmfs/volumes/ds1/vm/a.vmx".
    /// </summary>
    public class CSoapPath
    {
        private const string VolumesPath = "/vmfs/volumes/";
        private string _hostRef;
        private string _datastore;
        private string _relative;

        public CSoapPath(string hostRef, string datastore, string relative)
        {
            _hostRef = hostRef;
            _datastore = datastore;
            _relative = (relative ?? "").Replace('\\', '/').Trim('/');
        }

        public string HostRef { get { return _hostRef; } }

        public string DatastoreName { get { return _datastore; } }

        public string Name
        {
            get { return _relative.Length == 0 ? _datastore : _relative.Substring(_relative.LastIndexOf('/') + 1); }
        }

        public string FullName
        {
            get { return "[" + _datastore + "]" + (_relative.Length == 0 ? "" : " " + _relative); }
        }

        public string ScPath
        {
            get { return VolumesPath + _datastore + (_relative.Length == 0 ? "" : "/" + _relative); }
        }

        /// <summary>
        /// The folder holding this path; null for the datastore's root.
        /// </summary>
        public CSoapPath Parent
        {
            get
            {
                if (_relative.Length == 0)
                    return null;
                int slash = _relative.LastIndexOf('/');
                return new CSoapPath(_hostRef, _datastore, slash < 0 ? "" : _relative.Substring(0, slash));
            }
        }

        public CSoapPath Combine(string name)
        {
            return new CSoapPath(_hostRef, _datastore, _relative + "/" + name);
        }

        public static bool IsLink(string text)
        {
            return text != null && text.StartsWith(VolumesPath, StringComparison.Ordinal)
                && text.Substring(VolumesPath.Length).Trim('/').Length > 0;
        }

        /// <summary>
        /// The path of a link "/vmfs/volumes/ds1/vm/a.vmx".
        /// </summary>
        public static CSoapPath CreateFromLink(string link)
        {
            if (!IsLink(link))
                throw new ArgumentException("Not a datastore link: " + link);
            string rest = link.Substring(VolumesPath.Length).Trim('/');
            int slash = rest.IndexOf('/');
            return slash < 0 ? new CSoapPath(null, rest, "")
                : new CSoapPath(null, rest.Substring(0, slash), rest.Substring(slash + 1));
        }

        /// <summary>
        /// The path of a datastore path "[ds1] vm/a.vmx".
        /// </summary>
        internal static CSoapPath Parse(string hostRef, string fullName)
        {
            int close = fullName == null ? -1 : fullName.IndexOf(']');
            if (close < 0 || !fullName.StartsWith("[", StringComparison.Ordinal))
                throw new ArgumentException("Not a datastore path: " + fullName);
            return new CSoapPath(hostRef, fullName.Substring(1, close - 1), fullName.Substring(close + 1).Trim());
        }
    }

    public class CSoapDatastore
    {
        private CSoapConnection _connection;
        private string _name;

        internal CSoapDatastore(CSoapConnection connection, string name)
        {
            _connection = connection;
            _name = name;
        }

        public CSoapConnection Connection { get { return _connection; } }

        public string Name { get { return _name; } }

        public string BasePath { get { return GetRoot(null).Path.ScPath; } }

        public CSoapDatastoreDirectory GetRoot(string hostRef)
        {
            return new CSoapDatastoreDirectory(this, new CSoapPath(hostRef, _name, ""));
        }

        /// <summary>
        /// Free bytes of the local drive that holds the datastore's folder.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                string full = System.IO.Path.GetFullPath(_connection.LocalPath(GetRoot(null).Path));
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
    }

    /// <summary>
    /// A datastore with the file manager: rename and copy.
    /// </summary>
    public class CSoapDatastore25 : CSoapDatastore
    {
        public class SoapProgressEventArgs : EventArgs
        {
            private uint _operationID;
            private int _percent;
            private bool _isCancelable;

            public SoapProgressEventArgs(uint operationID, int percent, bool isCancelable)
            {
                _operationID = operationID;
                _percent = percent;
                _isCancelable = isCancelable;
            }

            public uint OperationID { get { return _operationID; } }
            public int Percent { get { return _percent; } }
            public bool IsCancelable { get { return _isCancelable; } }
        }

        /// <summary>
        /// A handler returns 1 to cancel the operation, 0 to let it go on.
        /// </summary>
        public delegate int SoapProgressEventHendler(object sender, SoapProgressEventArgs e);

        public event SoapProgressEventHendler OnProgress;

        private static int _lastOperationID;

        internal CSoapDatastore25(CSoapConnection connection, string name)
            : base(connection, name)
        {
        }

        /// <summary>
        /// Renames a file or folder within its folder; an item of that name must not exist.
        /// </summary>
        public void Rename(CSoapDatastoreItem item, string newName)
        {
            if (item.Path.Parent == null)
                throw new IOException("A datastore root cannot be renamed");
            string source = item.LocalPath;
            string target = Connection.LocalPath(item.Path.Parent.Combine(newName));
            if (File.Exists(target) || Directory.Exists(target))
                throw new IOException("Cannot rename " + item.FullName + ": " + newName + " already exists");
            if (item is CSoapDatastoreDirectory)
                Directory.Move(source, target);
            else
                File.Move(source, target);
        }

        /// <summary>
        /// Copies a file into a folder, on this or another host, under newName (the file's own
        /// name when empty), replacing a file of that name. OnProgress is raised as the percentage
        /// grows; a handler returning 1 stops the copy, removes the part copied and throws
        /// OperationCanceledException.
        /// </summary>
        public void Copy(CSoapDatastoreFile file, CSoapDatastoreDirectory targetDir, string newName,
            out uint operationID, out bool isCancelable)
        {
            operationID = (uint)Interlocked.Increment(ref _lastOperationID);
            isCancelable = true;
            string source = System.IO.Path.GetFullPath(file.LocalPath);
            string target = System.IO.Path.GetFullPath(targetDir.Connection.LocalPath(
                targetDir.Path.Combine(string.IsNullOrEmpty(newName) ? file.Path.Name : newName)));
            if (source == target)
                throw new IOException("Cannot copy " + file.FullName + " onto itself");
            if (!Directory.Exists(targetDir.LocalPath))
                throw new DirectoryNotFoundException("No folder " + targetDir.FullName);

            bool cancelled = false;
            using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read))
            using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
            {
                long total = input.Length, done = 0;
                int lastPercent = -1;
                byte[] buffer = new byte[64 * 1024];
                do
                {
                    int read = input.Read(buffer, 0, buffer.Length);
                    output.Write(buffer, 0, read);
                    done += read;
                    int percent = read == 0 || total == 0 ? 100 : (int)(done * 100 / total);
                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        cancelled = RaiseProgress(operationID, percent, isCancelable);
                    }
                    if (read == 0)
                        break;
                }
                while (!cancelled && lastPercent < 100);
            }
            if (cancelled)
            {
                File.Delete(target);
                throw new OperationCanceledException("Copying " + file.FullName + " was cancelled");
            }
        }

        private bool RaiseProgress(uint operationID, int percent, bool isCancelable)
        {
            bool cancel = false;
            if (OnProgress != null)
            {
                SoapProgressEventArgs args = new SoapProgressEventArgs(operationID, percent, isCancelable);
                foreach (SoapProgressEventHendler handler in OnProgress.GetInvocationList())
                    cancel |= handler(this, args) == 1;
            }
            return cancel && isCancelable;
        }
    }

    /// <summary>
    /// A file or folder of a datastore.
    /// </summary>
    public abstract class CSoapDatastoreItem
    {
        private CSoapDatastore _datastore;
        private CSoapPath _path;

        protected CSoapDatastoreItem(CSoapDatastore datastore, CSoapPath path)
        {
            _datastore = datastore;
            _path = path;
        }

        public CSoapDatastore Datastore { get { return _datastore; } }

        public CSoapPath Path { get { return _path; } }

        public string FullName { get { return _path.FullName; } }

        /// <summary>
        /// The path the file copy reaches the item by: its service-console path.
        /// </summary>
        public string NfcPath { get { return _path.ScPath; } }

        internal CSoapConnection Connection { get { return _datastore.Connection; } }

        internal string LocalPath { get { return _datastore.Connection.LocalPath(_path); } }

        public abstract long GetSize();

        public abstract void Delete();

        /// <summary>
        /// The folder or file at path; FileNotFoundException when there is none.
        /// </summary>
        public static CSoapDatastoreItem Get(CSoapConnection connection, CSoapPath path)
        {
            CSoapDatastore datastore = new CSoapDatastore25(connection, path.DatastoreName);
            string local = connection.LocalPath(path);
            if (Directory.Exists(local))
                return new CSoapDatastoreDirectory(datastore, path);
            if (File.Exists(local))
                return new CSoapDatastoreFile(datastore, path);
            throw new FileNotFoundException("No file or folder " + path.FullName + " on host " + connection.HostName);
        }
    }

    public class CSoapDatastoreDirectory : CSoapDatastoreItem
    {
        internal CSoapDatastoreDirectory(CSoapDatastore datastore, CSoapPath path)
            : base(datastore, path)
        {
        }

        /// <summary>
        /// The folder fullName ("[ds1] vm") of the datastore.
        /// </summary>
        public static CSoapDatastoreDirectory Get(string hostRef, CSoapDatastore datastore, string fullName)
        {
            CSoapDatastoreDirectory directory = new CSoapDatastoreDirectory(datastore, CSoapPath.Parse(hostRef, fullName));
            if (!Directory.Exists(directory.LocalPath))
                throw new DirectoryNotFoundException("No folder " + fullName + " on host " + datastore.Connection.HostName);
            return directory;
        }

        /// <summary>
        /// The folders and files directly in this folder, each sorted by name.
        /// </summary>
        public void ReadDirectory(out List<CSoapDatastoreDirectory> directories, out List<CSoapDatastoreFile> files)
        {
            directories = new List<CSoapDatastoreDirectory>();
            files = new List<CSoapDatastoreFile>();
            foreach (string name in SortedNames(Directory.GetDirectories(LocalPath)))
                directories.Add(new CSoapDatastoreDirectory(Datastore, Path.Combine(name)));
            foreach (string name in SortedNames(Directory.GetFiles(LocalPath)))
                files.Add(new CSoapDatastoreFile(Datastore, Path.Combine(name)));
        }

        private static List<string> SortedNames(string[] localPaths)
        {
            List<string> names = new List<string>();
            foreach (string localPath in localPaths)
                names.Add(System.IO.Path.GetFileName(localPath));
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        public CSoapDatastoreDirectory CreateSubdirectory(string name)
        {
            CSoapDatastoreDirectory directory = new CSoapDatastoreDirectory(Datastore, Path.Combine(name));
            Directory.CreateDirectory(directory.LocalPath);
            return directory;
        }

        /// <summary>
        /// The bytes of all files below this folder.
        /// </summary>
        public override long GetSize()
        {
            long size = 0;
            foreach (string file in Directory.GetFiles(LocalPath, "*", SearchOption.AllDirectories))
                size += new FileInfo(file).Length;
            return size;
        }

        /// <summary>
        /// Deletes the folder with all it holds.
        /// </summary>
        public override void Delete()
        {
            Directory.Delete(LocalPath, true);
        }
    }

    public class CSoapDatastoreFile : CSoapDatastoreItem
    {
        internal CSoapDatastoreFile(CSoapDatastore datastore, CSoapPath path)
            : base(datastore, path)
        {
        }

        public override long GetSize()
        {
            return new FileInfo(LocalPath).Length;
        }

        public override void Delete()
        {
            if (!File.Exists(LocalPath))
                throw new FileNotFoundException("No file " + FullName + " on host " + Connection.HostName);
            File.Delete(LocalPath);
        }
    }
}
