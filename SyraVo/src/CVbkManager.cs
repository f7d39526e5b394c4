/*
 * Reads the backup files (a .vbk and its .vrb rollbacks) kept on one host: their entries, format
 * version, statistics and the VMs' summaries through the host's backup agent, and the folders
 * holding them through the host's file commander.
 */
using System;
using System.Collections.Generic;
using AgentProvider;
using DBManager;
using ManagerLib;

namespace SyraVo
{
	public class CVbkManager : IDisposable
	{
		private IFileCommander _fileCommander;
		private BackupClient _client;

		public CVbkManager(CDBHost host)
		{
			_fileCommander = FileCommanderFactory.GetCommander(host, false);
			_client = ClientFactoryEx.StartClient(host, "CylenoAgent");
		}

		public IFileCommander FileCommander
		{
			get { return _fileCommander; }
		}

		public CVbk GetVbk(string filePath)
		{
			return new CVbk(this, filePath);
		}

		public List<BackupFileInfo> GetFileDirectory(string filePath)
		{
			return _client.GetFileDirectory(filePath);
		}

		public int GetVersion(string filePath)
		{
			return _client.GetVersion(filePath);
		}

		public AgentClientProtocol.StatInfo GetStats(string filePath)
		{
			return _client.GetStats(filePath);
		}

		/// <summary>
		/// The summary of the VM kept in the folder insideDir of the file.
		/// </summary>
		public BackupSummary GetSummary(string filePath, string insideDir)
		{
			return BackupSummary.LoadFromText(_client.Tar2Text(filePath, insideDir, "summary.xml"));
		}

		public void Dispose()
		{
			_client.Dispose();
			_fileCommander.Dispose();
		}
	}
}
