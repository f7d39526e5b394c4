/*
 * Declares the contract for items that file operations act on: name and paths, parent folder,
 * size, owning host, transfer options, and deleting itself.
 */
using DBManager;
using CommonTools;
using AgentProvider;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace SyraVo
{
    public interface IFileSystemItem
    {
        string Name { get; }
        string FullPath { get; }
        string DisplayPath { get; }
        IFolderItem ParentFolder { get; }
        void DeleteItem();
        long GetSize();
        CDBHost Host { get; }
        TransferOpts GetTransferOptions();
    }
}
