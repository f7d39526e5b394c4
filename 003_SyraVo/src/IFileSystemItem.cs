/*
 * Declares the contract for items that file operations act on: name and paths, parent folder,
 * size, owning host, transfer options, and deleting itself.
 */
using DBManager;
using VibooCommon;
using VibooCommon.Architecture;
using CylenoRepositoryIO;
using VBR_Logic;
using CommonTools;
using CylenoFramework;
using Cyleno.Exchange.Common;
using VibooCommon.ExchangeTools;
using AgentLibrary;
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
