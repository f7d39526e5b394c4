/*
 * Restores a whole virtual machine from a backup. PreRestore reads the backup's summary to get the
 * file list, finds the target folder on the chosen datastore, stops if a powered-on VM is
 * registered at the target config path, and recreates an empty target directory. PostRestore fixes
 * disk paths in the restored config file, then registers the VM or reloads and renames an existing
 * one, and can power it on. Undo unregisters the VM and deletes what was restored. _hierarchy is
 * filled in PreRestore and reused by PostRestore, and _vmRef is set in PostRestore and read by
 * Undo.
 */
using System;
using System.IO;
using CylenoSoap;
using VimApi;
using CommonTools;
using DBManager;
using AgentProvider;
using Cyleno.ESX.XmlFramework;
using ManagerLib;

namespace SyraVo
{
	public class RestoreFullVM : RestoreVMFilesOnly
	{
		/// <summary>
		/// Inventory snapshot fetched over SOAP; PostRestore fetches it only when none is held, so
		/// it can date from before the files were copied.
		/// </summary>
		private CHierarchy _hierarchy;
		/// <summary>
		/// Reference of the registered or reloaded VM; it stays null until PostRestore sets it, and
		/// UnregisterVM does nothing while it is null or empty.
		/// </summary>
		private string _vmRef;

		protected override void PreRestore(IFileCommander fileComm, RestoreVMFiles.RestoreFilesInfo restoreFilesInfo, 
			RestoreFactory.RestoreItem restoreItem)
		{
			string statusStr = string.Format("Restoring \"{0}\" to \"{1}\"", restoreFilesInfo.vmName, 
				restoreFilesInfo.restoreHost.Name);

			restoreFilesInfo.operationProgress.SetCaption(statusStr);

			// GetVmxFile throws if the summary lists no .vmx or .vmtx file, so such a backup fails
			// here before anything on the target is changed.
			var files = GetVmFiles(restoreFilesInfo);
			string srcVmxName = GetVmxFile(files).filename;

			CSoapPath targetDirPath, targetVmxPath;
			string targetDir, targetVmx;

			using (CSoapConnection soap = SSoapConnection.Create(restoreFilesInfo.restoreHost.GetSoapConnHost()))
			{
				_hierarchy = soap.GetHierarchy();

				HostSystem host = (HostSystem)_hierarchy.HostsAndVms().GetChild(restoreFilesInfo.restoreHost.Reference,
					CEntity.EType.ET_HOST, true);
				
				// The datacenter is needed because the datastore is looked up within the scope of
				// the datacenter's reference.
				Datacenter dc = (Datacenter)host.GetParent(CEntity.EType.ET_DATACENTER);
				CSoapDatastore datastore = soap.GetDatastore(restoreFilesInfo.storageRef, dc.Ref);

				statusStr = statusStr + " ( " + datastore.BasePath + " )";
				restoreFilesInfo.operationProgress.SetCaption(statusStr);
				
                CSoapPath dstFolderPath = datastore.GetRoot(restoreFilesInfo.restoreHost.Reference).Path;
				
                // The target directory is named after the VM and sits directly under the datastore
                // root, so restoring VM "web01" writes into a "web01" folder there.
                targetDirPath = dstFolderPath.Combine(restoreFilesInfo.vmName);
				targetDir = fileComm.PathToLink(targetDirPath);

				LogFile.AppendToLog(1, "Target dir: \"{0}\"", targetDir);

				targetVmxPath = targetDirPath.Combine(srcVmxName);
				targetVmx = fileComm.PathToLink(targetVmxPath);

				LogFile.AppendToLog(1, "Target config file: \"{0}\"", targetVmx);

				// A powered-on VM registered at this config path would have its directory deleted
				// under it a few steps later, so the restore is stopped instead.
				var vm = CHierarchyHelper.FindVmByVmxScPath(_hierarchy.FoldersAndVms(), targetVmxPath.ScPath);

				if (null != vm)
				{
					if (VirtualMachinePowerState.poweredOn == vm.PowerState)
					{
						throw new CommonException("Failed to restore VM \"{0}\". It is in the running state", 
							targetVmx);
					}
				}
			}

			LogFile.AppendToLog(1, "Checking directory \"{0}\"", targetDir);

			// The whole existing directory is removed so that files left by an earlier VM do not
			// mix with the restored ones; a registered, powered-off VM keeps its registration and
			// is reloaded in PostRestore.
			if (fileComm.IsExists(targetDir))
			{
				LogFile.AppendToLog(1, "Target directory \"{0}\" exists, delete it", targetDir);
				fileComm.DeleteDir(targetDir);
			}

            LogFile.AppendToLog(1, "Building path {0}", targetDir);
			fileComm.CreateDir(targetDir);

			// These values go back through restoreFilesInfo, and PostRestore and Undo read the
			// target paths from it.
			restoreFilesInfo.filesInBackupToRestore = files;
			restoreFilesInfo.targetDir = targetDir;
			restoreFilesInfo.targetVmxPath = targetVmxPath;
			restoreFilesInfo.targetVmx = targetVmx;
		}

