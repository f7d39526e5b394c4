/*
 * Renames a local file or folder within its current directory by moving it to the new name. Cancel
 * does nothing, GetSource and GetTarget return null, and no declared event is raised.
 */
using System;
using System.Collections.Generic;
using CylenoSoap;
using System.IO;

namespace SyraVo
{
    internal class CLocalRenameOperation : IOperation
    {

        #region Members
        FileSystemInfo _item;
        string _newName;
        #endregion

        #region Constructors
        public CLocalRenameOperation(FileSystemInfo item, string newName)
        {
            _item = item;
            _newName = newName;
        }
        #endregion

        #region IOperation Members
        public void Do()
        {
            // The target is the new name in the parent folder; MoveTo throws an IOException if
            // that path already exists.
            if (_item is DirectoryInfo)
                (_item as DirectoryInfo).MoveTo(Path.Combine(Path.GetDirectoryName(_item.FullName), _newName));
            else if (_item is FileInfo)
                (_item as FileInfo).MoveTo(Path.Combine(Path.GetDirectoryName(_item.FullName), _newName));
            else
                throw new NotImplementedException();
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
            return new COperationInfo("Renaming", String.Format("Renaming {0} to {1}", _item.FullName, _newName));
        }

	    #endregion
    }
}
