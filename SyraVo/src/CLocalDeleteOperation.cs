/*
 * Deletes a local file or folder through FileSystemInfo.Delete, with no progress, cancel or events
 * of its own.
 */
using System;
using System.Collections.Generic;
using CylenoSoap;
using AgentProvider;
using System.Windows.Forms;
using CommonTools;
using System.IO;

namespace SyraVo
{
    internal class CLocalDeleteOperation : IOperation
    {
        #region Members
        FileSystemInfo _item;
        #endregion

        #region Constructors
        public CLocalDeleteOperation(FileSystemInfo source)
        {
            _item = source;
        }
        #endregion

        #region IOperation Members
        public void Do()
        {
            // For a DirectoryInfo this parameterless Delete throws an IOException when the folder
            // is not empty.
            _item.Delete();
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

        public event ConfirmationHandler ConfirmationEvent;
        public event CompleteHandler CompleteEvent;
        public event ProgressHandler ProgressEvent;
		public event CheckParentHandler CheckParentEvent;
		
		public COperationInfo GetInfo()
        {
            // The item is formatted through its ToString, not FullName as in the datastore
            // variant.
            return new COperationInfo("Deleting", String.Format("Deleting \"{0}\"", _item));
        }

        #endregion
    }
}
