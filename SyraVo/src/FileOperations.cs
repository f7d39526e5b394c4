/*
 * Creates the file operations for items of each kind (local, ESX over SSH, datastore), known by
 * their view-item interface, and runs an operation while reporting to a progress view. The copy
 * walks the source folders itself and hands each file to the item operation of the target's kind.
 */
using System;
using System.Collections.Generic;
using CommonTools;

namespace SyraVo
{
	public static class FileOperations
	{
		public static IOperation CreateDeleteOperation(IFileSystemItem item)
		{
			if (item is ILocalFileSystemViewItem)
				return new CLocalDeleteOperation((item as ILocalFileSystemViewItem).FsItem);
			if (item is ISshFileSystemViewItem)
				return new CSshDeleteOperation((item as ISshFileSystemViewItem).FsItem);
			if (item is ISoapFileSystemViewItem)
				return new CSoapDeleteOperation((item as ISoapFileSystemViewItem).FsItem);
			throw new NotSupportedException();
		}

		public static IOperation CreateRenameOperation(IFileSystemItem item, string newName)
		{
			if (item is ILocalFileSystemViewItem)
				return new CLocalRenameOperation((item as ILocalFileSystemViewItem).FsItem, newName);
			if (item is ISshFileSystemViewItem)
				return new CSshRenameOperation((item as ISshFileSystemViewItem).FsItem, newName);
			if (item is ISoapFileSystemViewItem)
				return new CSoapRenameOperation((item as ISoapFileSystemViewItem).FsItem, newName);
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sources and target must be of one kind; the target's kind picks the item operation.
		/// </summary>
		public static IOperation CreateCopyOperation(List<IFileSystemItem> sourceItems, IFolderItem targetFolder)
		{
			IItemOperation itemOperation;
			if (targetFolder is ILocalFileSystemViewItem)
				itemOperation = new CLocalTransferItemOperation();
			else if (targetFolder is ISshFileSystemViewItem)
				itemOperation = new CSshTransferItemOperation();
			else if (targetFolder is ISoapFileSystemViewItem)
				itemOperation = new CSoapTransferItemOperation();
			else
				throw new NotSupportedException();
			foreach (IFileSystemItem item in sourceItems)
				if (GetKind(item) != GetKind(targetFolder))
					throw new NotSupportedException();
			return new CCopyOperation(sourceItems, targetFolder, itemOperation);
		}

		private static int GetKind(IFileSystemItem item)
		{
			return item is ILocalFileSystemViewItem ? 1 : item is ISshFileSystemViewItem ? 2 : item is ISoapFileSystemViewItem ? 3 : 0;
		}

		/// <summary>
		/// Runs the operation on this thread: caption and status come from GetInfo, progress goes to
		/// the view, the view's cancel cancels the operation, and a failure or cancel is shown as
		/// the view's error; otherwise the view is completed.
		/// </summary>
		public static void Run(IOperation operation, IOperationProgressView view)
		{
			COperationInfo info = operation.GetInfo();
			view.SetCaption(info.Caption);
			view.SetStatus(info.Status);
			view.SetButtonControlMode(ProgressControlMode.Cancel);
			CancelHandler cancel = new CancelHandler(operation.Cancel);
			ProgressHandler progress = new ProgressHandler(view.SetProgress);
			view.OnCancel += cancel;
			operation.ProgressEvent += progress;
			try
			{
				operation.Do();
				view.SetProgress(100);
				view.Complete();
			}
			catch (Exception ex)
			{
				LogFile.AppendToLog(LogFile.Severity.Error, "{0} failed: {1}", info.Status, ex);
				view.SetError(ex.Message);
			}
			finally
			{
				operation.ProgressEvent -= progress;
				view.OnCancel -= cancel;
				view.SetButtonControlMode(ProgressControlMode.Close);
			}
		}
	}

	/// <summary>
	/// Copies files and folders into a target folder: folders are made in the target and walked,
	/// files go through the item operation. A name the target already holds is put to
	/// ConfirmationEvent. Progress is the share of the sources' total size done.
	/// </summary>
	internal class CCopyOperation : IOperation
	{
		private List<IFileSystemItem> _sourceItems;
		private IFolderItem _targetFolder;
		private IItemOperation _itemOperation;
		private long _totalSize;
		private long _doneSize;
		private long _fileSize;
		private volatile bool _cancelled;

