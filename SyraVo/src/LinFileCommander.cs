/*
 * The file commander of an ESX host: links are the host's own paths ("/vmfs/volumes/ds1/vm/a.vmx"),
 * reached over SSH with the host's stored credentials; the agent on the host takes the same paths.
 */
using System;
using System.Collections.Generic;
using CommonTools;
using CylenoSoap;
using CylenoSSH;
using Cyleno.ESX.IO;
using AgentProvider;
using DBManager;

namespace SyraVo
{
	public class LinFileCommander : IFileCommander
	{
		private CDBHost _host;
		private CSshConnection _ssh;

		public LinFileCommander(CDBHost host)
		{
			_host = host;
			_ssh = SSshConnection.Create(host);
		}

		/// <summary>
		/// The channel that commands on the host (ESXManager) run over.
		/// </summary>
		public CSshConnection SoapPerl
		{
			get { return _ssh; }
		}

		public string CombinePath(string link, string name)
		{
			return link.TrimEnd('/') + "/" + name;
		}

		public string GetDir(string link)
		{
			return new ESXFileInfo(_ssh, link).GetDirectory().FullName;
		}

		public List<FSItem> GetContent(string link)
		{
			ESXDirectoryInfo dir = new ESXDirectoryInfo(_ssh, link);
			List<FSItem> items = dir.GetDirectories().ConvertAll(d => new FSItem(d.Name, true, 0));
			items.AddRange(dir.GetFiles().ConvertAll(f => new FSItem(f.Name, false, f.Size)));
			return items;
		}

		public void CreateDir(string link)
		{
			new ESXDirectoryInfo(_ssh, GetDir(link)).CreateSubdirectory(new ESXDirectoryInfo(_ssh, link).Name);
		}

		/// <summary>
		/// True when the link's folder exists and lists the link's name; the root always exists.
		/// </summary>
		public bool IsExists(string link)
		{
			ESXDirectoryInfo item = new ESXDirectoryInfo(_ssh, link);
			if (item.IsRootDirectory)
			{
				return true;
			}
			string dir = item.GetParent().FullName;
			return IsExists(dir) && GetContent(dir).Exists(i => i.Name == item.Name);
		}

		public void DeleteFile(string link)
		{
			FileManager.Delete(_ssh, link);
		}

		public void DeleteDir(string link)
		{
			ESXDirectoryInfo dir = new ESXDirectoryInfo(_ssh, link);
			dir.GetParent().DeleteSubItems(new string[] { dir.Name });
		}

		/// <summary>
		/// Logs each datastore of the host with its free space.
		/// </summary>
		public void LogDrivesInfo()
		{
			foreach (ESXDirectoryInfo ds in new ESXDirectoryInfo(_ssh, "/vmfs/volumes").GetDirectories())
			{
				LogFile.AppendToLog(1, "Host \"{0}\", datastore \"{1}\": {2} free", _host.Name, ds.Name,
					CHumanReadable.FormatSize(ds.FreeSpace));
			}
		}

		public string GetFileContent(CSoapPath path, long maxSize)
		{
			using (BackupClient client = ClientFactoryEx.StartClient(_host, "CylenoAgent"))
			{
				return client.File2Text(PathToLink(path), (int)maxSize);
			}
		}

		public FSItem GetItem(CSoapPath path)
		{
			string link = PathToLink(path);
			return GetContent(GetDir(link)).Find(i => i.Name == path.Name);
		}

		public string PathToLink(CSoapPath path)
		{
			return path.ScPath;
		}

		public string LinkToAgentPath(string link)
		{
			return link;
		}

		public string LinkToDisplayPath(string link)
		{
			return CSoapPath.IsLink(link) ? CSoapPath.CreateFromLink(link).FullName : link;
		}

		public void Dispose()
		{
		}
	}
}
