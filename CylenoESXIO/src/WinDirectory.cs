/*
 * Presents a local folder through IDirectoryInfo, so the picker can list, navigate and create
 * folders the same way as on the remote host. Listing reads the folder from disk on each call and
 * wraps each entry as a WinFile or WinDirectory. CreateSubdirectory and ParentDir likewise return
 * fresh wrappers, so the tree is built only as far as the user browses.
 */
using System.IO;
using System.Collections.Generic;
using System;
using CylenoSSH;

namespace Cyleno.ESX.IO
{
    [Serializable()]
    public class WinDirectory : IDirectoryInfo
    {
        DirectoryInfo _directory;

        public WinDirectory(DirectoryInfo parDirectoryInfo)
        {
            _directory = parDirectoryInfo;
        }

        public DirectoryInfo RefDirectoryInfo
        {
            get { return _directory; }
        }

        /// <summary>
        /// An empty folder gives an empty list rather than null. Entries that are neither files nor
        /// directories are dropped, and the order is that of the disk listing.
        /// </summary>
        public List<IFileSystemInfo> GetFileSystemInfos()
        {
            FileSystemInfo[] fileSystemInfo = _directory.GetFileSystemInfos();

            List<IFileSystemInfo> IFileSystemInfos = new List<IFileSystemInfo>();

            for (int i = 0; i < fileSystemInfo.Length; i++)
            {
                if (fileSystemInfo[i] is FileInfo)
                    IFileSystemInfos.Add(new WinFile((FileInfo)fileSystemInfo[i]));
                else if (fileSystemInfo[i] is DirectoryInfo)
                    IFileSystemInfos.Add(new WinDirectory((DirectoryInfo)fileSystemInfo[i]));
            }

            return IFileSystemInfos;
        }

        /// <summary>
        /// DirectoryInfo.CreateSubdirectory also succeeds when the folder already exists and then
        /// returns that folder.
        /// </summary>
        public IDirectoryInfo CreateSubdirectory(string parName)
        {
            return new WinDirectory(this.RefDirectoryInfo.CreateSubdirectory(parName));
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
            get { return _directory.Name; }
        }

        /// <summary>
        /// Unlike WinFile.FullName, this ends with a backslash, e.g. C:\Temp becomes C:\Temp\; a
        /// root such as C:\, which already ends with its separator, stays as it is.
        /// </summary>
        public string FullName
        {
            get { return _directory.FullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? _directory.FullName : _directory.FullName + "\\"; }
        }

        public DateTime Changed
        {
            get { return _directory.LastWriteTime; }
        }

        public IDirectoryInfo ParentDir
        {
            get { return new WinDirectory(_directory.Parent); }
        }
    }

}
