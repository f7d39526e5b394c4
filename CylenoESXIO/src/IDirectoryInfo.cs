/*
 * A folder, local or on the remote host: listing what it holds and creating a subfolder.
 */
using System.Collections.Generic;

namespace Cyleno.ESX.IO
{
    public interface IDirectoryInfo : IFileSystemInfo
    {
        List<IFileSystemInfo> GetFileSystemInfos();
        IDirectoryInfo CreateSubdirectory(string parName);
    }
}
