/*
 * Exercises importing, removing, deleting and restoring backups kept in a MainDs catalogue; the
 * backup files are zip archives on hosts whose files live under StubHosts.Root. MakeBackup builds
 * a catalogue with one host holding a full .vbk of two VMs and a .vrb rollback of one of them.
 * CBackupManager reads these archives into rows of Backups, BObjects and ObjectsInBackups and
 * saves the catalogue to its file, which the tests load again. Restore copies a VM folder out of
 * the .vbk to a second host and registers it through CSoapConnection, and FindVm queries that
 * registration.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CommonTools;
using CylenoSoap;
using DBManager;
using Stubs;
using SyraVo;
using VimApi;
using Xunit;

namespace Tests.SyraVo
{
    public class BackupRestoreTests
    {
        /// <summary>
        /// The .vrb name carries a timestamp, which import turns into the rollback row's date.
        /// </summary>
        const string Vbk = "/vmfs/volumes/ds1/backups/Daily.vbk", Vrb = "/vmfs/volumes/ds1/backups/Daily2024-01-02T030405.vrb";

        /// <summary>A catalogue host with saved SSH credentials, a new stand-in host with datastore ds1.</summary>
        static CDBHost NewHost(MainDs ds)
        {
            // A GUID in the name gives each host its own folder, with an empty ds1 datastore.
            string name = "x-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(StubHosts.LocalPath(name, "/vmfs/volumes/ds1"));
            return new CDBHost(new CDBManager(ds), ds.Hosts.AddRow("name", name, "reference", "ha-host", "type",
                (int)CDBHost.EType.EVmWare, "ssh_enabled", true, "ssh_port", 22, "ssh_user", "root", "ssh_password", "pw"));
        }

        /// <summary>A new catalogue and its host holding Daily.vbk (VM vm1, template vm2) and a rollback of vm1.</summary>
        static CDBHost MakeBackup(out MainDs ds)
        {
            // The catalogue's FileName is a new temporary file; the manager saves to it and the
            // tests load it back.
            ds = new MainDs { FileName = Path.Combine(Path.GetTempPath(), "catalogue-" + Guid.NewGuid().ToString("N") + ".xml") };
            CDBHost host = NewHost(ds);
            WriteBackup(host.Name, Vbk, "vm1", "vm2");
            WriteBackup(host.Name, Vrb, "vm1");
            return host;
        }

        /// <summary>Zips a folder per VM (summary.xml and the VM's files) and the format version.</summary>
        static void WriteBackup(string host, string path, params string[] vms)
        {
            // The VM folders are staged beside the archive path, zipped into it, and then the
            // staging folder is removed.
            string local = StubHosts.LocalPath(host, path), staging = local + ".d";
            Directory.CreateDirectory(staging);
            // The 4 in the version file becomes the backup row's version on import.
            File.WriteAllText(Path.Combine(staging, "version"), "4");
            foreach (string vm in vms)
            {
                // vm2 gets a .vmtx file, which makes it a template; vm1 gets an ordinary .vmx.
                string vmx = vm + (vm == "vm2" ? ".vmtx" : ".vmx"), dir = Directory.CreateDirectory(Path.Combine(staging, vm)).FullName;
                new XElement("BackupSummary", new XElement("Object",
                    new XElement("name", vm), new XElement("host_name", "esx-src"), new XElement("object_id", "vm-" + vm),
                    new XElement("backup_id", Guid.NewGuid()), new XElement("job_id", Guid.NewGuid()),
                    new XElement("job_name", "Daily"), new XElement("creation_time", "2024-01-03T03:04:05"),
                    new XElement("Files", new XElement("filename", vmx)),
                    new XElement("Files", new XElement("filename", vm + ".vmdk")))).Save(Path.Combine(dir, "summary.xml"));
                // The .vmx points at its disk by an absolute path on another datastore. Restore
                // rewrites that path to the disk's bare file name.
                File.WriteAllText(Path.Combine(dir, vmx), "memsize = \"512\"\nscsi0:0.fileName = \"/vmfs/volumes/old/" + vm + "/" + vm + ".vmdk\"\n");
                File.WriteAllText(Path.Combine(dir, vm + ".vmdk"), "disk of " + vm);
            }
            ZipFile.CreateFromDirectory(staging, local);
            Directory.Delete(staging, true);
        }

        static MainDs.BackupsRow[] Backups(MainDs ds)
        {
            // Puts the full backup, which has no parent_id, before the rollback that refers to it.
            return ds.Backups.Rows.Cast<MainDs.BackupsRow>().OrderBy(r => r.IsNull("parent_id") ? 0 : 1).ToArray();
        }

        /// <summary>
        /// Restores one VM folder from Daily.vbk on the backup host to datastore ds1 of the target,
        /// with no progress shown.
        /// </summary>
        static void Restore(CDBHost backupHost, CDBHost target, string vm, bool powerOn)
        {
            new RestoreFullVM().Restore(new RestoreVMFiles.RestoreFilesInfo { vmName = vm, backupHost = backupHost,
                OIB = new RestoreVMFiles.ObjectInBackup { filename = Vbk }, folderInsideBackup = vm, restoreHost = target,
                storageRef = "ds1", isPowerOn = powerOn, operationProgress = NullOperationProgressView.Instance },
                new RestoreFactory.RestoreItem());
        }

        /// <summary>
        /// Looks up a VM by its .vmx path in the host's inventory. It gives null when no VM is
        /// registered with that path.
        /// </summary>
        static CVm FindVm(CDBHost host, string vmx)
        {
            return CHierarchyHelper.FindVmByVmxScPath(new CSoapConnection(host.Name).GetHierarchy().FoldersAndVms(), vmx);
        }

        [Fact]
        public void ImportFillsTheCatalogueOnce()
        {
            MainDs ds;
            CDBHost host = MakeBackup(out ds);
            CBackupManager manager = new CBackupManager(ds);
            // One import of Daily.vbk also takes in the rollback beside it, along with both of the
            // full backup's VMs.
            Assert.Equal("2 virtual machine(s) have been successfully imported", manager.ImportBackup(host, Vbk).FormatMessage());

            // Loading the saved file shows that the import was written out, not only kept in
            // memory.
            MainDs saved = MainDs.Load(ds.FileName);
            MainDs.BackupsRow[] rows = Backups(saved);
            Assert.Equal(new object[] { Vbk, Vrb }, rows.Select(r => r["file_name"]));
            // The rollback is a child of the full backup.
            Assert.Equal(rows[0].id, rows[1]["parent_id"]);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), rows[1]["date"]);
            // The job name from summary.xml gets an "_imported" suffix.
            Assert.Equal("Daily_imported", rows[0].job_name);
            Assert.Equal(4, rows[0]["version"]);
            Assert.True((long)rows[1]["file_size"] > 0);
            Assert.Equal(new[] { "vm1", "vm2" }, saved.BObjects.Rows.Cast<MainDs.BObjectsRow>().Select(o => o.object_name).OrderBy(n => n));
            // Each point reads as file name and is_full. The .vbk holds full points for both VMs,
            // and the .vrb holds a point for vm1 that isn't full.
            Assert.Equal(new[] { "vm1 True", "vm2 True" }, Points(rows[0]));
            Assert.Equal(new[] { "vm1 False" }, Points(rows[1]));

            // Importing the same .vbk again fails and leaves 2 backups and 2 + 1 = 3 points.
            CommonException again = Assert.Throws<CommonException>(() => manager.ImportBackup(host, Vbk));
            Assert.Contains("Backup \"" + Vbk + "\" already exists", CCatcher.FormatMessage(again));
            Assert.Equal(2, ds.Backups.Rows.Count);
            Assert.Equal(3, ds.ObjectsInBackups.Rows.Count);
        }

        static string[] Points(MainDs.BackupsRow backup)
        {
            return backup.GetObjectsInBackupsRows().Select(p => p["file_name"] + " " + p["is_full"]).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void RemoveDropsTheRowsAndDeleteTheFilesToo()
        {
            MainDs ds;
            CDBHost host = MakeBackup(out ds);
            CBackupManager manager = new CBackupManager(ds);
            string vbk = StubHosts.LocalPath(host.Name, Vbk), vrb = StubHosts.LocalPath(host.Name, Vrb);
            manager.ImportBackup(host, Vbk);
            // RemoveBackup on the full backup drops it and its rollback, both in memory and in the
            // saved file. Both archives stay on the host.
            manager.RemoveBackup(Backups(ds)[0].id);
            Assert.Equal(0, MainDs.Load(ds.FileName).Backups.Rows.Count + ds.Backups.Rows.Count + ds.ObjectsInBackups.Rows.Count);
            Assert.True(File.Exists(vbk) && File.Exists(vrb));

            manager.ImportBackup(host, Vbk);
            // DeleteBackup drops the same rows and also deletes both archives.
            manager.DeleteBackup(host, Backups(ds)[0].id, false);
            Assert.False(File.Exists(vbk) || File.Exists(vrb));
            Assert.Equal(0, MainDs.Load(ds.FileName).Backups.Rows.Count + ds.ObjectsInBackups.Rows.Count);
        }

        [Fact]
        public void ReplicaDeleteUnregistersItsVmAndRemovesItsFolder()
        {
            MainDs ds;
            CDBHost host = MakeBackup(out ds);
            // Builds a replica folder with its .vmx, disk and .vbk, then registers the VM from
            // that .vmx under the name vm1_replica.
            string dir = StubHosts.LocalPath(host.Name, "/vmfs/volumes/ds1/replica/vm1");
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "vm1.vmx", "vm1.vmdk", "vm1.vbk" })
                File.WriteAllText(Path.Combine(dir, file), file);
            new CSoapConnection(host.Name).RegisterVM("[ds1] replica/vm1/vm1.vmx", "vm1_replica", false, null, "ha-host", "ha-folder-vm");
            // Creates a Replica backup row whose one point is the .vbk inside the replica folder.
            CDBBackup replica = CDBBackup.Create(host.DbManager, host.Id, null, DateTime.Now, null, Guid.Empty, "Replica", 1, 4);
            CDBObject.FindOrCreate(host.DbManager, host.Id, "vm1", "vm-vm1", CDBObject.EType.VM, "VirtualMachine")
                .AddToBackup(replica, "/vmfs/volumes/ds1/replica/vm1/vm1.vbk", false, true, DateTime.Now);

            // Deleting with true unregisters the VM found by the replica's .vmx, removes its whole
            // folder and drops the row.
            new CBackupManager(ds).DeleteBackup(host, replica.Id, true);
            Assert.Null(FindVm(host, "/vmfs/volumes/ds1/replica/vm1/vm1.vmx"));
            Assert.False(Directory.Exists(dir));
            Assert.Equal(0, ds.Backups.Rows.Count);
        }

        [Fact]
        public void RestoreRegistersThenReloadsAndRefusesARunningVm()
        {
            MainDs ds;
            CDBHost backupHost = MakeBackup(out ds);
            CDBHost target = NewHost(ds);
            string log = Path.Combine(Path.GetTempPath(), "restore-" + Guid.NewGuid().ToString("N") + ".log");
            // LogFile is static, so the restores' log lines go to this new file, which is checked
            // at the end.
            LogFile.NewLog(log, false);
            string dir = StubHosts.LocalPath(target.Name, "/vmfs/volumes/ds1/vm1"), vmx = "/vmfs/volumes/ds1/vm1/vm1.vmx";

            Restore(backupHost, target, "vm1", false);
            // Only the VM's .vmx and .vmdk are copied, and the disk path in the .vmx now names the
            // file beside it.
            Assert.Equal(new[] { "vm1.vmdk", "vm1.vmx" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("disk of vm1", File.ReadAllText(Path.Combine(dir, "vm1.vmdk")));
            Assert.Contains("scsi0:0.fileName = \"vm1.vmdk\"\n", File.ReadAllText(Path.Combine(dir, "vm1.vmx")));
            CVm registered = FindVm(target, vmx);
            Assert.Equal(VirtualMachinePowerState.poweredOff, registered.PowerState);
            // After this rename, the second restore shows the VM under its old reference with the
            // name vm1 again.
            new CSoapConnection(target.Name).RenameVm(registered.Ref, "renamed");

            // A second restore over the registered, powered-off VM keeps its reference and powers
            // it on. It also adds uuid.action = "keep" to the .vmx.
            Restore(backupHost, target, "vm1", true);
            CVm reloaded = FindVm(target, vmx);
            Assert.Equal(new[] { registered.Ref, "vm1", "poweredOn" },
                new[] { reloaded.Ref, reloaded.Name, reloaded.PowerState.ToString() });
            Assert.Contains("uuid.action = \"keep\"", File.ReadAllText(Path.Combine(dir, "vm1.vmx")));

            // A third restore while the VM runs is refused, leaving its files and power state as
            // they were.
            CommonException running = Assert.Throws<CommonException>(() => Restore(backupHost, target, "vm1", true));
            Assert.Equal("Failed to restore VM \"" + vmx + "\". It is in the running state", running.Message);
            Assert.True(File.Exists(Path.Combine(dir, "vm1.vmdk")));
            Assert.Equal(VirtualMachinePowerState.poweredOn, FindVm(target, vmx).PowerState);

            string text = File.ReadAllText(log);
            // Each of the three restores, the refused one included, logs one started line and one
            // stopped line.
            Assert.Equal(3, Regex.Matches(text, "Restore of VM \"vm1\" started").Count);
            Assert.Equal(3, Regex.Matches(text, "Restore of VM \"vm1\" stopped").Count);
        }

        [Fact]
        public void RestoreFailingAfterItsFilesUndoesThem()
        {
            MainDs ds;
            CDBHost backupHost = MakeBackup(out ds);
            CDBHost target = NewHost(ds);
            // vm2 is a template: it is registered, and powering it on fails.
            Exception failed = Assert.ThrowsAny<Exception>(() => Restore(backupHost, target, "vm2", true));
            // The power-on failure comes after the files were copied and the template was
            // registered.
            Assert.Contains("is a template", failed.Message);
            // The undo unregisters the template and removes its folder from the target's
            // datastore.
            Assert.Null(FindVm(target, "/vmfs/volumes/ds1/vm2/vm2.vmtx"));
            Assert.False(Directory.Exists(StubHosts.LocalPath(target.Name, "/vmfs/volumes/ds1/vm2")));
        }
    }
}
