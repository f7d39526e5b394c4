/*
 * What a restore of a VM's files works on: the VM and the backup it comes from, where it goes,
 * and what PreRestore found and the restore wrote, for PostRestore and Undo to read.
 */
using System.Collections.Generic;
using CylenoSoap;
using DBManager;
using ManagerLib;

namespace SyraVo
{
	public static class RestoreVMFiles
	{
		/// <summary>
		/// The backup file that holds the VM, as a path of the backup host.
		/// </summary>
		public class ObjectInBackup
		{
			public string filename;
		}

		public class RestoreFilesInfo
		{
			public string vmName;
			public CDBHost backupHost;
			public ObjectInBackup OIB;
			/// <summary>
			/// The VM's folder inside the backup file.
			/// </summary>
			public string folderInsideBackup;
			public CDBHost restoreHost;
			public string storageRef;
			public string resourcePoolRef;
			public bool isPowerOn;
			public IOperationProgressView operationProgress;

			public BackupSummary.FilesRow[] filesInBackupToRestore;
			public string targetDir;
			public CSoapPath targetVmxPath;
			public string targetVmx;
			/// <summary>
			/// Links of the files the restore has written so far.
			/// </summary>
			public List<string> restoredFiles = new List<string>();
		}
	}
}