		public CCopyOperation(List<IFileSystemItem> sourceItems, IFolderItem targetFolder, IItemOperation itemOperation)
		{
			_sourceItems = sourceItems;
			_targetFolder = targetFolder;
			_itemOperation = itemOperation;
		}

		public void Do()
		{
			Exception error = null;
			_itemOperation.ProgressEvent += OnItemProgress;
			try
			{
				string target = _targetFolder.FullPath.Replace('\\', '/') + "/";
				foreach (IFileSystemItem item in _sourceItems)
					if (item is IFolderItem && target.StartsWith(item.FullPath.Replace('\\', '/').TrimEnd('/') + "/", StringComparison.Ordinal))
						throw new CommonException("Cannot copy \"{0}\" into itself", item.DisplayPath);
				foreach (IFileSystemItem item in _sourceItems)
					_totalSize += item.GetSize();
				_itemOperation.Before(_sourceItems, _targetFolder);
				foreach (IFileSystemItem item in _sourceItems)
					CopyItem(item, _targetFolder);
				_itemOperation.After(_sourceItems, _targetFolder);
			}
			catch (Exception ex)
			{
				error = ex;
				throw;
			}
			finally
			{
				_itemOperation.ProgressEvent -= OnItemProgress;
				if (CompleteEvent != null)
					CompleteEvent(new CCompleteInfo(error));
			}
		}

		private void CopyItem(IFileSystemItem item, IFolderItem folder)
		{
			if (_cancelled)
				throw new TerminatedByUserException();
			IFileSystemItem existing = folder.GetFileSystemItem(item.Name);
			if (existing != null)
			{
				if (existing.FullPath == item.FullPath)
					throw new CommonException("Cannot copy \"{0}\" onto itself", item.DisplayPath);
				EConfirmationDisplayType displayType = item is IFolderItem ? EConfirmationDisplayType.Folder : EConfirmationDisplayType.File;
				if (ConfirmationEvent == null)
					throw new CommonException(displayType == EConfirmationDisplayType.Folder ?
						"A folder with the same name already exists" : "A file with the same name already exists");
				EConfirmFileReplace answer = ConfirmationEvent(new CConfirmationInfo(item, existing, displayType));
				if (answer == EConfirmFileReplace.Skip)
					return;
				if (answer == EConfirmFileReplace.Cancel)
					throw new TerminatedByUserException();
				if (!(item is IFolderItem && existing is IFolderItem))
				{
					existing.DeleteItem();
					existing = null;
				}
			}
			if (item is IFolderItem)
			{
				IFolderItem newFolder = existing != null ? existing as IFolderItem : folder.MakeFolder(item.Name);
				List<IFolderItem> folders = new List<IFolderItem>();
				List<IFileItem> files = new List<IFileItem>();
				(item as IFolderItem).GetContent(folders, files);
				foreach (IFolderItem subFolder in folders)
					CopyItem(subFolder, newFolder);
				foreach (IFileItem file in files)
					CopyItem(file, newFolder);
				return;
			}
			_fileSize = item.GetSize();
			try
			{
				_itemOperation.Do(item as IFileItem, folder, item.Name);
			}
			catch (Exception)
			{
				try
				{
					_itemOperation.Cleanup(item, folder, item.Name);
				}
				catch (Exception cleanupError)
				{
					CCatcher.Write(cleanupError);
				}
				throw;
			}
			_doneSize += _fileSize;
			RaiseProgress(0);
		}

		private void OnItemProgress(CopyEventArgs e)
		{
			RaiseProgress(e.Percent);
			if (_cancelled && e.IsCancelable)
				e.Cancel = true;
		}

		private void RaiseProgress(int filePercent)
		{
			if (ProgressEvent != null)
				ProgressEvent(_totalSize == 0 ? 100 :
					(int)((_doneSize + _fileSize * filePercent / 100.0) * 100.0 / _totalSize));
		}

		public void Cancel()
		{
			_cancelled = true;
			_itemOperation.Cancel();
		}

		public List<IFileSystemItem> GetSource()
		{
			return _sourceItems;
		}

		public IFolderItem GetTarget()
		{
			return _targetFolder;
		}

		public event ConfirmationHandler ConfirmationEvent;
		public event CompleteHandler CompleteEvent;
		public event ProgressHandler ProgressEvent;
		public event CheckParentHandler CheckParentEvent;

		public COperationInfo GetInfo()
		{
			return new COperationInfo("Copying", String.Format("Copying to {0}", _targetFolder.DisplayPath));
		}
	}
}
