/*
 * Presents a folder on the remote host through IDirectoryInfo by forwarding to the wrapped
 * ESXDirectoryInfo. Listing, creating subfolders and ParentDir all return new EsxFile or
 * EsxDirectory wrappers around the remote objects, so navigation stays on one host. Connection and
 * Host come from the directory's parent connection on each access.
 */
using System.Collections.Generic;
using CylenoSSH;
using System;
namespace Cyleno.ESX.IO
{
    [Serializable()]
    public class EsxDirectory : IDirectoryInfo
    {
        private ESXDirectoryInfo _directory;

        public EsxDirectory(ESXDirectoryInfo parESXDirectoryInfo)
        {
            _directory = parESXDirectoryInfo;
        }

        public ESXDirectoryInfo RefESXDirectoryInfo
        {
            get { return _directory; }
        }

        /// <summary>
        /// Asks the remote directory for its items and wraps files as EsxFile and subdirectories as
        /// EsxDirectory. Anything else is dropped, and the order follows the remote listing.
        /// </summary>
        public List<IFileSystemInfo> GetFileSystemInfos()
        {
            List<IFileSystemInfo> IESXFileSystemInfos = new List<IFileSystemInfo>();
            List<ESXFileSystemInfo> ESXFileSystemInfos = _directory.GetFileSystemItems();

            foreach (ESXFileSystemInfo esxFSI in ESXFileSystemInfos)
            {
                if (esxFSI is ESXFileInfo)
                    IESXFileSystemInfos.Add(new EsxFile((ESXFileInfo)esxFSI));
                else if (esxFSI is ESXDirectoryInfo)
                    IESXFileSystemInfos.Add(new EsxDirectory((ESXDirectoryInfo)esxFSI));
            }

            return IESXFileSystemInfos;
        }

        public IDirectoryInfo CreateSubdirectory(string parName)
        {
            // The created remote directory is wrapped directly, so callers get a usable
            // IDirectoryInfo for it at once.
            return new EsxDirectory(this.RefESXDirectoryInfo.CreateSubdirectory(parName));
        }

        public CSshConnection Connection
        {
            get { return _directory.GetParentConnection(); }
        }

        public string Host
        {
            get { return _directory.GetParentConnection().HostName; }
        }

        public string Name
        {
            get { return _directory.Name; }
        }

        public string FullName
        {
            get 
            {
                // The root is returned as a bare "/". Other folders get one trailing slash, e.g.
                // /a/b becomes /a/b/, matching how WinDirectory ends its paths with a backslash.
                if (_directory.IsRootDirectory)
                    return "/";

                return _directory.FullName + "/"; 
            }
        }

        public DateTime Changed
        {
            get { return _directory.Changed; }
        }
        public IDirectoryInfo ParentDir
        {
            get { return new EsxDirectory(_directory.GetParent()); }
        }
    }

}
