/*
 * Backups of the catalogue (a backup file with its chain of rollbacks), the objects backed up and
 * the objects in each backup.
 */
using System;
using System.Collections.Generic;
using CommonTools;

namespace DBManager
{
	/// <summary>
	/// Holds the figures that SetStats copies into a backup row's file_size, data_size, dedup_ratio
	/// and compress_ratio columns.
	/// </summary>
	public class CBackupStats
	{
		public long FileSize;
		public long DataSize;
		public int DedupRatio;
		public int CompressRatio;

		public CBackupStats(long fileSize, long dataSize, int dedupRatio, int compressRatio)
		{
			FileSize = fileSize;
			DataSize = dataSize;
			DedupRatio = dedupRatio;
			CompressRatio = compressRatio;
		}
	}

	/// <summary>
	/// Wraps one Backups row. Its properties read columns through Row.Get, so a null column yields
	/// the type's default, for example Guid.Empty for a missing job_id.
	/// </summary>
	public class CDBBackup
	{
		private CDBManager _dbManager;
		private MainDs.BackupsRow _row;

		public CDBBackup(CDBManager dbManager, MainDs.BackupsRow row)
		{
			_dbManager = dbManager;
			_row = row;
		}

		public MainDs.BackupsRow Row { get { return _row; } }
		public Guid Id { get { return _row.id; } }
		public Guid HostId { get { return _row.Get<Guid>("host_id"); } }
		public string FileName { get { return _row.Get<string>("file_name"); } }
		public string FileNameFromObject { get { return FileName; } }
		public DateTime Date { get { return _row.Get<DateTime>("date"); } }
		public Guid JobId { get { return _row.Get<Guid>("job_id"); } }
		public string JobName { get { return _row.job_name; } }
		public int JobType { get { return _row.Get<int>("job_type"); } }
		public int Version { get { return _row.Get<int>("version"); } }

		/// <summary>
		/// Checks the column's DBNull state directly, because FileName maps a null column to a null
		/// string.
		/// </summary>
		public bool FileNameIsNull()
		{
			return _row.IsNull("file_name");
		}

		public List<CDBObjectInBackup> GetObjectsInBackup()
		{
			List<CDBObjectInBackup> objects = new List<CDBObjectInBackup>();
			// Reads child rows through the Backups_ObjectsInBackups relation, so a backup with no
			// objects gives an empty list.
			foreach (MainDs.ObjectsInBackupsRow row in _row.GetObjectsInBackupsRows())
			{
				objects.Add(new CDBObjectInBackup(row));
			}
			return objects;
		}

		/// <summary>
		/// The rollback made from this backup, or null.
		/// </summary>
		public CDBBackup FindRollback()
		{
			// Rollbacks are child rows linked by parent_id through the Backups_Backups
			// self-relation. Only the first one the relation returns is used.
			MainDs.BackupsRow[] rows = _row.GetRollbackRows();
			return rows.Length == 0 ? null : new CDBBackup(_dbManager, rows[0]);
		}

		public CDBBackup CreateRollback(string fileName, DateTime date)
		{
			// The rollback copies this backup's host, job and version, and names this backup as
			// its parent. Deleting this row therefore takes the rollback with it.
			return Create(_dbManager, HostId, fileName, date, this, JobId, JobName, JobType, Version);
		}

		public void SetStats(CBackupStats stats)
		{
			// Changes only the in-memory row; nothing reaches the file until CDBManager.Save runs.
			_row["file_size"] = stats.FileSize;
			_row["data_size"] = stats.DataSize;
			_row["dedup_ratio"] = stats.DedupRatio;
			_row["compress_ratio"] = stats.CompressRatio;
		}

		/// <summary>
		/// A new backup row; a rollback names the backup it was made from as parent.
		/// </summary>
		public static CDBBackup Create(CDBManager dbManager, Guid hostId, string fileName, DateTime date,
			CDBBackup parent, Guid jobId, string jobName, int jobType, int version)
		{
			// The (object) cast lets the conditional mix null and Guid. AddRow then stores the
			// null as DBNull, which marks a backup with no parent.
			return new CDBBackup(dbManager, dbManager.MainDS.Backups.AddRow("host_id", hostId, "file_name", fileName,
				"date", date, "parent_id", parent == null ? (object)null : parent.Id, "job_id", jobId,
				"job_name", jobName, "job_type", jobType, "version", version));
		}

