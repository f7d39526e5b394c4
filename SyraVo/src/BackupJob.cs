/*
 * Deletes, removes and imports backups against a dataset-backed catalogue, and supplies
 * file-system operation, folder and progress-view adapters used around those jobs. CBackupManager
 * drives the work: deletion removes disk files through an IFileCommander (rollbacks first, and for
 * replicas the VM directories after unregistering their VMs) before dropping the catalogue rows.
 * Import reads a backup through CVbkManager and CVbk, creates a backup record plus a chained
 * rollback record per rollback file, then walks each VM's restore-point chain into object rows and
 * tallies counts in CImportResult. SReplicaHelper restores VM control files from a backup and
 * rewrites disk paths inside a .vmx file through an agent client. Import changes are saved only at
 * the end, and every unsaved change is rejected when an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DBManager;
using CommonTools;
using AgentProvider;
using CylenoSoap;
using Cyleno.ESX.IO;

namespace SyraVo
{
	/// <summary>
	/// Item operation for SSH transfers: preparation, completion and cancel steps do nothing, and
	/// the per-item Do and Cleanup steps throw NotSupportedException, so any transfer routed
	/// through it stops on the first item.
	/// </summary>
	internal class CSshTransferItemOperation : IItemOperation
	{
		
		private ItemProgressHandler _progressEvent;
		
		public bool IsCancelable
		{
			get
			{
				return this._isCancelable;
			}
		}
		
		/// <summary>
		/// Always true; no code here changes it.
		/// </summary>
		private bool _isCancelable = true;
		
		public CSshTransferItemOperation()
		{
		}
		
		public void Before(List<IFileSystemItem> sourceItems, IFolderItem targetContainer)
		{
		}
		
		public void Do(IFileItem sourceFile, IFolderItem targetFolder, string newName)
		{
			throw new NotSupportedException();
		}
		
		public void Cleanup(IFileSystemItem sourceItem, IFolderItem targetContainer, string newName)
		{
			throw new NotSupportedException();
		}
		
		public void After(List<IFileSystemItem> sourceItems, IFolderItem targetContainer)
		{
		}
		
		public void Cancel()
		{
		}
		
		public event ItemProgressHandler ProgressEvent
		{
			// Synchronized makes this accessor lock on the instance, so a concurrent add and
			// remove cannot overwrite each other's combined delegate.
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._progressEvent = ((ItemProgressHandler)(System.Delegate.Combine(this._progressEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._progressEvent = ((ItemProgressHandler)(System.Delegate.Remove(this._progressEvent, value)));
			}
		}
	}
	
	/// <summary>
	/// Renames a file or directory on an ESX host, refusing the rename when a sibling already
	/// carries the new name.
	/// </summary>
	internal class CSshRenameOperation : IOperation
	{
		
		private ESXFileSystemInfo _item;
		
		private string _newName;
		
		private ConfirmationHandler _confirmationEvent;
		
		private CompleteHandler _completeEvent;
		
		private ProgressHandler _progressEvent;
		
		private CheckParentHandler _checkParentEvent;
		
		public CSshRenameOperation(ESXFileSystemInfo item, string newName)
		{
			this._item = item;
			this._newName = newName;
		}
		
		/// <summary>
		/// Looks for a clash among siblings before renaming: for a file the siblings are its
		/// directory's items, for a directory its parent's items, compared by case-sensitive string
		/// equality of names. An item that is neither type skips the check.
		/// </summary>
		public void Do()
		{
			if (this._item is ESXFileInfo)
			{
				ESXDirectoryInfo di = (this._item as ESXFileInfo).GetDirectory();
				foreach (ESXFileSystemInfo fsi in di.GetFileSystemItems())
				{
					if (fsi.Name == this._newName)
					{
						// Throwing here aborts before Rename is called, so the existing item is
						// left untouched.
						throw new CommonTools.CommonException("A file with the same name already exists");
					}
				}
			}
			else
			{
				if (this._item is ESXDirectoryInfo)
				{
					ESXDirectoryInfo di = (this._item as ESXDirectoryInfo).GetParent();
					foreach (ESXFileSystemInfo fsi in di.GetFileSystemItems())
					{
						if (fsi.Name == this._newName)
						{
							throw new CommonTools.CommonException("A folder with the same name already exists");
						}
					}
				}
			}
			// Path.GetDirectoryName returns backslash separators on Windows, so they are turned
			// back into forward slashes for the host path; for example FullName
			// "/vmfs/volumes/ds1/vm/a.vmx" with new name "b.vmx" gives "\vmfs\volumes\ds1\vm",
			// then "/vmfs/volumes/ds1/vm/b.vmx".
			this._item.Rename(System.IO.Path.GetDirectoryName(this._item.FullName).Replace('\\', '/') + "/" + this._newName);
		}
		
		public void Cancel()
		{
		}
		
		public List<IFileSystemItem> GetSource()
		{
			return null;
		}
		
		public IFolderItem GetTarget()
		{
			return null;
		}
		
		public event ConfirmationHandler ConfirmationEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._confirmationEvent = ((ConfirmationHandler)(System.Delegate.Combine(this._confirmationEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._confirmationEvent = ((ConfirmationHandler)(System.Delegate.Remove(this._confirmationEvent, value)));
			}
		}
		
		public event CompleteHandler CompleteEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._completeEvent = ((CompleteHandler)(System.Delegate.Combine(this._completeEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._completeEvent = ((CompleteHandler)(System.Delegate.Remove(this._completeEvent, value)));
			}
		}
		
		public event ProgressHandler ProgressEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._progressEvent = ((ProgressHandler)(System.Delegate.Combine(this._progressEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._progressEvent = ((ProgressHandler)(System.Delegate.Remove(this._progressEvent, value)));
			}
		}
		
		public event CheckParentHandler CheckParentEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._checkParentEvent = ((CheckParentHandler)(System.Delegate.Combine(this._checkParentEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._checkParentEvent = ((CheckParentHandler)(System.Delegate.Remove(this._checkParentEvent, value)));
			}
		}
		
		public COperationInfo GetInfo()
		{
			// Description shown for the operation; it reports the old full path and only the new
			// name, not the new full path.
			return new COperationInfo("Renaming", string.Format("Renaming {0} to {1}", this._item.FullName, this._newName));
		}
	}
	
	/// <summary>
	/// Deletes one file or directory on an ESX host by asking its containing directory to delete a
	/// sub-item with that name.
	/// </summary>
	internal class CSshDeleteOperation : IOperation
	{
		
		private ESXFileSystemInfo _item;
		
		private ConfirmationHandler _confirmationEvent;
		
		private CompleteHandler _completeEvent;
		
		private ProgressHandler _progressEvent;
		
		private CheckParentHandler _checkParentEvent;

		public CSshDeleteOperation(ESXFileSystemInfo item)
		{
			this._item = item;
		}
		
		/// <summary>
		/// A directory is removed through its parent and a file through its own directory, each as
		/// a one-element name list; any other item type falls through and nothing is deleted.
		/// </summary>
		public void Do()
		{
			if (this._item is ESXDirectoryInfo)
			{
				(this._item as ESXDirectoryInfo).GetParent().DeleteSubItems(new string[] {
                    this._item.Name});
			}
			else
			{
				if (this._item is ESXFileInfo)
				{
					(this._item as ESXFileInfo).GetDirectory().DeleteSubItems(new string[] {
                        this._item.Name});
				}
			}
		}
		
		public void Cancel()
		{
		}
		
		public List<IFileSystemItem> GetSource()
		{
			return null;
		}
		
		public IFolderItem GetTarget()
		{
			return null;
		}
		
		public event ConfirmationHandler ConfirmationEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._confirmationEvent = ((ConfirmationHandler)(System.Delegate.Combine(this._confirmationEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._confirmationEvent = ((ConfirmationHandler)(System.Delegate.Remove(this._confirmationEvent, value)));
			}
		}
		
		public event CompleteHandler CompleteEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._completeEvent = ((CompleteHandler)(System.Delegate.Combine(this._completeEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._completeEvent = ((CompleteHandler)(System.Delegate.Remove(this._completeEvent, value)));
			}
		}
		
		public event ProgressHandler ProgressEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._progressEvent = ((ProgressHandler)(System.Delegate.Combine(this._progressEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._progressEvent = ((ProgressHandler)(System.Delegate.Remove(this._progressEvent, value)));
			}
		}
		
		public event CheckParentHandler CheckParentEvent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._checkParentEvent = ((CheckParentHandler)(System.Delegate.Combine(this._checkParentEvent, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._checkParentEvent = ((CheckParentHandler)(System.Delegate.Remove(this._checkParentEvent, value)));
			}
		}
		
		public COperationInfo GetInfo()
		{
			// The item is formatted through its ToString, unlike the rename description which uses
			// FullName.
			return new COperationInfo("Deleting", string.Format("Deleting \"{0}\"", this._item));
		}
	}
	
	/// <summary>
	/// Adapts a local System.IO directory to the folder-item interfaces; each item it hands out
	/// (parent, sub-folders, files) is a new wrapper, so no state is shared between wrappers.
	/// </summary>
	public class CLocalFolderItem : IFolderItem, IFileSystemItem, ILocalFileSystemViewItem
	{
		
		private DBManager.CDBHost _host;
		
		private System.IO.DirectoryInfo _directory;
		
		public DBManager.CDBHost Host
		{
			get
			{
				return this._host;
			}
		}
		
		public System.IO.FileSystemInfo FsItem
		{
			get
			{
				return this._directory;
			}
		}
		
		public string Name
		{
			get
			{
				return this._directory.Name;
			}
		}
		
		public string FullPath
		{
			get
			{
				return this._directory.FullName;
			}
		}
		
		public string DisplayPath
		{
			get
			{
				return this._directory.FullName;
			}
		}
		
		public IFolderItem ParentFolder
		{
			get
			{
				return new CLocalFolderItem(this._directory.Parent);
			}
		}
		
		/// <summary>
		/// Default transfer options; nothing is taken from the folder.
		/// </summary>
		public AgentProvider.TransferOpts GetTransferOptions()
		{
			return new AgentProvider.TransferOpts();
		}
		
		public CLocalFolderItem(System.IO.DirectoryInfo directory)
		{
			this._directory = directory;
		}
		
		/// <summary>
		/// Joins with a backslash, e.g. "C:\Data" and "x.vbk" give "C:\Data\x.vbk".
		/// </summary>
		public string CombinePath(string name)
		{
			return this._directory.FullName + "\\" + name;
		}
		
		public long GetSize()
		{
			return CommonTools.FileSystemEx.GetSize(this._directory);
		}
		
		/// <summary>
		/// Recursive delete: removes all contents and subfolders too.
		/// </summary>
		public void DeleteItem()
		{
			this._directory.Delete(true);
		}
		
		public IFolderItem MakeFolder(string name)
		{
			return new CLocalFolderItem(this._directory.CreateSubdirectory(name));
		}
		
		/// <summary>
		/// Appends to the caller's lists rather than replacing them, folders before files; pass
		/// empty lists to get only this folder's content.
		/// </summary>
		public void GetContent(List<IFolderItem> folders, List<IFileItem> files)
		{
			System.IO.DirectoryInfo[] dirs = this._directory.GetDirectories();
			System.IO.FileInfo[] fis = this._directory.GetFiles();
			foreach (System.IO.DirectoryInfo dir in dirs)
			{
				folders.Add(new CLocalFolderItem(dir));
			}
			foreach (System.IO.FileInfo fi in fis)
			{
				files.Add(new CLocalFileItem(fi));
			}
		}
		
		/// <summary>
		/// Scans all entries with an exact, case-sensitive name match and wraps the first hit as a
		/// folder or file item; returns null when no entry matches.
		/// </summary>
		public IFileSystemItem GetFileSystemItem(string name)
		{
			System.IO.FileSystemInfo[] fsInfos = this._directory.GetFileSystemInfos();
			foreach (System.IO.FileSystemInfo fsInfo in fsInfos)
			{
				if (fsInfo.Name == name)
				{
					if (fsInfo is System.IO.DirectoryInfo)
					{
						return new CLocalFolderItem(fsInfo as System.IO.DirectoryInfo);
					}
					else
					{
						return new CLocalFileItem(fsInfo as System.IO.FileInfo);
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Uses the first character of the full path as the drive letter, e.g. "D:\Backups" gives
		/// drive "D", and returns the space available to the current user on that drive.
		/// </summary>
		public long GetFreeSpace()
		{
			System.IO.DriveInfo drive = new System.IO.DriveInfo(this._directory.FullName[0].ToString());
			return drive.AvailableFreeSpace;
		}
	}
	
	/// <summary>
	/// Progress view that discards every update; the private constructor makes the shared Instance
	/// the only object, for callers that need a view but show none.
	/// </summary>
	public class NullOperationProgressView : IOperationProgressView
	{
		
		public static NullOperationProgressView Instance = new NullOperationProgressView();
		
		private CancelHandler _onCancel;

		private NullOperationProgressView()
		{
		}
		
		public void SetProgress(int percent)
		{
		}
		
		public void Complete()
		{
		}
		
		public void SetStatus(string statusText)
		{
		}
		
		public void SetError(string errorText)
		{
		}
		
		public void SetCaption(string captionText)
		{
		}
		
		public void SetButtonControlMode(ProgressControlMode mode)
		{
		}
		
		public void EnableControlButton(bool isEnable)
		{
		}
		
		public event CancelHandler OnCancel
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._onCancel = ((CancelHandler)(System.Delegate.Combine(this._onCancel, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._onCancel = ((CancelHandler)(System.Delegate.Remove(this._onCancel, value)));
			}
		}
		
		public void SetElapsedTime(string elapsedTime)
		{
		}
		
		public void SetTransferSpeed(string transferSpeed)
		{
		}
		
		public void SetRemainingTime(string remainingTime)
		{
		}
		
		public void SetRestoreSizeRatio(string restoreSizeRatio)
		{
		}
		
		public void SetFilesRemaining(string filesRemaining)
		{
		}
	}
	
	/// <summary>
	/// Forwards every call to an inner progress view and re-publishes the inner view's cancel
	/// notification as its own OnCancel.
	/// </summary>
	public class OperationProgressViewWrapper : IOperationProgressView
	{
		
		private IOperationProgressView progressForm;
		
		private CancelHandler _onCancel;

		public OperationProgressViewWrapper(IOperationProgressView progressForm)
		{
			this.progressForm = progressForm;
			// Subscribing here is what lets cancel clicks on the inner view reach the wrapper's
			// subscribers; it also keeps the wrapper reachable from the inner view for as long as
			// that view lives.
			this.progressForm.OnCancel += RaiseOnCancel;
		}
		
		public void SetProgress(int percent)
		{
			this.progressForm.SetProgress(percent);
		}
		
		public void Complete()
		{
			this.progressForm.Complete();
		}
		
		public void SetStatus(string statusText)
		{
			this.progressForm.SetStatus(statusText);
		}
		
		public void SetError(string errorText)
		{
			this.progressForm.SetError(errorText);
		}
		
		public void SetCaption(string captionText)
		{
			this.progressForm.SetCaption(captionText);
		}
		
		public void SetButtonControlMode(ProgressControlMode mode)
		{
			this.progressForm.SetButtonControlMode(mode);
		}
		
		public void EnableControlButton(bool isEnable)
		{
			this.progressForm.EnableControlButton(isEnable);
		}
		
		/// <summary>
		/// Raises only when someone subscribed, since invoking a null delegate would throw
		/// NullReferenceException.
		/// </summary>
		private void RaiseOnCancel()
		{
			if (this._onCancel != null)
			{
				this._onCancel();
			}
		}
		
		public event CancelHandler OnCancel
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this._onCancel = ((CancelHandler)(System.Delegate.Combine(this._onCancel, value)));
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this._onCancel = ((CancelHandler)(System.Delegate.Remove(this._onCancel, value)));
			}
		}
		
		public void SetElapsedTime(string elapsedTime)
		{
			this.progressForm.SetElapsedTime(elapsedTime);
		}
		
		public void SetTransferSpeed(string transferSpeed)
		{
			this.progressForm.SetTransferSpeed(transferSpeed);
		}
		
		public void SetRemainingTime(string remainingTime)
		{
			this.progressForm.SetRemainingTime(remainingTime);
		}
		
		public void SetRestoreSizeRatio(string restoreSizeRatio)
		{
			this.progressForm.SetRestoreSizeRatio(restoreSizeRatio);
		}
		
		public void SetFilesRemaining(string filesRemaining)
		{
			this.progressForm.SetFilesRemaining(filesRemaining);
		}
	}
	
	/// <summary>
	/// Coordinates catalogue and disk for backup deletion and import, working on its own CDBManager
	/// over the MainDs dataset passed in.
	/// </summary>
	public class CBackupManager
	{
		
		private DBManager.CDBManager _dbMan;
		
		public CBackupManager(DBManager.MainDs mainDs)
		{
			this._dbMan = new DBManager.CDBManager(mainDs);
		}
		
		/// <summary>
		/// Removes a backup's files from the host and then its catalogue rows; for replicas it also
		/// unregisters and deletes each replicated VM's data directory. The catalogue row is
		/// deleted only after all disk steps succeed, so an exception from the file commander or
		/// the SOAP connection leaves the catalogue entry in place. The commander is disposed on
		/// every path by the using block.
		/// </summary>
		public void DeleteBackup(DBManager.CDBHost host, System.Guid backupId, bool isReplica)
		{
			using (IFileCommander fileCommander = FileCommanderFactory.GetCommander(host, false))
			{
				DBManager.CDBBackup backup = DBManager.CDBBackup.Get(this._dbMan, backupId);
				CommonTools.LogFile.AppendToLog(1, "Deleting backup {{{0}}}, JobName \"{1}\", JobType \"{2}\", FileName \"{3}\"", new object[] {
                        backupId.ToString(),
                        backup.JobName,
                        backup.JobType,
                        backup.FileName});
				// Files go first, including those of every chained rollback (see
				// DeleteBackupFromDisk).
				this.DeleteBackupFromDisk(backup, fileCommander, isReplica);
				if (isReplica)
				{
					System.Collections.Generic.List<DBManager.CDBObjectInBackup> objs = backup.GetObjectsInBackup();
					foreach (DBManager.CDBObjectInBackup obj in objs)
					{
						// Each replicated VM lives in the directory holding its file; a directory
						// already gone is skipped, so a repeated delete gets past this loop.
						string dataDir = fileCommander.GetDir(obj.FileName);
						if (fileCommander.IsExists(dataDir))
						{
							// When no .vmx is present GetVmxFile returns an empty name, so the
							// path passed on is just the directory combined with an empty name.
							string vmxFile = fileCommander.CombinePath(dataDir, this.GetVmxFile(fileCommander, dataDir));
							// Unregistering comes before removing the directory so the host no
							// longer lists a VM whose files are being deleted.
							this.UnregisterVM(host, vmxFile);
							CommonTools.LogFile.AppendToLog(1, "Deleting directory \"{0}\"", new object[] {
                                    dataDir});
							fileCommander.DeleteDir(dataDir);
						}
					}
				}
				this._dbMan.DeleteBackupFromBase(backup);
				CommonTools.LogFile.AppendToLog(1, "Backup {{{0}}} successfully deleted", new object[] {
                        backupId.ToString()});
			}
		}
		
		/// <summary>
		/// Returns the first entry whose name ends in .vmx, compared in lower case so "VM.VMX" also
		/// matches; returns "" when none does.
		/// </summary>
		private string GetVmxFile(IFileCommander commander, string dir)
		{
			System.Collections.Generic.List<FSItem> content = commander.GetContent(dir);
			foreach (FSItem item in content)
			{
				if (item.Name.ToLower().EndsWith(".vmx"))
				{
					return item.Name;
				}
			}
			return "";
		}
		
		/// <summary>
		/// Opens a SOAP connection to the host, finds the VM whose configuration path equals
		/// vmxPath in the folder and VM hierarchy, and unregisters it; an unmatched path is
		/// ignored. The connection is disposed afterwards.
		/// </summary>
		private void UnregisterVM(DBManager.CDBHost host, string vmxPath)
		{
			using (CSoapConnection conn = SSoapConnection.Create(host.GetSoapConnHost()))
			{
				CVm vm = CHierarchyHelper.FindVmByVmxScPath(conn.GetHierarchy().FoldersAndVms(), vmxPath);
				if (vm != null)
				{
					conn.UnregisterVM(vm.Ref);
				}
			}
		}
		
		/// <summary>
		/// Recurses into the rollback returned by FindRollback before handling this backup, so for
		/// a chain where A's rollback is B and B's is C, files are removed in the order C, B, A.
		/// Plain backups delete their single backup file if a name is recorded; replicas delete
		/// every object file listed for the backup.
		/// </summary>
		private void DeleteBackupFromDisk(DBManager.CDBBackup backup, IFileCommander fileCommander, bool isReplica)
		{
			DBManager.CDBBackup rollbackBackup = backup.FindRollback();
			if (rollbackBackup != null)
			{
				this.DeleteBackupFromDisk(rollbackBackup, fileCommander, isReplica);
			}
			if (!isReplica)
			{
				if (!backup.FileNameIsNull())
				{
					fileCommander.DeleteFile(backup.FileNameFromObject);
				}
			}
			else
			{
				System.Collections.Generic.List<DBManager.CDBObjectInBackup> objsInBackup = backup.GetObjectsInBackup();
				foreach (DBManager.CDBObjectInBackup objInBackup in objsInBackup)
				{
					fileCommander.DeleteFile(objInBackup.FileName);
				}
			}
		}
		
		/// <summary>
		/// Drops only the catalogue rows; unlike DeleteBackup, no file on disk is touched.
		/// </summary>
		public void RemoveBackup(System.Guid backupId)
		{
            CommonTools.LogFile.AppendToLog(1, "Removing backup {{{0}}}", new object[] { backupId.ToString() });
			this._dbMan.DeleteBackupFromBase(DBManager.CDBBackup.Find(this._dbMan, backupId));
		}
		
		/// <summary>
		/// Negated comparison so sorting puts the newest date first.
		/// </summary>
		private int CompareTime(System.DateTime x, System.DateTime y)
		{
			return -x.CompareTo(y);
		}
		
		/// <summary>
		/// Sorting with the reversed comparer puts the latest date at index 0, e.g. days 1, 5, 3
		/// sort to 5, 3, 1 and day 5 is returned. An empty list would throw on dates[0];
		/// ImportBackup rejects an empty VM list before calling this.
		/// </summary>
		private System.DateTime GetMaxDate(System.Collections.Generic.List<CVbkVm> vms)
		{
			System.Collections.Generic.List<System.DateTime> dates = new System.Collections.Generic.List<System.DateTime>();
			foreach (CVbkVm vm in vms)
			{
				dates.Add(vm.Date);
			}
			dates.Sort(new System.Comparison<System.DateTime>(this.CompareTime));
			return dates[0];
		}

		/// <summary>
		/// Copies file size, data size and the dedup and compression ratios into the backup record;
		/// any failure is only logged, so missing statistics never abort an import.
		/// </summary>
		private void SetStats(CVbk vbkFile, DBManager.CDBBackup dbBackup)
		{
			try
			{
				AgentProvider.AgentClientProtocol.StatInfo stats = vbkFile.GetStats();
				dbBackup.SetStats(new DBManager.CBackupStats(stats.FileSize, stats.DataSize, stats.DedupRatio, stats.CompressRatio));
			}
			catch (System.Exception e)
			{
				CommonTools.CCatcher.Write(e);
			}
		}
		
		/// <summary>
		/// Registers an existing backup file and its rollback files in the catalogue. The VM list
		/// validates the file, the duplicate check prevents a second record for the same host and
		/// path, and the backup and rollback records exist before any VM so restore points have a
		/// row to attach to. Any exception that escapes rejects every unsaved dataset change and is
		/// rethrown wrapped with host and file.
		/// </summary>
		public CImportResult ImportBackup(DBManager.CDBHost host, string vbkFilePath)
		{
			CImportResult result;
			try
			{
				CommonTools.LogFile.AppendToLog(1, "Starting import vbk \"{0}\"", new object[] {
                        vbkFilePath});
				result = new CImportResult();
				DBManager.CDBHost bkpHost = host;
				using (CVbkManager vbkMgr = new CVbkManager(bkpHost))
				{
					CVbk file = vbkMgr.GetVbk(vbkFilePath);
					System.Collections.Generic.List<CVbkVm> vms = file.GetVMs();
					// GetVMs swallows per-directory errors, so an unreadable file shows up here as
					// an empty list.
					if (vms.Count == 0)
					{
						throw new CommonTools.CommonException("Unknown VBK format");
					}
					result.AddVMs(vms);
					if (DBManager.CDBBackup.Find(this._dbMan, bkpHost.Id, vbkFilePath) != null)
					{
						throw new CommonTools.CommonException("Backup \"{0}\" already exists", new object[] {
                                vbkFilePath});
					}
					DBManager.CDBBackup bkp;
					// The job is reused only when the first VM's backup id is unknown to the
					// catalogue and its job exists and is bound to this host and path; in every
					// other case the record gets an empty job id and a fresh name derived from the
					// VM's job name.
					if (DBManager.CDBBackup.Find(this._dbMan, vms[0].BackupId) == null)
					{
						DBManager.CDBJob jobObj = DBManager.CDBJob.Find(this._dbMan, vms[0].JobId);
						if (jobObj != null && jobObj.IsBindToBackup(bkpHost.Id, vbkFilePath))
                        {
							bkp = DBManager.CDBBackup.Create(this._dbMan, bkpHost.Id, vbkFilePath, this.GetMaxDate(vms), null, vms[0].JobId, jobObj.Name, 0, file.GetVersion());
						}
						else
						{
							// Name example: with "Daily_imported" and "Daily_imported1" already
							// present, GenerateName yields "Daily_imported2".
							bkp = DBManager.CDBBackup.Create(this._dbMan, bkpHost.Id, vbkFilePath, this.GetMaxDate(vms), null, System.Guid.Empty, this.GenerateName(vms[0].JobName + "_imported"), 0, file.GetVersion());
						}
					}
					else
					{
						bkp = DBManager.CDBBackup.Create(this._dbMan, bkpHost.Id, vbkFilePath, this.GetMaxDate(vms), null, System.Guid.Empty, this.GenerateName(vms[0].JobName + "_imported"), 0, file.GetVersion());
					}
					SetStats(file, bkp);
					// Each rollback file becomes a rollback of the previous record, since bkp is
					// reassigned, so records chain in the order GetVrbs returns; each date comes
					// from the timestamp in the file name.
					System.Collections.Generic.List<string> vrbs = file.GetVrbs();
					foreach (string vrbFile in vrbs)
					{
						CVbk vrb = vbkMgr.GetVbk(vrbFile);
						bkp = bkp.CreateRollback(vrbFile, vrb.GetDateFromFileName());
						SetStats(vrb, bkp);
					}
					// After the loop bkp points at the last rollback, so the main backup record is
					// looked up again by host and path.
					bkp = DBManager.CDBBackup.Get(this._dbMan, bkpHost.Id, vbkFilePath);
					foreach (CVbkVm vm in vms)
					{
						CVbkVm restorePoint = vm;
						DBManager.CDBBackup backup = bkp;
						CommonTools.LogFile.AppendToLog(1, "Adding VM \"{0}\"", new object[] {
                                vm.Name});
						try
						{
							// Follows the VM's restore points backwards through GetPrevious, one
							// object row per point; each earlier point is attached to the record
							// whose path is the original file's directory combined with that
							// point's file name, so earlier points must sit in the same directory.
							while (restorePoint != null)
							{
								CommonTools.LogFile.AppendToLog(1, "Adding restore point for VM \"{0}\"", new object[] {
                                        vm.Name});
								DBManager.CDBHost objHost = DBManager.CDBHost.Find(this._dbMan, restorePoint.HostName);
								// Hosts named in the backup but unknown to the catalogue are
								// created as VMware hosts.
								if (objHost == null)
								{
									objHost = DBManager.CDBHost.Create(this._dbMan, restorePoint.HostName, "ha-host", DBManager.CDBHost.EType.EVmWare);
								}
								DBManager.CDBObject obj = DBManager.CDBObject.FindOrCreate(this._dbMan, objHost.Id, restorePoint.Name, restorePoint.ObjectId, restorePoint.ObjectType, "VirtualMachine");
								obj.AddToBackup(backup, restorePoint.InsideDir, restorePoint.Corrupted, restorePoint.IsFull, restorePoint.CreationTime);
								// Corrupted points are still recorded with their flag, but they
								// are not counted and they mark the result as having errors.
								if (!restorePoint.Corrupted)
								{
									result.IncRestorePoint(vm);
								}
								else
								{
									CommonTools.LogFile.AppendToLog(String.Format("VM '{0}' in '{1}' file is currupted", restorePoint.Name, restorePoint.Vbk.FilePath));
									result.SetHasError();
								}
								restorePoint = restorePoint.GetPrevious();
								if (restorePoint != null)
								{
									backup = DBManager.CDBBackup.Get(this._dbMan, bkpHost.Id, restorePoint.Vbk.Manager.FileCommander.CombinePath(restorePoint.Vbk.Manager.FileCommander.GetDir(vbkFilePath), restorePoint.Vbk.FileName));
								}
							}
						}
						catch (System.Exception e)
						{
							// A failure skips only the rest of this VM's chain; points already
							// added stay, other VMs continue, and the VM keeps its place in the
							// result count, which reports that there were errors.
							result.SetHasError();
							CommonTools.CCatcher.Write(new CommonTools.CommonException(e, "Skipping import VM \"{0}\"", new object[] {
                                        restorePoint.Name}));
						}
					}
				}
				host.DbManager.Save();
				CommonTools.LogFile.AppendToLog(1, "Completing import vbk \"{0}\"", new object[] {
                        vbkFilePath});
			}
			catch (System.Exception e)
			{
                this._dbMan.MainDS.RejectChanges();
                throw new CommonTools.CommonException(e, "Failed to import backup, host \"{0}\", file \"{1}\"", new object[] { host.Name, vbkFilePath });
			}
			return result;
		}
		
		/// <summary>
		/// Appends "", "1", "2", ... to name until no row in the Backups table has that job_name;
		/// the check covers every row in the dataset, including ones not yet saved.
		/// </summary>
		private string GenerateName(string name)
		{
			string suffix = "";
			int suffixCounter = 1;
			bool isExist = false;
			while (true)
			{
				foreach (DBManager.MainDs.BackupsRow backup in this._dbMan.MainDS.Backups.Rows)
				{
					if (backup.job_name == name + suffix)
					{
						isExist = true;
					}
				}
				if (!isExist)
				{
					return name + suffix;
				}
				suffix = suffixCounter.ToString();
				suffixCounter++;
                // Reset so the next candidate is judged only on its own matches.
                isExist = false;
			}
		}
	}
	
	/// <summary>
	/// Collects per-VM restore-point counts and an error flag for one import, keyed by host name,
	/// VM name and object id joined with "/".
	/// </summary>
	public class CImportResult
	{
		
		private bool _hasError;
		
		private System.Collections.Generic.Dictionary<string, int> _vmRestorePointsCount = new System.Collections.Generic.Dictionary<string, int>();
		
		public CImportResult()
		{
		}
		
		/// <summary>
		/// Every VM starts at zero; Dictionary.Add throws ArgumentException if two VMs share host,
		/// name and object id.
		/// </summary>
		public void AddVMs(System.Collections.Generic.List<CVbkVm> vbkVMs)
		{
			foreach (CVbkVm vbkVM in vbkVMs)
			{
				this._vmRestorePointsCount.Add(vbkVM.HostName + "/" + vbkVM.Name + "/" + vbkVM.ObjectId, 0);
			}
		}
		
		/// <summary>
		/// The key must have been registered by AddVMs first, otherwise the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		public void IncRestorePoint(CVbkVm vm)
		{
			string key;
			key = vm.HostName + "/" + vm.Name + "/" + vm.ObjectId;
			this._vmRestorePointsCount[key] = this._vmRestorePointsCount[key] + 1;
		}
		
		public void SetHasError()
		{
			this._hasError = true;
		}
		
		/// <summary>
		/// The number reported is how many VMs were registered, whether or not any of their restore
		/// points were counted.
		/// </summary>
		public string FormatMessage()
		{
			string message = "";
            message += this._vmRestorePointsCount.Count  + " virtual machine(s) have been successfully imported";
            if (this._hasError)
            {
                message += "\nThere were some errors during backup import operation. Please see log file for details.";
            }
			return message;
		}
	}
	
	/// <summary>
	/// Helpers for replica jobs: restoring VM control files from a backup and pointing a .vmx
	/// file's disks at a new datastore path.
	/// </summary>
	internal static class SReplicaHelper
	{
		
		/// <summary>
		/// Restores into dir every file listed in the backup summary whose name has a control
		/// extension, using only the file-name part, so the source's directories are flattened.
		/// </summary>
		public static void RestoreAllControlled(IFileCommander fileComm, ManagerLib.BackupSummary sum, string backupFilename, string dir, AgentProvider.BackupClient client)
		{
			foreach (ManagerLib.BackupSummary.FilesRow row in sum.Files)
			{
				if (IsControlledExt(row.filename))
				{
					RestoreControlledFile(fileComm, backupFilename, System.IO.Path.GetFileName(row.filename), dir, client);
				}
			}
		}
		
		/// <summary>
		/// Restores one file by name into dir; a failure is logged and swallowed so the loop in
		/// RestoreAllControlled moves on to the next file.
		/// </summary>
		public static void RestoreControlledFile(IFileCommander fileComm, string backupFilename, string fileOnly, string dir, AgentProvider.BackupClient client)
		{
			try
			{
				CommonTools.LogFile.AppendToLog(1, "Restoring controlled file \"{0}\" from \"{1}\"", new object[] {
                        fileOnly,
                        backupFilename});
				client.RestoreLocalFile(backupFilename, "", fileOnly, fileComm.CombinePath(dir, fileOnly), "365");
			}
			catch (System.Exception e)
			{
				CommonTools.CCatcher.Write(e);
			}
		}
		
		/// <summary>
		/// Case-insensitive suffix test against VMX, LOG, VMSD and VMXF, checked without a leading
		/// dot; "vm.vmx" and "vmware.log" match while "disk.vmdk" does not.
		/// </summary>
		public static bool IsControlledExt(string filename)
		{
			System.Collections.Generic.List<string> ctrls = new System.Collections.Generic.List<string>();
			ctrls.AddRange(new string[] {
                    "VMX",
                    "LOG",
                    "VMSD",
                    "VMXF"});
			System.Predicate<string> pred = delegate(string ex)
			{
				if (filename.ToUpper().EndsWith(ex.ToUpper()))
				{
					return true;
				}
				return false;
			} ;
			return !string.IsNullOrEmpty(ctrls.Find(pred));
		}
		
		/// <summary>
		/// Reads the .vmx text through an agent started between the two hosts, replaces the path of
		/// each SCSI disk on a line matching vmdk with dataStorePath plus the disk's file name, and
		/// writes the text back. dataStorePath is concatenated directly, so it needs its trailing
		/// separator.
		/// </summary>
		public static void UpdateVmxDiskPaths(IFileCommander fileComm, DBManager.CDBHost localHost, DBManager.CDBHost vmxHost, string vmxFilePath, string dataStorePath)
		{
			CommonTools.LogFile.AppendToLog(1, "Updating vmx disk paths. Host: \"{0}\", VMX: \"{1}\"", new object[] {
                    vmxHost.Name,
                    vmxFilePath});
			using (AgentProvider.BackupClient client = ClientFactoryEx.StartClientServer(vmxHost, localHost, false, "CylenoAgent"))
			{
				string file = client.File2Text(fileComm.LinkToAgentPath(vmxFilePath), 16384);
				char newLine = '\n';
				string[] lines = file.Split(new char[] {
                        newLine});
				foreach (string line in lines)
				{
                    Regex rx = new Regex("(.vmdk)", RegexOptions.IgnoreCase); 
					Match match = rx.Match(line);
					if (match.Success)
					{
                        Regex rx2 = new Regex(@"(scsi\d+:\d+.fileName = )", RegexOptions.IgnoreCase);
						// Split keeps the captured key, so a single match yields three parts: text
						// before the key, the key, and the value. Example: scsi0:0.fileName =
						// "/vmfs/volumes/a/vm/disk.vmdk" with dataStorePath "/vmfs/volumes/b/"
						// becomes "/vmfs/volumes/b/disk.vmdk" in quotes. Lines giving any other
						// part count are left alone.
						string[] keyVal = rx2.Split(line);
						if (keyVal.Length == 3)
						{
							string fullDiskPath = keyVal[2].Trim(new char[] {
                                    '\"'});
							string diskFileName = System.IO.Path.GetFileName(fullDiskPath);
							// Replace works on the whole text, so every occurrence of that value
							// changes, not only this line.
							file = file.Replace(keyVal[2], "\"" + dataStorePath + diskFileName + "\"");
						}
					}
				}
				client.Text2File(fileComm.LinkToAgentPath(vmxFilePath), file);
			}
		}
	}
	
	/// <summary>
	/// Handle to one backup file reached through a CVbkManager; all reads go through the manager
	/// and its file commander, and the object itself only holds the path.
	/// </summary>
	public class CVbk
	{
		
		private CVbkManager _manager;
		
		private string _filePath;
		
		public CVbkManager Manager
		{
			get
			{
				return this._manager;
			}
		}
		
		public string FileName
		{
			get
			{
				return System.IO.Path.GetFileName(this._filePath);
			}
		}
		
		public string Name
		{
			get
			{
				return System.IO.Path.GetFileNameWithoutExtension(this._filePath);
			}
		}
		
		public string FileDir
		{
			get
			{
				return this._manager.FileCommander.GetDir(this._filePath);
			}
		}
		
		public string FilePath
		{
			get
			{
				return this._filePath;
			}
		}
		
		public CVbk(CVbkManager manager, string filePath)
		{
			this._manager = manager;
			this._filePath = filePath;
		}
		
		public bool IsExists()
		{
			return this._manager.FileCommander.IsExists(this._filePath);
		}
		
		/// <summary>
		/// Lists files in the backup's directory whose name is this backup's name followed by a
		/// timestamp and the vrb extension. Splitting on the timestamp leaves the text before it in
		/// parts[0], which must equal Name ignoring case; a name without a timestamp stays whole
		/// and matches only if it equals Name. Results are full paths sorted by VrbStringComparer.
		/// </summary>
		public System.Collections.Generic.List<string> GetVrbs()
		{
			System.Collections.Generic.List<string> results = new System.Collections.Generic.List<string>();
			string dir = this._manager.FileCommander.GetDir(this._filePath);
			System.Collections.Generic.List<FSItem> files = this._manager.FileCommander.GetContent(dir);
            foreach (FSItem file in files)
			{
                string[] parts = System.Text.RegularExpressions.Regex.Split(file.Name, @"([0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}[0-9]{2}[0-9]{2}.vrb)");
                if (parts[0].Equals(Name, StringComparison.InvariantCultureIgnoreCase))
				{
					results.Add(this._manager.FileCommander.CombinePath(dir, file.Name));
				}
            }
			results.Sort(new VrbStringComparer());
			return results;
		}
		
		/// <summary>
		/// Split with six capture groups returns the text before the match, then year, month, day,
		/// hour, minute and second as parts[1] to parts[6]. A file name without the timestamp
		/// leaves a single part, and the indexing throws.
		/// </summary>
		public System.DateTime GetDateFromFileName()
		{
			string[] parts = System.Text.RegularExpressions.Regex.Split(FileName, @"([0-9]{4})-([0-9]{2})-([0-9]{2})T([0-9]{2})([0-9]{2})([0-9]{2})");
			return new System.DateTime(int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), int.Parse(parts[5]), int.Parse(parts[6]));
		}
		
		public CVbkVm GetVm(string insideDir)
		{
			return new CVbkVm(this, insideDir);
		}
		
		/// <summary>
		/// Builds one VM per inside directory; a directory whose VM cannot be read is logged and
		/// left out.
		/// </summary>
		public System.Collections.Generic.List<CVbkVm> GetVMs()
		{
			System.Collections.Generic.List<CVbkVm> results = new System.Collections.Generic.List<CVbkVm>();
			foreach (string insideDir in this.GetInsideDirs())
			{
				try
				{
					results.Add(this.GetVm(insideDir));
				}
				catch (System.Exception e)
				{
					CommonTools.CCatcher.Write(e);
				}
			}
			return results;
		}
		
		/// <summary>
		/// Keeps, for each listed entry name containing a space, text, a backslash and more text,
		/// the text between the first space and the last backslash, e.g. " vm1\disk.vmdk" gives
		/// "vm1".
		/// </summary>
		private Set<string> GetInsideDirs()
		{
			Set<string> results = new Set<string>();
			System.Collections.Generic.List<AgentProvider.BackupFileInfo> files = this._manager.GetFileDirectory(this._filePath);
			System.Text.RegularExpressions.Match match;
			foreach (AgentProvider.BackupFileInfo file in files)
			{
				match = System.Text.RegularExpressions.Regex.Match(file.Name, @" (.+)\\(.+)");
				if (match.Success)
				{
					results.Add(match.Groups[1].ToString());
				}
			}
			return results;
		}
		
		public int GetVersion()
		{
			return this._manager.GetVersion(this._filePath);
		}
		
		public AgentProvider.AgentClientProtocol.StatInfo GetStats()
		{
			return this._manager.GetStats(this._filePath);
		}
	}
}
