/*
 * Copies one local file into a folder under a given name. The source is opened through Win32
 * CreateFile, and the data is moved in 4 MB chunks. ProgressEvent is raised after each chunk,
 * and a listener setting Cancel stops the copy with TerminatedByUserException. Cleanup then
 * deletes whatever target file exists. Before, After and Cancel do nothing.
 */
using System;
using System.Collections.Generic;
using AgentProvider;
using CylenoSoap;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Security.Cryptography;
using CommonTools;

namespace SyraVo
{
    internal class CLocalTransferItemOperation : IItemOperation
    {
        #region Nested types
        /// <summary>
        /// Flag values passed straight to the CreateFile import below; they match the Windows API
        /// constants.
        /// </summary>
        [FlagsAttribute]
        public enum EFileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004,
        }
        [FlagsAttribute]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }
        public enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5,
        }
        [FlagsAttribute]
        public enum EFileAttributes : uint
        {
            //Attributes
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000,
        }
        #endregion

        #region Members
        private bool _isCancelable = true;
        #endregion

        #region Constructors
        public CLocalTransferItemOperation()
        {
        }
        #endregion

        #region IItemOperation Members

        public void Before(List<IFileSystemItem> sourceItems, IFolderItem targetContainer)
        {
        }

        /// <summary>
        /// Returns a SafeFileHandle, so the handle is released when the FileStream wrapping it is
        /// disposed; SetLastError lets a failure be read back through Marshal.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeFileHandle CreateFile(String lpFileName,
                        EFileAccess dwDesiredAccess, EFileShare dwShareMode,
                        IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition,
                        EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Copies under newName as given; this method does no renaming on a clash.
        /// </summary>
        public virtual void Do(IFileItem sourceFile, IFolderItem targetFolder, string newName)
        {
            CopyFile(sourceFile.FullPath, targetFolder.FullPath, sourceFile.GetSize(), newName);
        }

        /// <summary>
        /// Deletes the target path if present, e.g. a partial copy left after a cancel or failure.
        /// </summary>
        public void Cleanup(IFileSystemItem sourceItem, IFolderItem targetContainer, string newName)
        {
            FileInfo newFile = new FileInfo(Path.Combine(targetContainer.FullPath, newName));
            if (newFile.Exists)
                newFile.Delete();
        }

        public void After(List<IFileSystemItem> sourceItems, IFolderItem targetContainer)
        {
        }

        public event ItemProgressHandler ProgressEvent;

        /// <summary>
        /// Stays true; nothing in this class changes it.
        /// </summary>
        public bool IsCancelable { get { return _isCancelable; } }

        public void Cancel()
        {
        }
        #endregion

        #region Support functions

        private void CopyFile(string file, string dir, long totalSize, string newFileName)
        {
            long progressBytes = 0;

            const EFileAccess desiredAccess = EFileAccess.GenericRead;
            const EFileShare shareMode = EFileShare.Read;
            // OpenAlways opens the file or creates it when absent. The read goes through the system
            // cache, as unbuffered reads would need a sector-aligned buffer, which a managed array
            // is not.
            const ECreationDisposition creationDisposition = ECreationDisposition.OpenAlways;

            const EFileAttributes fileAttributes = EFileAttributes.Normal;

            SafeFileHandle handle = CreateFile(file, desiredAccess, shareMode, IntPtr.Zero, creationDisposition, fileAttributes, IntPtr.Zero);

            // An invalid handle becomes an exception built from the last Win32 error.
            if (handle.IsInvalid)
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

            try
            {
                using (FileStream sourceFileStream = new FileStream(handle, FileAccess.Read))
                {
                    string destFile = Path.Combine(dir, newFileName);
                    // FileMode.Create overwrites an existing target; the target is created before
                    // the empty-source check, so an empty source leaves an empty target.
                    using (FileStream destinationFileStream = new FileStream(destFile, FileMode.Create))
                    {
                        using (BinaryWriter destinationBinaryWriter = new BinaryWriter(destinationFileStream))
                        {
                            if (sourceFileStream.Length == 0)
                                return;
                            int bytesRead = 0;
                            const int bufferSize = 4 * 1024 * 1024;
                            byte[] buffer = new byte[bufferSize];
                            do
                            {
                                // The loop stops on a short read: a 10 MB file reads 4, 4 and 2
                                // MB, while an exact 8 MB file needs a third, empty read that
                                // reports 100% again.
                                bytesRead = sourceFileStream.Read(buffer, 0, bufferSize);
                                destinationBinaryWriter.Write(buffer, 0, bytesRead);
                                progressBytes += bytesRead;
                                if (ProgressEvent != null)
                                {
                                    // E.g. 4 MB done of 10 MB gives 40.
                                    CopyEventArgs e = new CopyEventArgs((int)((double)progressBytes / totalSize * 100.0), totalSize, true);
                                    ProgressEvent(e);
                                    // Cancel is checked after the chunk is written; the exception
                                    // unwinds the using blocks, closing both files, and the
                                    // partial target stays until Cleanup.
                                    if (e.Cancel)
                                        throw new TerminatedByUserException();
                                }
                            }
                            while (bytesRead == bufferSize);
                        }//using (BinaryWriter destinationBinaryWriter = new BinaryWriter(destinationFileStream))
                    }//using (FileStream destinationFileStream = new FileStream(destFile, FileMode.Create))
                }//using (FileStream sourceFileStream = new FileStream(handle, FileAccess.Read))
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Passes any exception to CCatcher.Write instead of letting it propagate.
        /// </summary>
        private void DeleteFileNoThrow(string filePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                    fileInfo.Delete();
            }
            catch (Exception ex)
            {
                CCatcher.Write(ex);
            }
        }

        /// <summary>
        /// Uses the same naming scheme as the datastore copy; File.Exists is false for directories,
        /// so only files count as taken.
        /// </summary>
        private string GenerateName(string file, string dir)
        {
            string newName = Path.GetFileName(file);
            int counter = 1;
            string counterText = "";
            while (File.Exists(Path.Combine(dir, newName)))
            {
                if (counter > 1)
                    counterText = "(" + counter.ToString() + ") ";
                newName = "Copy of " + counterText + Path.GetFileName(file);
                counter++;
            }

            return newName;
        }
        #endregion
    }
}
