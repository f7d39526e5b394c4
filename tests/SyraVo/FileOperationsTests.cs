/*
 * Tests list, rename, delete and copy on three kinds of folder item: local directories, SSH paths
 * and SOAP datastore directories. In every case the item's files live in the local directory that
 * StubHosts.LocalPath maps from the host and the /vmfs/volumes/ds1 path. Each test makes a new
 * host name, builds items with Folder and runs operations through FileOperations.Run with a
 * recording View. It then checks both what the view recorded and the files on disk. Copy tests
 * cover progress order, cancellation, replace confirmation, copying a folder into its own subtree,
 * and SSH copy being refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonTools;
using Cyleno.ESX.IO;
using CylenoSoap;
using CylenoSSH;
using Stubs;
using SyraVo;
using Xunit;

namespace Tests.SyraVo
{
    public class FileOperationsTests
    {
        /// <summary>Records what an operation reports; cancels at the first progress when asked.</summary>
        class View : IOperationProgressView
        {
            public string Caption, Status, Error;
            public bool Completed, CancelAtProgress;
            /// <summary>
            /// Percents are appended in call order, so tests can check that they never decrease and
            /// that the last one is 100.
            /// </summary>
            public List<int> Progress = new List<int>();
            public void SetProgress(int percent) { Progress.Add(percent); if (CancelAtProgress && OnCancel != null) OnCancel(); }
            public void Complete() { Completed = true; }
            public void SetStatus(string statusText) { Status = statusText; }
            public void SetError(string errorText) { Error = errorText; }
            public void SetCaption(string captionText) { Caption = captionText; }
            /// <summary>
            /// The members from here on ignore their input, because the tests check only caption,
            /// error, completion and progress.
            /// </summary>
            public void SetButtonControlMode(ProgressControlMode mode) { }
            public void EnableControlButton(bool isEnable) { }
            public event CancelHandler OnCancel;
            public void SetElapsedTime(string elapsedTime) { }
            public void SetTransferSpeed(string transferSpeed) { }
            public void SetRemainingTime(string remainingTime) { }
            public void SetRestoreSizeRatio(string restoreSizeRatio) { }
            public void SetFilesRemaining(string filesRemaining) { }
        }

        /// <summary>
        /// An 8-character random suffix gives each test, and each theory case, its own host and so
        /// its own local directories. Runs therefore never see each other's files.
        /// </summary>
        static string NewHost() { return "files-" + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>A folder item of the kind over /vmfs/volumes/ds1/dir of a new host, and its local path.</summary>
        static IFolderItem Folder(string kind, string host, string dir, out string localPath)
        {
            localPath = StubHosts.LocalPath(host, "/vmfs/volumes/ds1/" + dir);
            Directory.CreateDirectory(localPath);
            // The same directory is created for every kind. "local" wraps it directly, "esx"
            // reaches it over an SSH connection as root on port 22, and any other kind goes
            // through SOAP.
            if (kind == "local")
                return new CLocalFolderItem(new DirectoryInfo(localPath));
            if (kind == "esx")
                return new CSshFolderItem(new ESXDirectoryInfo(new CSshConnection(host, 22, "root", "", false, "", false),
                    "/vmfs/volumes/ds1/" + dir), null);
            return new CSoapFolderItem(SoapDirectory(host, dir), null);
        }

        static CSoapDatastoreDirectory SoapDirectory(string host, string dir)
        {
            // The datastore "ds1" and the "[ds1] dir" path name the same place as the
            // /vmfs/volumes/ds1/dir path that Folder creates on disk.
            CSoapDatastore datastore = new CSoapConnection(host).GetDatastore("ds1", "ha-datacenter");
            return CSoapDatastoreDirectory.Get(null, datastore, "[ds1] " + dir);
        }

        static View Run(IOperation operation)
        {
            View view = new View();
            FileOperations.Run(operation, view);
            return view;
        }

        /// <summary>
        /// Lists the folder again on each call, so the result reflects the current disk state.
        /// Subfolders are searched before files, and null is returned when no item has the name.
        /// </summary>
        static IFileSystemItem Item(IFolderItem folder, string name)
        {
            List<IFolderItem> folders = new List<IFolderItem>();
            List<IFileItem> files = new List<IFileItem>();
            folder.GetContent(folders, files);
            return folders.Cast<IFileSystemItem>().Concat(files).FirstOrDefault(i => i.Name == name);
        }

        [Theory]
        [InlineData("local")]
        [InlineData("esx")]
        [InlineData("datastore")]
        public void ListRenameAndDelete(string kind)
        {
            string local;
            IFolderItem folder = Folder(kind, NewHost(), "t", out local);
            File.WriteAllText(Path.Combine(local, "a.txt"), "a");
            File.WriteAllText(Path.Combine(local, "c.txt"), "c");
            Directory.CreateDirectory(Path.Combine(local, "sub"));
            List<IFolderItem> folders = new List<IFolderItem>();
            List<IFileItem> files = new List<IFileItem>();
            folder.GetContent(folders, files);
            // GetContent puts subfolders and files in separate lists. The order of files is not
            // relied on, hence the sort.
            Assert.Equal(new[] { "sub" }, folders.Select(f => f.Name));
            Assert.Equal(new[] { "a.txt", "c.txt" }, files.Select(f => f.Name).OrderBy(n => n));

            View renamed = Run(FileOperations.CreateRenameOperation(Item(folder, "a.txt"), "b.txt"));
            Assert.True(renamed.Completed, renamed.Error);
            Assert.Equal("Renaming", renamed.Caption);
            Assert.Equal("a", File.ReadAllText(Path.Combine(local, "b.txt")));
            Assert.False(File.Exists(Path.Combine(local, "a.txt")));

            // Renaming b.txt onto the existing c.txt must fail with an "already exists" error and
            // leave c.txt's content untouched.
            View clash = Run(FileOperations.CreateRenameOperation(Item(folder, "b.txt"), "c.txt"));
            Assert.False(clash.Completed);
            Assert.Contains("already exists", clash.Error);
            Assert.Equal("c", File.ReadAllText(Path.Combine(local, "c.txt")));

            View deleted = Run(FileOperations.CreateDeleteOperation(Item(folder, "b.txt")));
            Assert.True(deleted.Completed, deleted.Error);
            Assert.Equal("Deleting", deleted.Caption);
            Assert.False(File.Exists(Path.Combine(local, "b.txt")));
            // Null shows that a fresh listing no longer contains the deleted file.
            Assert.Null(Item(folder, "b.txt"));
        }

        [Fact]
        public void LocalFolderCopyReportsProgressAndCancelLeavesNoPartialFile()
        {
            string host = NewHost(), src, dst;
            IFolderItem source = Folder("local", host, "src", out src);
            IFolderItem target = Folder("local", host, "dst", out dst);
            Directory.CreateDirectory(Path.Combine(src, "vm"));
            // A 5 MB file is big enough for the copy to report progress at least three times
            // before reaching 100.
            File.WriteAllBytes(Path.Combine(src, "vm", "a.vmdk"), new byte[5 * 1024 * 1024]);
            File.WriteAllText(Path.Combine(src, "vm", "a.vmx"), "config");
            List<IFileSystemItem> sources = new List<IFileSystemItem> { Item(source, "vm") };

            View view = Run(FileOperations.CreateCopyOperation(sources, target));
            Assert.True(view.Completed, view.Error);
            Assert.Equal(5 * 1024 * 1024, new FileInfo(Path.Combine(dst, "vm", "a.vmdk")).Length);
            Assert.Equal("config", File.ReadAllText(Path.Combine(dst, "vm", "a.vmx")));
            Assert.True(view.Progress.Count >= 3 && view.Progress.Last() == 100);
            Assert.Equal(view.Progress.OrderBy(p => p), view.Progress);

            string other;
            IFolderItem second = Folder("local", host, "dst2", out other);
            // Cancelling at the first progress report must end with TerminatedByUserException's
            // message and leave no file anywhere under dst2, not even a partial one.
            View cancelled = new View { CancelAtProgress = true };
            FileOperations.Run(FileOperations.CreateCopyOperation(sources, second), cancelled);
            Assert.False(cancelled.Completed);
            Assert.Equal(new TerminatedByUserException().Message, cancelled.Error);
            Assert.Empty(Directory.GetFiles(other, "*", SearchOption.AllDirectories));

            string inner;
            // "src/vm/inner" lies inside the folder being copied. Do, called directly rather than
            // through Run, must throw CommonException before anything is written into inner.
            IFolderItem below = Folder("local", host, "src/vm/inner", out inner);
            Assert.Throws<CommonException>(() => FileOperations.CreateCopyOperation(sources, below).Do());
            Assert.Empty(Directory.GetFileSystemEntries(inner));
        }

        [Fact]
        public void CopyAsksBeforeReplacingAndCompletes()
        {
            string host = NewHost(), src, dst;
            IFolderItem source = Folder("local", host, "src", out src);
            IFolderItem target = Folder("local", host, "dst", out dst);
            File.WriteAllText(Path.Combine(src, "a.txt"), "new");
            File.WriteAllText(Path.Combine(dst, "a.txt"), "old");
            List<IFileSystemItem> sources = new List<IFileSystemItem> { Item(source, "a.txt") };

            // With no ConfirmationEvent handler, copying onto an existing name reports this exact
            // error.
            View refused = Run(FileOperations.CreateCopyOperation(sources, target));
            Assert.Equal("A file with the same name already exists", refused.Error);

            // With a handler, both answers complete. Skip keeps "old" and Replace writes "new",
            // and in each run the handler is asked about the target file.
            foreach (EConfirmFileReplace answer in new[] { EConfirmFileReplace.Skip, EConfirmFileReplace.Replace })
            {
                IOperation copy = FileOperations.CreateCopyOperation(sources, target);
                CConfirmationInfo asked = null;
                CCompleteInfo completed = null;
                copy.ConfirmationEvent += info => { asked = info; return answer; };
                copy.CompleteEvent += info => completed = info;
                View view = Run(copy);
                Assert.True(view.Completed, view.Error);
                Assert.Equal(EConfirmationDisplayType.File, asked.DisplayType);
                Assert.Equal(Path.Combine(dst, "a.txt"), asked.Target.FullPath);
                Assert.Null(completed.Error);
                Assert.Equal(answer == EConfirmFileReplace.Skip ? "old" : "new", File.ReadAllText(Path.Combine(dst, "a.txt")));
            }
        }

        [Fact]
        public void DatastoreFileCopyReportsProgress()
        {
            string host = NewHost(), src, dst;
            IFolderItem source = Folder("datastore", host, "src", out src);
            IFolderItem target = Folder("datastore", host, "dst", out dst);
            File.WriteAllBytes(Path.Combine(src, "a.vmdk"), new byte[3 * 1024 * 1024]);

            // A 3 MB datastore file copy must report progress ending at 100, and the full length
            // must arrive in dst.
            View view = Run(FileOperations.CreateCopyOperation(new List<IFileSystemItem> { Item(source, "a.vmdk") }, target));
            Assert.True(view.Completed, view.Error);
            Assert.Equal(3 * 1024 * 1024, new FileInfo(Path.Combine(dst, "a.vmdk")).Length);
            Assert.NotEmpty(view.Progress);
            Assert.Equal(100, view.Progress.Last());
        }

        [Fact]
        public void SshCopyIsNotSupported()
        {
            string host = NewHost(), src, dst;
            IFolderItem source = Folder("esx", host, "src", out src);
            IFolderItem target = Folder("esx", host, "dst", out dst);
            File.WriteAllText(Path.Combine(src, "a.vmx"), "config");

            // An SSH-to-SSH copy is built without error, but Do throws NotSupportedException and
            // the target file is never created.
            IOperation copy = FileOperations.CreateCopyOperation(new List<IFileSystemItem> { Item(source, "a.vmx") }, target);
            Assert.Throws<NotSupportedException>(() => copy.Do());
            Assert.False(File.Exists(Path.Combine(dst, "a.vmx")));
        }
    }
}
