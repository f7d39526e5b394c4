/*
 * Shows a file reached over SSH, together with its host, as a file item; size comes from
 * ESXFileInfo, and deletion goes through the file's directory.
 */
using System;
using AgentProvider;
using CylenoSoap;
using DBManager;
using Cyleno.ESX.IO;

namespace SyraVo
{
	public class CSshFileItem : IFileItem, ISshFileSystemViewItem
	{
		private CDBHost _host;
		private ESXFileInfo _file;
		
		public CDBHost Host { get { return _host; } }

		public ESXFileSystemInfo FsItem { get { return _file; } }

		public String Name { get { return _file.Name; } }

		public String FullPath { get { return _file.FullName; } }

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
				return new CSshFolderItem(_file.GetDirectory(), _host);
			}
		}

		public TransferOpts GetTransferOptions()
		{
			return ClientFactoryEx.GetTransferOptions(_host);
		}

		public CSshFileItem(ESXFileInfo file, CDBHost host)
		{
			_file = file;
			_host = host;
		}

		public long GetSize()
		{
			return _file.Size;
		}

		public void DeleteItem()
		{
			string itemName = _file.Name;
			int backslashIdx = itemName.IndexOf('\\');
			if (backslashIdx >= 0)
			{
				// As for folders, only the first backslash is doubled, so "x\y.vmdk" becomes
				// "x\\y.vmdk" before the directory deletes it.
				itemName = itemName.Insert(backslashIdx + 1, @"\"); // amend to make SSH happy
			}
			_file.GetDirectory().DeleteSubItems(new string[] { itemName });
		}
	}
}