		public static CDBBackup Find(CDBManager dbManager, Guid id)
		{
			MainDs.BackupsRow row = dbManager.MainDS.Backups.FindByid(id);
			return row == null ? null : new CDBBackup(dbManager, row);
		}

		/// <summary>
		/// The backup of that file on that host, paths compared without case, or null.
		/// </summary>
		public static CDBBackup Find(CDBManager dbManager, Guid hostId, string fileName)
		{
			// A linear scan that returns the first match. Deleted rows are skipped because reading
			// their columns throws.
			foreach (MainDs.BackupsRow row in dbManager.MainDS.Backups.Rows)
			{
				if (row.RowState != System.Data.DataRowState.Deleted && row.Get<Guid>("host_id") == hostId &&
					string.Equals(row.Get<string>("file_name"), fileName, StringComparison.OrdinalIgnoreCase))
				{
					return new CDBBackup(dbManager, row);
				}
			}
			return null;
		}

		public static CDBBackup Get(CDBManager dbManager, Guid id)
		{
			CDBBackup backup = Find(dbManager, id);
			if (backup == null)
			{
				// The doubled braces are escapes that print literal braces around the id.
				throw new CommonException("Backup {{{0}}} is not found", id);
			}
			return backup;
		}

		public static CDBBackup Get(CDBManager dbManager, Guid hostId, string fileName)
		{
			CDBBackup backup = Find(dbManager, hostId, fileName);
			if (backup == null)
			{
				throw new CommonException("Backup \"{0}\" is not found", fileName);
			}
			return backup;
		}
	}

	public class CDBObjectInBackup
	{
		private MainDs.ObjectsInBackupsRow _row;

		public CDBObjectInBackup(MainDs.ObjectsInBackupsRow row)
		{
			_row = row;
		}

		/// <summary>
		/// The object's place in the backup: its folder inside a backup file, its file for a replica.
		/// </summary>
		public string FileName { get { return _row.Get<string>("file_name"); } }
	}

	public class CDBObject
	{
		/// <summary>
		/// Stored in the type column as its int value, so VM is 0 and HOST is 1.
		/// </summary>
		public enum EType
		{
			VM,
			HOST
		}

		private CDBManager _dbManager;
		private MainDs.BObjectsRow _row;

		public CDBObject(CDBManager dbManager, MainDs.BObjectsRow row)
		{
			_dbManager = dbManager;
			_row = row;
		}

		public Guid Id { get { return _row.id; } }

		/// <summary>
		/// The host's object with that VI id, its name updated, or a new one.
		/// </summary>
		public static CDBObject FindOrCreate(CDBManager dbManager, Guid hostId, string name, string objectId,
			EType type, string viType)
		{
			foreach (MainDs.BObjectsRow row in dbManager.MainDS.BObjects.Rows)
			{
				// Matching uses only host and object id, so one VI object maps to one row per
				// host. Deleted rows are skipped.
				if (row.RowState != System.Data.DataRowState.Deleted && row.host_id == hostId && row.object_id == objectId)
				{
					// Only the name is refreshed; the type and viobject_type of an existing row
					// stay as first stored.
					row["object_name"] = name;
					return new CDBObject(dbManager, row);
				}
			}
			return new CDBObject(dbManager, dbManager.MainDS.BObjects.AddRow("host_id", hostId, "object_id", objectId,
				"object_name", name, "type", (int)type, "viobject_type", viType));
		}

		public CDBObjectInBackup AddToBackup(CDBBackup backup, string fileName, bool corrupted, bool isFull, DateTime creationTime)
		{
			// Adds an ObjectsInBackups row that links the backup to this object. The row carries
			// the object's place in the backup and its corrupted and full flags.
			return new CDBObjectInBackup(_dbManager.MainDS.ObjectsInBackups.AddRow("backup_id", backup.Id, "object_id", Id,
				"file_name", fileName, "corrupted", corrupted, "is_full", isFull, "creation_time", creationTime));
		}
	}
}
