/*
 * A file, local or on the remote host: its size, and deleting it.
 */
namespace Cyleno.ESX.IO
{
    public interface IFileInfo : IFileSystemInfo
    {
        long Size { get; }
        void Delete();
    }
}
