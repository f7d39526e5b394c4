/*
 * Runs one browse scenario through IDirectoryInfo on two targets: a local folder as WinDirectory,
 * and an ESX datastore folder reached over an SSH connection as EsxDirectory. Both runs check the
 * listing, sizes, host name, subfolder creation, parents and file deletion against the local
 * folder that holds the files. For the ESX case, that folder is the host's folder under
 * StubHosts.Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyleno.ESX.IO;
using CylenoSSH;
using Stubs;
using Xunit;

namespace Tests.CylenoESXIO
{
    public class BrowseTests
    {
        /// <summary>
        /// Lists a folder holding a.txt and sub, creates "made", goes up from it and from the file
        /// and deletes the file, checking each step on the local folder that backs it.
        /// </summary>
        private static void Browse(IDirectoryInfo dir, string localDir, string host)
        {
            Directory.CreateDirectory(Path.Combine(localDir, "sub"));
            File.WriteAllText(Path.Combine(localDir, "a.txt"), "12345");

            List<IFileSystemInfo> items = dir.GetFileSystemInfos();
            // The listing's order isn't relied on; an ordinal sort puts a.txt before sub.
            items.Sort(delegate(IFileSystemInfo x, IFileSystemInfo y) { return string.CompareOrdinal(x.Name, y.Name); });
            Assert.Equal(2, items.Count);
            IFileInfo file = Assert.IsAssignableFrom<IFileInfo>(items[0]);
            Assert.Equal("a.txt", file.Name);
            // The size is the 5 bytes of "12345".
            Assert.Equal(5, file.Size);
            Assert.Equal(host, file.Host);
            Assert.Equal("sub", Assert.IsAssignableFrom<IDirectoryInfo>(items[1]).Name);

            IDirectoryInfo made = dir.CreateSubdirectory("made");
            Assert.True(Directory.Exists(Path.Combine(localDir, "made")));
            Assert.Equal("made", made.Name);
            Assert.Equal(dir.FullName, made.ParentDir.FullName);
            Assert.Equal(dir.FullName, file.ParentDir.FullName);
            // The parent now lists a.txt, sub and the new made folder.
            Assert.Equal(3, made.ParentDir.GetFileSystemInfos().Count);

            file.Delete();
            Assert.False(File.Exists(Path.Combine(localDir, "a.txt")));
        }

        [Fact]
        public void LocalFolderIsBrowsedThroughIDirectoryInfo()
        {
            // A GUID-named folder keeps runs apart, and the finally block removes it with all its
            // contents.
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            try
            {
                WinDirectory dir = new WinDirectory(new DirectoryInfo(local));
                // A local directory has no connection.
                Assert.Null(dir.Connection);
                // Local items report the host name "My Computer".
                Browse(dir, local, "My Computer");
                // A root already ends with its separator and keeps just that one.
                string root = Path.GetPathRoot(local);
                Assert.Equal(root, new WinDirectory(new DirectoryInfo(root)).FullName);
            }
            finally
            {
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void EsxFolderIsBrowsedThroughIDirectoryInfo()
        {
            // A new host name per run gives a fresh host folder, which the finally block removes.
            string host = "esx-" + Guid.NewGuid().ToString("N");
            string local = StubHosts.LocalPath(host, "/vmfs/volumes/ds1");
            Directory.CreateDirectory(local);
            try
            {
                CSshConnection conn = new CSshConnection(host, 22, "root", "secret", false, "", false);
                EsxDirectory dir = new EsxDirectory(new ESXDirectoryInfo(conn, "/vmfs/volumes/ds1"));
                // Directory names end with "/", and the parent is the path up to the previous "/".
                Assert.Equal("/vmfs/volumes/ds1/", dir.FullName);
                Assert.Equal("/vmfs/volumes/", dir.ParentDir.FullName);
                Browse(dir, local, host);
            }
            finally
            {
                // The whole host folder is removed, not just the datastore.
                Directory.Delete(Path.Combine(StubHosts.Root, host), true);
            }
        }
    }
}