		/// <summary>
		/// Each restored path that still exists is deleted; a failure is logged for that file only,
		/// so the other deletions still run.
		/// </summary>
		protected void DeleteRestoredFiles(IFileCommander fileCommander, RestoreVMFiles.RestoreFilesInfo rfi)
		{
			foreach (string filePath in rfi.restoredFiles)
			{
				try
				{
					if (fileCommander.IsExists(filePath))
					{
						LogFile.AppendToLog(1, "Deleting file \"{0}\"", filePath);
						fileCommander.DeleteFile(filePath);
					}
				}
				catch (Exception ex)
				{
					CCatcher.Write(ex);
				}
			}
		}

		/// <summary>
		/// Errors are logged and swallowed so that Undo can finish.
		/// </summary>
		private static void DeleteTargetDir(IFileCommander fileCommander, RestoreVMFiles.RestoreFilesInfo rfi)
		{
			try
			{
				LogFile.AppendToLog(1, "Deleting target directory: '{0}'", rfi.targetDir);
				fileCommander.DeleteDir(rfi.targetDir);
			}
			catch (Exception ex)
			{
				CCatcher.Write(ex);
			}
		}

		/// <summary>
		/// Unregistering and deleting share one try block, so if unregistering throws, the files
		/// are left in place and the error is only logged.
		/// </summary>
		protected override void Undo(RestoreVMFiles.RestoreFilesInfo restoreFilesInfo)
		{
			try
			{
				UnregisterVM(restoreFilesInfo);
				DeleteVM(restoreFilesInfo);
			}
			catch (Exception ex)
			{
				CCatcher.Write(ex);
			}
		}

		private void UnregisterVM(RestoreVMFiles.RestoreFilesInfo restoreFilesInfo)
		{
			if(!string.IsNullOrEmpty(_vmRef))
			{
				using (CSoapConnection soap = SSoapConnection.Create(restoreFilesInfo.restoreHost.GetSoapConnHost()))
				{
					soap.UnregisterVM(_vmRef);
				}
			}
		}

		private void DeleteVM(RestoreVMFiles.RestoreFilesInfo restoreFilesInfo)
		{
			// Undo is given no file commander, so it opens its own for the restore host.
			using (IFileCommander fileCommander = FileCommanderFactory.GetCommander(restoreFilesInfo.restoreHost))
			{
				DeleteRestoredFiles(fileCommander, restoreFilesInfo);
				DeleteTargetDir(fileCommander, restoreFilesInfo);
			}
		}

