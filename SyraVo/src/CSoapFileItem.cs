/*
 * Defines FSItem, a read-only record of name, directory flag and size, and a file item for a
 * datastore file reached over SOAP. FullPath gives the NFC path while DisplayPath gives the full
 * name. The parent folder is rebuilt from the host reference, the datastore and the parent path.
 */
using System;
using System.IO;
using CylenoSoap;
using AgentProvider;
using DBManager;

namespace SyraVo
{
	public struct FSItem
	{
		public readonly string Name;
		public readonly bool IsDirectory;
		public readonly long Size;
		public FSItem(string name, bool isDirectory, long size)
		{
			this.Name = name;
			this.IsDirectory = isDirectory;
			this.Size = size;
		}
	}

	public class CSoapFileItem : IFileItem, ISoapFileSystemViewItem
	{
		private CDBHost _host;
		private CSoapDatastoreFile _file;
		
		public CDBHost Host { get { return _host; } }

		public CSoapDatastoreItem FsItem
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
				return _file.Path.Name;
			}
		}

		public String FullPath 
		{ 
			get 
			{ 
				// Callers that use FullPath get the NFC form, while DisplayPath carries the
				// datastore full name.
				return _file.NfcPath;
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
				return new CSoapFolderItem(CSoapDatastoreDirectory.Get(_file.Path.HostRef,
					_file.Datastore, _file.Path.Parent.FullName), _host);
			}
		}

		public TransferOpts GetTransferOptions()
		{
			// Unlike the SSH items, the host's transfer options are not looked up; a new default
			// TransferOpts is returned.
			return new TransferOpts();
		}

		public CSoapFileItem(CSoapDatastoreFile file, CDBHost host)
		{
			_file = file;
			_host = host;
		}

		public long GetSize()
		{
			return _file.GetSize();
		}

		public void DeleteItem()
		{
			_file.Delete();
		}
	}
}
