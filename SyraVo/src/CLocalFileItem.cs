/*
 * Shows a local FileInfo as a file item. The constructor takes no host, so Host returns null, and
 * transfer options are new defaults.
 */
using System;
using System.IO;
using CylenoSoap;
using AgentProvider;
using DBManager;

namespace SyraVo
{
	public class CLocalFileItem : IFileItem, ILocalFileSystemViewItem
	{
		private CDBHost _host;
		private FileInfo _file;
		
		public CDBHost Host
		{
			get
			{
				return _host;
			}
		}

		public FileSystemInfo FsItem
		{
			get
			{
				return _file;
			}
		}

		public String Name
		{
			get
			{
				return _file.Name;
			}
		}

		public String FullPath
		{
			get
			{
				return _file.FullName;
			}
		}

		public string DisplayPath
		{
			get
			{
				return _file.FullName;
			}
		}

		public IFolderItem ParentFolder
		{
			get
			{
				return new CLocalFolderItem(_file.Directory);
			}
		}

		public TransferOpts GetTransferOptions()
		{
			return new TransferOpts();
		}

		public CLocalFileItem(FileInfo file)
		{
			_file = file;
		}

		public long GetSize()
		{
			// FileInfo.Length throws FileNotFoundException if the file is gone.
			return _file.Length;
		}

		public void DeleteItem()
		{
			_file.Delete();
		}
	}
}
