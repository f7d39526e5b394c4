/*
 * Presents a file on the remote host through IFileInfo by forwarding to the wrapped ESXFileInfo,
 * whose parent connection supplies Connection and Host. Deletion goes through FileManager with
 * that connection and the file's full path. ParentDir wraps the containing directory as an
 * EsxDirectory, so browsing upward stays on the same host.
 */
using System;
using CylenoSSH;

namespace Cyleno.ESX.IO
{
    [Serializable()]
    public class EsxFile : IFileInfo
    {
        ESXFileInfo _file;

        public EsxFile(ESXFileInfo parFile)
        {
            _file = parFile;
        }

        public ESXFileInfo RefESXFileInfo
        {
            get { return _file; }
        }

        public CSshConnection Connection
        {
            get { return _file.GetParentConnection(); }
        }

        /// <summary>
        /// The parent connection is fetched again on every read, and its HostName labels where the
        /// file lives.
        /// </summary>
        public string Host
        {
            get { return _file.GetParentConnection().HostName; }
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
            get { return _file.Changed; }
        }

        public void Delete()
        {
            FileManager.Delete(_file.GetParentConnection(), _file.FullName);
        }

        public IDirectoryInfo ParentDir
        {
            get { return new EsxDirectory(_file.GetDirectory()); }
        }

        public long Size
        {
            get { return _file.Size; }
        }
    }
}
