/*
 * One VM's restore point in a backup file: what the VM's summary tells of it, whether all its
 * files are there, and the point before it, kept in the next older file of the chain (the .vbk,
 * then its .vrb rollbacks newest first).
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AgentProvider;
using DBManager;
using ManagerLib;

namespace SyraVo
{
	public class CVbkVm
	{
		private CVbk _vbk;
		private string _insideDir;
		private BackupSummary.ObjectRow _summary;
		private bool _corrupted;

		public CVbkVm(CVbk vbk, string insideDir)
		{
			_vbk = vbk;
			_insideDir = insideDir;
			_summary = vbk.Manager.GetSummary(vbk.FilePath, insideDir).Object[0];
			// A file the summary lists but the VM's folder lacks makes the point corrupted.
			List<BackupFileInfo> entries = vbk.Manager.GetFileDirectory(vbk.FilePath);
			foreach (BackupSummary.FilesRow file in _summary.GetFilesRows())
			{
				_corrupted |= !entries.Exists(e => e.Name == " " + insideDir + "\\" + file.filename);
			}
		}

		public CVbk Vbk { get { return _vbk; } }
		public string InsideDir { get { return _insideDir; } }
		public string Name { get { return _summary.name; } }
		public string HostName { get { return _summary.host_name; } }
		public string ObjectId { get { return _summary.object_id; } }
		public CDBObject.EType ObjectType { get { return CDBObject.EType.VM; } }
		public Guid BackupId { get { return _summary.backup_id; } }
		public Guid JobId { get { return _summary.job_id; } }
		public string JobName { get { return _summary.job_name; } }
		public DateTime CreationTime { get { return _summary.creation_time; } }
		public DateTime Date { get { return _summary.creation_time; } }
		public bool Corrupted { get { return _corrupted; } }
		/// <summary>
		/// A .vbk holds the full point; a .vrb holds what changed back to an older point.
		/// </summary>
		public bool IsFull { get { return _vbk.FilePath.EndsWith(".vbk", StringComparison.OrdinalIgnoreCase); } }

		/// <summary>
		/// The same VM in the next older file of the chain; null when there is none or it lacks
		/// the VM. A rollback "Daily2024-01-02T030405.vrb" belongs to "Daily.vbk" beside it.
		/// </summary>
		public CVbkVm GetPrevious()
		{
			CVbkManager manager = _vbk.Manager;
			CVbk main = IsFull ? _vbk : manager.GetVbk(manager.FileCommander.CombinePath(_vbk.FileDir,
				Regex.Split(_vbk.FileName, @"[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{6}\.vrb$")[0] + ".vbk"));
			List<string> chain = main.GetVrbs();
			int next = chain.IndexOf(_vbk.FilePath) + 1;
			if (next >= chain.Count)
			{
				return null;
			}
			CVbk previous = manager.GetVbk(chain[next]);
			if (!manager.GetFileDirectory(previous.FilePath).Exists(e => e.Name == " " + _insideDir + "\\summary.xml"))
			{
				return null;
			}
			return previous.GetVm(_insideDir);
		}
	}
}
