/*
 * Presents a local file through IFileInfo by forwarding each member to the wrapped FileInfo.
 * Connection is null and Host is the fixed label "My Computer", since no SSH session is involved.
 */
using System;
using System.IO;
using CylenoSSH;

namespace Cyleno.ESX.IO
{
    [Serializable()]
    public class WinFile : IFileInfo
    {
        FileInfo _file;

        public WinFile(FileInfo parFile)
        {
            _file = parFile;
        }

        public FileInfo RefFileInfo
        {
            get { return _file; }
        }

        public CSshConnection Connection
        {
            get { return null; }
        }

        public string Host
        {
            get { return "My Computer"; }
        }

        public string Name
        {
            get { return _file.Name; }
        }

        public string FullName
        {
            get { return _file.FullName; }
        }

        public DateTime Changed
        {
            get { return _file.LastWriteTime; }
        }

        public void Delete()
        {
            _file.Delete();
        }

        public IDirectoryInfo ParentDir
        {
            get { return new WinDirectory(_file.Directory); }
        }


        /// <summary>
        /// FileInfo caches size and times on first read, so Size and Changed may not reflect later
        /// changes on disk, and Length throws if the file is missing.
        /// </summary>
        public long Size
        {
            get { return _file.Length; }
        }
    }
}
