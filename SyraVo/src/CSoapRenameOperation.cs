/*
 * Renames a datastore file or folder in place, refusing when the parent already holds an item with
 * the new name. GetSource and GetTarget return null, and Cancel does nothing. The class raises
 * none of its declared events; GetInfo only describes the operation.
 */
using System;
using System.Collections.Generic;
using CylenoSoap;

namespace SyraVo
{
    internal class CSoapRenameOperation : IOperation
    {

        #region Members
        CSoapDatastoreItem _item;
        string _newName;
        #endregion

        #region Constructors
        public CSoapRenameOperation(CSoapDatastoreItem item, string newName)
        {
            _item = item;
            _newName = newName;
        }
        #endregion

        #region IOperation Members

        public List<IFileSystemItem> GetSource()
        {
            return null;
        }

        public IFolderItem GetTarget()
        {
            return null;
        }

        public void Do()
        {
            // The connection must support file operations, otherwise a plain Exception is thrown.
            if (false == _item.Datastore.Connection.ExistFileOperations())
                throw new Exception("API version on the server does not allow rename operation");
            CSoapDatastore25 store = _item.Datastore as CSoapDatastore25;
            CSoapDatastoreDirectory parent = CSoapDatastoreItem.Get(_item.Datastore.Connection, _item.Path.Parent) as CSoapDatastoreDirectory;
            List<CSoapDatastoreDirectory> subDirectories = new List<CSoapDatastoreDirectory>();
            List<CSoapDatastoreFile> subFiles = new List<CSoapDatastoreFile>();
            // Reads the parent's current listing for the clash check; the == comparison is exact,
            // so names that differ only in case pass.
            parent.ReadDirectory(out subDirectories, out subFiles);
            foreach (CSoapDatastoreDirectory subDirectory in subDirectories)
                if (subDirectory.Path.Name == _newName)
                    throw new CommonTools.CommonException("A folder with the same name already exists");
            foreach (CSoapDatastoreFile subFile in subFiles)
                if (subFile.Path.Name == _newName)
                    throw new CommonTools.CommonException("A file with the same name already exists");
            store.Rename(_item, _newName);
        }

        public void Cancel()
        {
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