		protected override void PostRestore(IFileCommander fileComm, RestoreVMFiles.RestoreFilesInfo restoreFilesInfo, 
			RestoreFactory.RestoreItem restoreItem)
		{
			// Disk references in the restored config file are updated for the backup and restore
			// hosts before the VM is registered or reloaded.
			SReplicaHelper.UpdateVmxDiskPaths(fileComm, restoreFilesInfo.backupHost, restoreFilesInfo.restoreHost, 
				restoreFilesInfo.targetVmx, "");

			// Only when the file commander is a LinFileCommander is the config file set to mode
			// 0755, through its SoapPerl channel.
			if(fileComm is LinFileCommander)
			{
				SetConfigurationFileAccessPermissions(fileComm, restoreFilesInfo.targetVmxPath);
			}

			using (	CSoapConnection soap = SSoapConnection.Create(restoreFilesInfo.restoreHost.GetSoapConnHost()) )
			{
				if (null == _hierarchy)
				{
					_hierarchy = soap.GetHierarchy( );
				}

				CEntity foldersAndVms = _hierarchy.FoldersAndVms();
				CVm existingVm = CHierarchyHelper.FindVmByVmxScPath(foldersAndVms, restoreFilesInfo.targetVmxPath.ScPath);

				// A new VM is registered into the datacenter's "vm" folder; the host's datacenter
				// is found under HostsAndVms, then located by its reference under FoldersAndVms to
				// reach that folder.
				if (null == existingVm)
				{
					restoreFilesInfo.operationProgress.SetStatus(string.Format("Registering machine \"{0}\"", 
						restoreFilesInfo.vmName));

					HostSystem host = (HostSystem)_hierarchy.HostsAndVms().GetChild(restoreFilesInfo.restoreHost.Reference,
						CEntity.EType.ET_HOST, true);

					Datacenter parentPoolDC = (Datacenter)host.GetParent(CEntity.EType.ET_DATACENTER);
					var  dc = (Datacenter)foldersAndVms.GetChild(parentPoolDC.Ref, CEntity.EType.ET_DATACENTER, true);
					var folder = (Folder)CHierarchyHelper.GetFirstChildByName(dc, "vm", false);

					// A .vmtx config file makes the registration a template.
					_vmRef = soap.RegisterVM(restoreFilesInfo.targetVmxPath.FullName, restoreFilesInfo.vmName,
						CFileToBackup.IsVmtx(restoreFilesInfo.targetVmxPath.FullName), restoreFilesInfo.resourcePoolRef, 
						restoreFilesInfo.restoreHost.Reference, folder.Ref);
				}
				else // VM exists
				{
					restoreFilesInfo.operationProgress.SetStatus(string.Format("Reloading machine \"{0}\"", 
						restoreFilesInfo.vmName));
					// Reload makes the VM read the config file the restore has just overwritten,
					// and the rename applies the chosen name.
					soap.Reload(existingVm.Ref);
					soap.RenameVm(existingVm.Ref, restoreFilesInfo.vmName);
					_vmRef = existingVm.Ref;
				}

				if(restoreFilesInfo.isPowerOn)
				{
					restoreFilesInfo.operationProgress.SetStatus(string.Format("Powering on machine \"{0}\"", 
						restoreFilesInfo.vmName));
					soap.SetVmCustomConfigOption(_vmRef, "uuid.action", "keep");
					//UUID dialog appears when a vm is power on
					soap.PowerOn(_vmRef, 1000 * 60 * 10);
				}
			}
		}

		private static void SetConfigurationFileAccessPermissions(IFileCommander fileComm, CSoapPath targetVmxPath)
		{
			var linFileCommander = (LinFileCommander)fileComm;

			LogFile.AppendToLog(1, "Setting configuration file access permissions");

			ESXManager.Chmod(linFileCommander.SoapPerl, "0755", 
				linFileCommander.PathToLink(targetVmxPath));
		}

		private BackupSummary.FilesRow[] GetVmFiles(RestoreVMFiles.RestoreFilesInfo restoreFilesInfo)
		{
			// Only the first object row of the summary is used; an empty Object table throws here.
			BackupSummary bs = LoadSummary(restoreFilesInfo.backupHost, restoreFilesInfo.OIB.filename, restoreFilesInfo.folderInsideBackup);
			BackupSummary.ObjectRow objectRow = bs.Object[0];
			return objectRow.GetFilesRows();
		}

		private static BackupSummary.FilesRow GetVmxFile(BackupSummary.FilesRow[] files)
		{
			// The first .vmx or .vmtx entry, in summary order, is taken as the config file.
			foreach (BackupSummary.FilesRow fileRow in files)
			{
				if (CFileToBackup.IsVmx(fileRow.filename) || CFileToBackup.IsVmtx(fileRow.filename))
				{
					return fileRow;
				}
			}
			throw new CommonException("VMX/VMTX file was not found in the summary");
		}

		private BackupSummary LoadSummary(CDBHost host, String backupFilePath, String insideDir)
		{
			try
			{
				// A RestoreAgent client on the backup host pulls summary.xml out of the archive as
				// text, and any failure is wrapped with the archive path and the inner directory.
				using (BackupClient restoreClient = ClientFactoryEx.StartClient(host, "RestoreAgent"))
				{
					string summaryText = restoreClient.Tar2Text(backupFilePath, insideDir, "summary.xml");
					return BackupSummary.LoadFromText(summaryText);
				}
			}
			catch (Exception ex)
			{
				throw new CommonException(ex,
					"Cannot get summary from backup file \"{0}\", inside dir \"{1}\"",
					backupFilePath, insideDir);
			}
		}
	}
}
