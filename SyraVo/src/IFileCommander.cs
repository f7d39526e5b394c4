/*
 * Declares the callback signatures that file operations use to ask for confirmation, report
 * completion or cancel, and check a parent. It also declares IFileCommander, a disposable contract
 * for browsing, creating and deleting items addressed by link strings.
 */
using System;
using System.Collections.Generic;
using CylenoSoap;
using System.Windows.Forms;
using Cyleno.ESX.IO;
using DBManager;
using AgentProvider;

namespace SyraVo
{
    public delegate string CheckParentHandler(CCheckParentInfo info);
    public delegate void CompleteHandler(CCompleteInfo info);
    public delegate void CancelHandler();
    public delegate EConfirmFileReplace ConfirmationHandler(CConfirmationInfo info);

    public enum EConfirmationDisplayType
    {
        File,
        Folder
    }

    /// <summary>
    /// Items are addressed by link strings; the last three members convert between CSoapPath, the
    /// link form, and agent or display paths.
    /// </summary>
    public interface IFileCommander : IDisposable
    {
        string CombinePath(string link, string name);
        string GetDir(string link);
        List<FSItem> GetContent(string link);
        void CreateDir(string link);
        bool IsExists(string link);

        void DeleteFile(string link);

        void DeleteDir(string link);
        void LogDrivesInfo();
        string GetFileContent(CSoapPath path, long maxSize);
        FSItem GetItem(CSoapPath path);
        string PathToLink(CSoapPath path);
        string LinkToAgentPath(string link);
        string LinkToDisplayPath(string link);
    }
}
