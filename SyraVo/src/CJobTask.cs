/*
 * Turns a backup job into a flat list of tasks. Each job entry with an object id becomes one task.
 * An entry with no object id is a folder and becomes one HOST task for each host in that folder
 * and its subfolders. Every task carries the host, id, name, type, VI type and the entry's
 * effective VSS options, and the whole list is logged before it is returned.
 */
using System;
using System.Collections.Generic;
using CommonTools;
using DBManager;
using CylenoSoap;

namespace SyraVo
{
	class JobTask
	{
	}

	public class CJobTask
	{
		private string _objectName;
		private string _objectViType;
		private CDBHost _objectHost;
		private string _objectId;
		private CDBObject.EType _objectType;

		private CVssOptions _vssOptions;
		
		public string ObjectName
		{
			get
			{
				return _objectName;
			}
		}

		public string DisplayObjectName
		{
			get
			{
				// Names in link form are turned into a full path through CSoapPath; other names
				// are returned unchanged.
				if (CSoapPath.IsLink(_objectName))
				{
					return CSoapPath.CreateFromLink(_objectName).FullName;
				}
				return _objectName;
			}
		}

		public string viObjectType
		{ 
			get
			{
				return _objectViType;
			}
		}

		public CDBHost ObjectHost
		{
			get
			{
				return _objectHost;
			}
		}

		public string ObjectID
		{
			get
			{
				return _objectId;
			}
		}

		public CDBObject.EType ObjectType
		{
			get
			{
				return _objectType;
			}
		}

		public CVssOptions VssOptions
		{
			get
			{
				return _vssOptions;
			}
		}

		public CJobTask(CDBHost host, string objectId, string objectName, CDBObject.EType objectType, 
			string objectViType, CVssOptions vssOptions)
		{
			_objectHost		= host;
			_objectId		= objectId;
			_objectType		= objectType;
			_objectName		= objectName;
			_objectViType	= objectViType;
			_vssOptions		= vssOptions;
		}

		static public List<CJobTask> CreateTasksFromJob(CDBJob job)
		{
			List<CJobTask> objects = new List<CJobTask>();

			foreach(MainDs.ObjectsInJobsRow objectInJobRow 
				in job.Row.GetObjectsInJobsRows())
			{
				CDBObjectInJob objectInJob = new CDBObjectInJob(job.DBManager, objectInJobRow);
				
				if(objectInJobRow.Isobject_idNull())
				{
					// processing folder
					CDBHost [] hosts = GetAllHostsOfFolder(job.DBManager, objectInJobRow.folder_id);

					// Folder hosts use their id as the object id, their name as the object name,
					// type HOST and an empty VI type.
					foreach(CDBHost host in hosts)
					{
						objects.Add(new CJobTask(host, host.Id.ToString(), host.Name, CDBObject.EType.HOST, 
							"", objectInJob.GetEffectiveVssOptions()));
					}
				}
				else//processing object
				{
					// The host comes from the object's host_id, and the stored type number is cast
					// to CDBObject.EType.
					objects.Add(new CJobTask(
						CDBHost.Get(job.DBManager, objectInJobRow.BObjectsRow.host_id),
						objectInJobRow.BObjectsRow.object_id, 
						objectInJobRow.BObjectsRow.object_name,
						(CDBObject.EType)objectInJobRow.BObjectsRow.type,
						objectInJobRow.BObjectsRow.viobject_type,
						objectInJob.GetEffectiveVssOptions()));
				}
			}

			LogData(objects);

			return objects;
		}

		public static void LogData(List<CJobTask> tasks)
		{
			foreach(CJobTask task in tasks)
			{
				task.LogData();
			}
		}

		public void LogData()
		{
			LogFile.AppendToLog(1, "Job task: host \"{0}\", object \"{1}\", type \"{2}\", viType \"{3}\"",
							_objectHost.Name, _objectName, _objectType.ToString(), _objectViType);

			LogFile.AppendToLog(1, "Effective VSS options: {0}", CVssOptions.Serialize(_vssOptions));
		}

		private static CDBHost [] GetAllHostsOfFolder(CDBManager dbManager, Guid folderID)
		{
			MainDs.FoldersRow folderRow = dbManager.MainDS.Folders.FindByid(folderID);

			List<MainDs.HostsRow> hostRows = new List<MainDs.HostsRow>();

			GetHostsRecursive(folderRow, ref hostRows);

			List<CDBHost> hosts = new List<CDBHost>();

			foreach(MainDs.HostsRow hostRow in hostRows)
			{
				// A host that fails to load is logged and skipped, so the rest of the folder's
				// hosts still become tasks.
				try
				{
					hosts.Add(CDBHost.Get(dbManager, hostRow.id));
				}
				catch(Exception ex)
				{
					CCatcher.Write(new CommonException(ex,
						"Failed to get host information. Skipping Host"));
				}
			}

			return hosts.ToArray();
		}

		/// <summary>
		/// Collects a folder's own hosts, then recurses into its subfolders; the Contains check
		/// keeps a host listed in several folders to its first occurrence only.
		/// </summary>
		private static void GetHostsRecursive(MainDs.FoldersRow folderRow, ref List<MainDs.HostsRow> hostRows)
		{
			foreach(MainDs.Folder_HostRow folderHostRow in folderRow.GetFolder_HostRows())
			{
				if (!hostRows.Contains(folderHostRow.HostsRow))
				{
					hostRows.Add(folderHostRow.HostsRow);
				}
			}

			foreach(MainDs.FoldersRow childFolder in folderRow.GetFoldersRows())
			{
				GetHostsRecursive(childFolder, ref hostRows);
			}
		}
	}
}
