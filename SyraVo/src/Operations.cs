/*
 * Declares file operations and what they report: an operation as a whole (IOperation), the step
 * that moves one file of a copy (IItemOperation), their descriptions, progress, confirmation and
 * completion data, and the progress view that an operation reports to.
 */
using System;
using System.Collections.Generic;

namespace SyraVo
{
	public delegate void ProgressHandler(int percent);
	public delegate void ItemProgressHandler(CopyEventArgs e);

	public interface IOperation
	{
		void Do();
		void Cancel();
		List<IFileSystemItem> GetSource();
		IFolderItem GetTarget();
		event ConfirmationHandler ConfirmationEvent;
		event CompleteHandler CompleteEvent;
		event ProgressHandler ProgressEvent;
		event CheckParentHandler CheckParentEvent;
		COperationInfo GetInfo();
	}

	/// <summary>
	/// Moves single files for a copy: Before and After frame the whole copy, Do copies one file
	/// under newName, and Cleanup removes what a failed or cancelled Do left.
	/// </summary>
	public interface IItemOperation
	{
		void Before(List<IFileSystemItem> sourceItems, IFolderItem targetContainer);
		void Do(IFileItem sourceFile, IFolderItem targetFolder, string newName);
		void Cleanup(IFileSystemItem sourceItem, IFolderItem targetContainer, string newName);
		void After(List<IFileSystemItem> sourceItems, IFolderItem targetContainer);
		void Cancel();
		bool IsCancelable { get; }
		event ItemProgressHandler ProgressEvent;
	}

	public class COperationInfo
	{
		public readonly string Caption;
		public readonly string Status;

		public COperationInfo(string caption, string status)
		{
			Caption = caption;
			Status = status;
		}
	}

	/// <summary>
	/// Progress of one file; a listener sets Cancel to stop the copy.
	/// </summary>
	public class CopyEventArgs : EventArgs
	{
		public readonly int Percent;
		public readonly long TotalSize;
		public readonly bool IsCancelable;
		public bool Cancel;

		public CopyEventArgs(int percent, long totalSize, bool isCancelable)
		{
			Percent = percent;
			TotalSize = totalSize;
			IsCancelable = isCancelable;
		}
	}

	public class CCheckParentInfo
	{
	}

	/// <summary>
	/// Error is null when the operation ran to its end.
	/// </summary>
	public class CCompleteInfo
	{
		public readonly Exception Error;

		public CCompleteInfo(Exception error)
		{
			Error = error;
		}
	}

	/// <summary>
	/// Source is the item being copied, Target the item of that name the target folder holds.
	/// </summary>
	public class CConfirmationInfo
	{
		public readonly IFileSystemItem Source;
		public readonly IFileSystemItem Target;
		public readonly EConfirmationDisplayType DisplayType;

		public CConfirmationInfo(IFileSystemItem source, IFileSystemItem target, EConfirmationDisplayType displayType)
		{
			Source = source;
			Target = target;
			DisplayType = displayType;
		}
	}

	/// <summary>
	/// Replace overwrites a file and merges into a folder, Skip leaves the item out, Cancel stops.
	/// </summary>
	public enum EConfirmFileReplace
	{
		Replace,
		Skip,
		Cancel
	}

	public enum ProgressControlMode
	{
		Cancel,
		Close
	}

	public interface IOperationProgressView
	{
		void SetProgress(int percent);
		void Complete();
		void SetStatus(string statusText);
		void SetError(string errorText);
		void SetCaption(string captionText);
		void SetButtonControlMode(ProgressControlMode mode);
		void EnableControlButton(bool isEnable);
		event CancelHandler OnCancel;
		void SetElapsedTime(string elapsedTime);
		void SetTransferSpeed(string transferSpeed);
		void SetRemainingTime(string remainingTime);
		void SetRestoreSizeRatio(string restoreSizeRatio);
		void SetFilesRemaining(string filesRemaining);
	}

	public class TerminatedByUserException : Exception
	{
		public TerminatedByUserException()
			: base("The operation has been cancelled by the user")
		{
		}
	}
}
