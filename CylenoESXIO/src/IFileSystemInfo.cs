/*
 * What a file or folder offers alike, local or on the remote host: where it lives, its names and
 * time, and the folder that holds it.
 */
using System;
using CylenoSSH;

namespace Cyleno.ESX.IO
{
    public interface IFileSystemInfo
    {
        CSshConnection Connection { get; }
        string Host { get; }
        string Name { get; }
        string FullName { get; }
        DateTime Changed { get; }
        IDirectoryInfo ParentDir { get; }
    }
}
