/*
 * Shows a directory reached over SSH as a browsable folder. Every child, parent or new folder is
 * wrapped again with the same host, and files become CSshFileItem, so the host and its transfer
 * options stay with each item. Listing, lookup, size, free space and deletion all go through
 * ESXDirectoryInfo.
 */
using System;
using System.Collections.Generic;
using AgentProvider;
using CylenoSoap;
using DBManager;
using VimApi;
using Cyleno.ESX.IO;

namespace SyraVo
{
	public class CSshFolderItem : IFolderItem, ISshFileSystemViewItem
	{
		private CDBHost _host;
		private ESXDirectoryInfo _directory;
		
		public CDBHost Host { get { return _host; } }

		public ESXFileSystemInfo FsItem { get { return _directory; } }

		public String Name
		{
			get 
			{
				// The root directory is shown as "/" instead of its own Name.
				if (_directory.IsRootDirectory)
				{
					return "/";
				}
				else
				{ 
					return _directory.Name;
				}
			}
		}

		public String FullPath { get { return _directory.FullName; } }

		public string DisplayPath
		{
			get
			{
				return _directory.FullName;
			}
		}

		public IFolderItem ParentFolder
		{
			get
			{
				// A new wrapper is built on each call, so two reads give distinct objects.
				return new CSshFolderItem(_directory.GetParent(), _host);
			}
		}

		public TransferOpts GetTransferOptions()
		{
			return ClientFactoryEx.GetTransferOptions(_host);
		}

		public CSshFolderItem(ESXDirectoryInfo directory, CDBHost host)
		{
			_directory = directory;
			_host = host;
		}

		public string CombinePath(string name)
		{
			// Always joins with '/', so "/vmfs/volumes" and "a" give "/vmfs/volumes/a".
			return _directory.FullName + '/' + name;
		}

		public long GetSize()
		{
			return _directory.GetSize();
		}

		public void DeleteItem() 
		{
			string itemName = _directory.Name;
			int backslashIdx = itemName.IndexOf('\\');
			if (backslashIdx >= 0)
			{
				// Only the first backslash is doubled: "a\b" becomes "a\\b", and the parent then
				// deletes the entry by that name.
				itemName = itemName.Insert(backslashIdx + 1, @"\"); // amend to make SSH happy
			}
			_directory.GetParent().DeleteSubItems(new string[] {itemName});
		}

		public IFolderItem MakeFolder(string name)
		{
			return new CSshFolderItem(_directory.CreateSubdirectory(name), _host);
		}

		public void GetContent(List<IFolderItem> folders, List<IFileItem> files)
		{
			foreach (ESXDirectoryInfo directory in _directory.GetDirectories())
			{
				folders.Add(new CSshFolderItem(directory, _host));
			}
			foreach (ESXFileInfo file in _directory.GetFiles())
			{
				files.Add(new CSshFileItem(file, _host));
			}
		}

		/// <summary>
		/// Linear scan by exact, case-sensitive name; returns null when no entry matches.
		/// </summary>
		public IFileSystemItem GetFileSystemItem(string name)
		{
			foreach (ESXFileSystemInfo fsItem in _directory.GetFileSystemItems())
			{
				if (fsItem.Name == name)
				{
					if (fsItem is ESXDirectoryInfo)
					{
						return new CSshFolderItem(fsItem as ESXDirectoryInfo, _host);
					}
					else
					{
						return new CSshFileItem(fsItem as ESXFileInfo, _host);
					}
				}
			}
			return null;
		}

		public long GetFreeSpace()
		{
			return _directory.FreeSpace;
		}
	}
}
