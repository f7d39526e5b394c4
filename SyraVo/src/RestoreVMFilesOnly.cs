/*
 * Restores a VM's files from a backup into a folder of the restore host: PreRestore prepares the
 * target and lists the files, each file is restored through an agent between the two hosts, then
 * PostRestore finishes. Any failure runs Undo and is passed on. Start and stop are logged as VM
 * events.
 */
using System;
using AgentProvider;
using CommonTools;
using ManagerLib;

namespace SyraVo
{
	public abstract class RestoreVMFilesOnly
	{
		public void Restore(RestoreVMFiles.RestoreFilesInfo restoreFilesInfo, RestoreFactory.RestoreItem restoreItem)
		{
			using (new CAutoVmEventLogger(new CVmEventLogger("Restore", restoreFilesInfo.vmName)))
			{
				try
				{
					using (IFileCommander fileComm = FileCommanderFactory.GetCommander(restoreFilesInfo.restoreHost))
					{
						PreRestore(fileComm, restoreFilesInfo, restoreItem);
						RestoreFiles(fileComm, restoreFilesInfo);
						PostRestore(fileComm, restoreFilesInfo, restoreItem);
					}
				}
				catch (Exception ex)
				{
					LogFile.AppendToLog(LogFile.Severity.Error, "Restore of VM \"{0}\" failed: {1}", restoreFilesInfo.vmName, ex.Message);
					Undo(restoreFilesInfo);
					throw;
				}
			}
		}

		/// <summary>
		/// A file is recorded before it is written, so Undo also removes a partly written one.
		/// </summary>
		private void RestoreFiles(IFileCommander fileComm, RestoreVMFiles.RestoreFilesInfo restoreFilesInfo)
		{
			using (BackupClient client = ClientFactoryEx.StartClientServer(restoreFilesInfo.restoreHost,
				restoreFilesInfo.backupHost, false, "RestoreAgent"))
			{
				int restored = 0;
				foreach (BackupSummary.FilesRow fileRow in restoreFilesInfo.filesInBackupToRestore)
				{
					string targetFile = fileComm.CombinePath(restoreFilesInfo.targetDir, fileRow.filename);
					restoreFilesInfo.operationProgress.SetStatus(string.Format("Restoring file \"{0}\"", fileRow.filename));
					LogFile.AppendToLog(1, "Restoring file \"{0}\" to \"{1}\"", fileRow.filename, targetFile);
					restoreFilesInfo.restoredFiles.Add(targetFile);
					client.RestoreLocalFile(restoreFilesInfo.OIB.filename, restoreFilesInfo.folderInsideBackup, fileRow.filename,
						fileComm.LinkToAgentPath(targetFile), "365");
					restoreFilesInfo.operationProgress.SetProgress(++restored * 100 / restoreFilesInfo.filesInBackupToRestore.Length);
				}
			}
		}

		protected abstract void PreRestore(IFileCommander fileComm, RestoreVMFiles.RestoreFilesInfo restoreFilesInfo,
			RestoreFactory.RestoreItem restoreItem);

		protected abstract void PostRestore(IFileCommander fileComm, RestoreVMFiles.RestoreFilesInfo restoreFilesInfo,
			RestoreFactory.RestoreItem restoreItem);

		protected abstract void Undo(RestoreVMFiles.RestoreFilesInfo restoreFilesInfo);
	}
}
