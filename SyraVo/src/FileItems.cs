/*
 * Declares the file and folder items that file operations act on, the views of an item's own
 * file-system object by kind (local, ESX over SSH, datastore), and the folder item of a datastore
 * directory reached over SOAP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AgentProvider;
using CylenoSoap;
using DBManager;
using Cyleno.ESX.IO;

namespace SyraVo
{
	public interface IFileItem : IFileSystemItem
	{
	}

	/// <summary>
	/// A folder: lists its content, makes sub-folders and finds an item by name.
	/// </summary>
	public interface IFolderItem : IFileSystemItem
	{
		string CombinePath(string name);
		IFolderItem MakeFolder(string name);
		void GetContent(List<IFolderItem> folders, List<IFileItem> files);
		IFileSystemItem GetFileSystemItem(string name);
		long GetFreeSpace();
	}

	public interface ILocalFileSystemViewItem
	{
		FileSystemInfo FsItem { get; }
	}

	public interface ISshFileSystemViewItem
	{
		ESXFileSystemInfo FsItem { get; }
	}

	public interface ISoapFileSystemViewItem
	{
		CSoapDatastoreItem FsItem { get; }
	}

	/// <summary>
	/// Shows a datastore directory as a folder; children and the parent are wrapped with the same
	/// host. As for the datastore file, FullPath is the NFC path and DisplayPath the full name.
	/// </summary>
	public class CSoapFolderItem : IFolderItem, ISoapFileSystemViewItem
	{
		private CDBHost _host;
		private CSoapDatastoreDirectory _directory;

		public CDBHost Host { get { return _host; } }

		public CSoapDatastoreItem FsItem { get { return _directory; } }

		public String Name { get { return _directory.Path.Name; } }

		public String FullPath { get { return _directory.NfcPath; } }

		public string DisplayPath { get { return _directory.FullName; } }

		public IFolderItem ParentFolder
		{
			get
			{
				return new CSoapFolderItem(CSoapDatastoreDirectory.Get(_directory.Path.HostRef,
					_directory.Datastore, _directory.Path.Parent.FullName), _host);
			}
		}

		public TransferOpts GetTransferOptions()
		{
			return new TransferOpts();
		}

		public CSoapFolderItem(CSoapDatastoreDirectory directory, CDBHost host)
		{
			_directory = directory;
			_host = host;
		}

		public string CombinePath(string name)
		{
			return _directory.Path.Combine(name).FullName;
		}

		public long GetSize()
		{
			return _directory.GetSize();
		}

		public void DeleteItem()
		{
			_directory.Delete();
		}

		public IFolderItem MakeFolder(string name)
		{
			return new CSoapFolderItem(_directory.CreateSubdirectory(name), _host);
		}

		public void GetContent(List<IFolderItem> folders, List<IFileItem> files)
		{
			List<CSoapDatastoreDirectory> subDirectories;
			List<CSoapDatastoreFile> subFiles;
			_directory.ReadDirectory(out subDirectories, out subFiles);
			foreach (CSoapDatastoreDirectory subDirectory in subDirectories)
				folders.Add(new CSoapFolderItem(subDirectory, _host));
			foreach (CSoapDatastoreFile subFile in subFiles)
				files.Add(new CSoapFileItem(subFile, _host));
		}

		/// <summary>
		/// Exact, case-sensitive name match; null when no entry matches.
		/// </summary>
		public IFileSystemItem GetFileSystemItem(string name)
		{
			List<IFolderItem> folders = new List<IFolderItem>();
			List<IFileItem> files = new List<IFileItem>();
			GetContent(folders, files);
			foreach (IFolderItem folder in folders)
				if (folder.Name == name)
					return folder;
			foreach (IFileItem file in files)
				if (file.Name == name)
					return file;
			return null;
		}

		public long GetFreeSpace()
		{
			return _directory.Datastore.FreeSpace;
		}
	}
}
