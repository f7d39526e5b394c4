/*
 * Copies one file from a datastore into a datastore directory through the source datastore's own
 * copy call. It turns that call's percentage callbacks into CopyEventArgs for ProgressEvent. Do
 * subscribes datastore_OnProgress only for the length of the copy. The handler returns 1 to the
 * datastore when a listener sets Cancel. Before, After, Cleanup and Cancel do nothing.
 */
using System.Collections.Generic;
using CylenoSoap;
using AgentProvider;
using System.Windows.Forms;
using CommonTools;
using System.Security.Cryptography.X509Certificates;

namespace SyraVo
{
    internal class CSoapTransferItemOperation : IItemOperation
    {
        #region Members
        /// <summary>
        /// Filled by Copy through an out parameter; progress callbacks carrying another operation
        /// ID are ignored.
        /// </summary>
        uint _operationID;
        /// <summary>
        /// Source size saved by Do, so percentages can be turned into byte counts.
        /// </summary>
        long _totalSize;
        private bool _isCancelable = true;
        #endregion

        #region Constructors
        public CSoapTransferItemOperation()
        {

        }
        #endregion

        #region IItemOperation Members

        public void Before(List<IFileSystemItem> sourceItems, IFolderItem targetContainer)
        {
        }

        public void Do(IFileItem sourceFile, IFolderItem targetFolder, string newName)
        {
            CSoapDatastoreFile sourceFileSoap = (sourceFile as ISoapFileSystemViewItem).FsItem as CSoapDatastoreFile;
            // Both connections must support file operations and the source must be a
            // CSoapDatastore25, otherwise a CommonException is thrown.
            if(false == sourceFileSoap.Datastore.Connection.ExistFileOperations() || false == sourceFileSoap.Datastore is CSoapDatastore25)
                throw new CommonException("API version on the source server does not allow soap copy operation");
            CSoapDatastoreDirectory targetDirSoap = (targetFolder as ISoapFileSystemViewItem).FsItem as CSoapDatastoreDirectory;
            if (false == targetDirSoap.Datastore.Connection.ExistFileOperations())
                throw new CommonException("API version on the target server does not allow soap copy operation");

            _totalSize = sourceFile.GetSize();
            CSoapDatastore25 sourceStore = sourceFileSoap.Datastore as CSoapDatastore25;
            sourceStore.OnProgress += new CSoapDatastore25.SoapProgressEventHendler(datastore_OnProgress);
            try
            {
                // The fields are passed as out, so Copy writes them directly and the progress
                // handler can match _operationID once Copy has assigned it.
                sourceStore.Copy(sourceFileSoap, targetDirSoap, newName, out _operationID, out _isCancelable);
            }
            finally
            {
                // Removing a newly created delegate works because delegates with the same target
                // and method compare equal.
                sourceStore.OnProgress -= new CSoapDatastore25.SoapProgressEventHendler(datastore_OnProgress);
            }
        }

        /// <summary>
        /// Picks a name free among the target's folders and files, e.g. with "a.vmdk" taken the
        /// result is "Copy of a.vmdk"; if that is taken too, "Copy of (2) a.vmdk", then "(3)", and
        /// so on.
        /// </summary>
        private string GenerateName(IFileItem sourceFile, IFolderItem targetFolder)
        {
            string newName = sourceFile.Name;
            int counter = 1;
            string counterText = "";
            List<IFileItem> files = new List<IFileItem>();
            List<IFolderItem> folders = new List<IFolderItem>();
            targetFolder.GetContent(folders, files);

            while (IsNameExists(folders, files, newName))
            {
                if (counter > 1)
                    counterText = "(" + counter.ToString() + ") ";
                newName = "Copy of " + counterText + sourceFile.Name;
                counter++;
            }

            return newName;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive.
        /// </summary>
        private bool IsNameExists(List<IFolderItem> subContainers, List<IFileItem> subItems, string name)
        {
            foreach (IFolderItem item in subContainers)
                if (item.Name == name)
                    return true;

            foreach (IFileItem item in subItems)
                if (item.Name == name)
                    return true;

            return false;
        }

        public void Cleanup(IFileSystemItem sourceItem, IFolderItem targetContainer, string newName)
        {
        }

        public void After(List<IFileSystemItem> sourceItems, IFolderItem targetContainer)
        {
        }

        public event ItemProgressHandler ProgressEvent;
        public void OnProgress(CopyEventArgs e)
        {
            if (ProgressEvent != null)
                ProgressEvent(e);
        }
        private int datastore_OnProgress(object sender, CSoapDatastore25.SoapProgressEventArgs e)
        {
            if (ProgressEvent != null && e.OperationID == _operationID)
            {
                // E.g. 37.5% of 1000 bytes gives 375 bytes, reported as 37%.
                long processedSize = (long)(e.Percent / 100.0 * _totalSize);
                LogFile.AppendToLog(3, "SoapCopy progress: {0}%, {1} of {2}", e.Percent, CHumanReadable.FormatSize(processedSize), CHumanReadable.FormatSize(_totalSize));
                // An empty file reports the datastore's own percentage.
                CopyEventArgs progress = new CopyEventArgs(_totalSize == 0 ? e.Percent : (int)((double)processedSize / _totalSize * 100.0), _totalSize, e.IsCancelable);
                ProgressEvent(progress);
                // Returning 1 asks the datastore to cancel; 0 lets it go on.
                return progress.Cancel ? 1 : 0;
            }
            return 0;
        }

        public bool IsCancelable { get { return _isCancelable; } }

        public void Cancel()
        {
        }
        #endregion
    }
}
