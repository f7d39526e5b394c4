/*
 * Deletes one datastore file or directory by calling the item's own Delete. Cancel does nothing,
 * GetSource and GetTarget return null, and the class raises none of its declared events.
 */
using System;
using System.Collections.Generic;
using CylenoSoap;
using AgentProvider;
using System.Windows.Forms;
using CommonTools;

namespace SyraVo
{
    internal class CSoapDeleteOperation : IOperation
    {
        #region Members
        CSoapDatastoreItem _item;
        #endregion

        #region Constructors
        public CSoapDeleteOperation(CSoapDatastoreItem item)
        {
            _item = item;
        }
        #endregion

        #region IOperation Members
        public void Do()
        {
            // Dispatches on the runtime type; an item that is neither a directory nor a file
            // throws NotImplementedException.
            if (_item is CSoapDatastoreDirectory)
            {
                (_item as CSoapDatastoreDirectory).Delete();
            }
            else if (_item is CSoapDatastoreFile)
            {
                (_item as CSoapDatastoreFile).Delete();
            }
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
            return new COperationInfo("Deleting", String.Format("Deleting \"{0}\"", _item.FullName));
        }

        #endregion
    }
}
