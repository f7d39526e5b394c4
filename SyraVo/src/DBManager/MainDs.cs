/*
 * The catalogue: hosts and their folders, jobs and the objects they hold, and the backups with the
 * objects in them. It is one DataSet whose tables hand out typed rows, kept as the DataSet's XML in
 * the file that the CatalogueFile setting names.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;

namespace DBManager
{
	public class MainDs : DataSet
	{
		/// <summary>
		/// A table whose first column "id" is its key and whose rows are of type TRow.
		/// </summary>
		public class Table<TRow> : DataTable where TRow : DataRow
		{
			private Func<DataRowBuilder, TRow> _create;

			internal Table(string name, Func<DataRowBuilder, TRow> create, params object[] columns) : base(name)
			{
				_create = create;
				Columns.Add("id", typeof(Guid));
				for (int i = 0; i < columns.Length; i += 2)
				{
					Columns.Add((string)columns[i], (Type)columns[i + 1]);
				}
				PrimaryKey = new DataColumn[] { Columns["id"] };
			}

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return _create(builder);
			}

			public TRow FindByid(Guid id)
			{
				return (TRow)Rows.Find(id);
			}

			/// <summary>
			/// Adds a row with a new id and the given column values, given as name, value pairs.
			/// </summary>
			public TRow AddRow(params object[] values)
			{
				TRow row = (TRow)NewRow();
				row["id"] = Guid.NewGuid();
				for (int i = 0; i < values.Length; i += 2)
				{
					row[(string)values[i]] = values[i + 1] ?? DBNull.Value;
				}
				Rows.Add(row);
				return row;
			}
		}

		public class Row : DataRow
		{
			internal Row(DataRowBuilder builder) : base(builder)
			{
			}

			public Guid id
			{
				get { return (Guid)this["id"]; }
			}

			/// <summary>
			/// The value of a column, or the type's default when it is null.
			/// </summary>
			public T Get<T>(string column)
			{
				return IsNull(column) ? default(T) : (T)this[column];
			}

			protected T[] Children<T>(string relation) where T : DataRow
			{
				return Array.ConvertAll(GetChildRows(relation), r => (T)r);
			}
		}

		public class HostsRow : Row
		{
			internal HostsRow(DataRowBuilder b) : base(b) { }
		}

		public class FoldersRow : Row
		{
			internal FoldersRow(DataRowBuilder b) : base(b) { }
			public Folder_HostRow[] GetFolder_HostRows() { return Children<Folder_HostRow>("Folders_Folder_Host"); }
			public FoldersRow[] GetFoldersRows() { return Children<FoldersRow>("Folders_Folders"); }
		}

		public class Folder_HostRow : Row
		{
			internal Folder_HostRow(DataRowBuilder b) : base(b) { }
			public HostsRow HostsRow { get { return (HostsRow)GetParentRow("Hosts_Folder_Host"); } }
		}

		public class JobsRow : Row
		{
			internal JobsRow(DataRowBuilder b) : base(b) { }
			public ObjectsInJobsRow[] GetObjectsInJobsRows() { return Children<ObjectsInJobsRow>("Jobs_ObjectsInJobs"); }
		}

		public class ObjectsInJobsRow : Row
		{
			internal ObjectsInJobsRow(DataRowBuilder b) : base(b) { }
			public bool Isobject_idNull() { return IsNull("object_id"); }
			public Guid folder_id { get { return (Guid)this["folder_id"]; } }
			public BObjectsRow BObjectsRow { get { return (BObjectsRow)GetParentRow("BObjects_ObjectsInJobs"); } }
			public JobsRow JobsRow { get { return (JobsRow)GetParentRow("Jobs_ObjectsInJobs"); } }
		}

		public class BObjectsRow : Row
		{
			internal BObjectsRow(DataRowBuilder b) : base(b) { }
			public Guid host_id { get { return (Guid)this["host_id"]; } }
			public string object_id { get { return (string)this["object_id"]; } }
			public string object_name { get { return (string)this["object_name"]; } }
			public int type { get { return (int)this["type"]; } }
			public string viobject_type { get { return Get<string>("viobject_type") ?? ""; } }
		}

		public class BackupsRow : Row
		{
			internal BackupsRow(DataRowBuilder b) : base(b) { }
			public string job_name { get { return Get<string>("job_name"); } }
			public ObjectsInBackupsRow[] GetObjectsInBackupsRows() { return Children<ObjectsInBackupsRow>("Backups_ObjectsInBackups"); }
			public BackupsRow[] GetRollbackRows() { return Children<BackupsRow>("Backups_Backups"); }
		}

		public class ObjectsInBackupsRow : Row
		{
			internal ObjectsInBackupsRow(DataRowBuilder b) : base(b) { }
			public BObjectsRow BObjectsRow { get { return (BObjectsRow)GetParentRow("BObjects_ObjectsInBackups"); } }
		}

		public readonly Table<HostsRow> Hosts = new Table<HostsRow>("Hosts", b => new HostsRow(b),
			"name", typeof(string), "reference", typeof(string), "type", typeof(int),
			"ssh_enabled", typeof(bool), "ssh_port", typeof(int), "ssh_user", typeof(string),
			"ssh_password", typeof(string), "ssh_elevate_root", typeof(bool), "ssh_root_password", typeof(string),
			"ssh_auto_sudo", typeof(bool), "start_port", typeof(int), "end_port", typeof(int),
			"server_side", typeof(bool), "buffer_size", typeof(int));
		public readonly Table<FoldersRow> Folders = new Table<FoldersRow>("Folders", b => new FoldersRow(b),
			"name", typeof(string), "parent_id", typeof(Guid));
		public readonly Table<Folder_HostRow> Folder_Host = new Table<Folder_HostRow>("Folder_Host", b => new Folder_HostRow(b),
			"folder_id", typeof(Guid), "host_id", typeof(Guid));
		public readonly Table<JobsRow> Jobs = new Table<JobsRow>("Jobs", b => new JobsRow(b),
			"name", typeof(string), "is_deleted", typeof(bool), "schedule", typeof(string), "options", typeof(string),
			"vss_options", typeof(string), "target_host_id", typeof(Guid), "target_file", typeof(string));
		public readonly Table<ObjectsInJobsRow> ObjectsInJobs = new Table<ObjectsInJobsRow>("ObjectsInJobs", b => new ObjectsInJobsRow(b),
			"job_id", typeof(Guid), "object_id", typeof(Guid), "folder_id", typeof(Guid), "vss_options", typeof(string));
		public readonly Table<BObjectsRow> BObjects = new Table<BObjectsRow>("BObjects", b => new BObjectsRow(b),
			"host_id", typeof(Guid), "object_id", typeof(string), "object_name", typeof(string), "type", typeof(int),
			"viobject_type", typeof(string));
		public readonly Table<BackupsRow> Backups = new Table<BackupsRow>("Backups", b => new BackupsRow(b),
			"host_id", typeof(Guid), "file_name", typeof(string), "date", typeof(DateTime), "parent_id", typeof(Guid),
			"job_id", typeof(Guid), "job_name", typeof(string), "job_type", typeof(int), "version", typeof(int),
			"file_size", typeof(long), "data_size", typeof(long), "dedup_ratio", typeof(int), "compress_ratio", typeof(int));
		public readonly Table<ObjectsInBackupsRow> ObjectsInBackups = new Table<ObjectsInBackupsRow>("ObjectsInBackups", b => new ObjectsInBackupsRow(b),
			"backup_id", typeof(Guid), "object_id", typeof(Guid), "file_name", typeof(string), "corrupted", typeof(bool),
			"is_full", typeof(bool), "creation_time", typeof(DateTime));

		/// <summary>
		/// The file the catalogue is read from and saved to.
		/// </summary>
		public string FileName;

		public MainDs() : base("MainDs")
		{
			Tables.AddRange(new DataTable[] { Hosts, Folders, Folder_Host, Jobs, ObjectsInJobs, BObjects, Backups, ObjectsInBackups });
			// Deleting a parent row deletes its children: a backup takes its rollbacks and objects along.
			Relate(Folders, "parent_id", Folders);
			Relate(Folders, "folder_id", Folder_Host);
			Relate(Hosts, "host_id", Folder_Host);
			Relate(Jobs, "job_id", ObjectsInJobs);
			Relate(BObjects, "object_id", ObjectsInJobs);
			Relate(Folders, "folder_id", ObjectsInJobs);
			Relate(Hosts, "host_id", BObjects);
			Relate(Backups, "parent_id", Backups);
			Relate(Backups, "backup_id", ObjectsInBackups);
			Relate(BObjects, "object_id", ObjectsInBackups);
		}

		private void Relate(DataTable parent, string column, DataTable child)
		{
			Relations.Add(parent.TableName + "_" + child.TableName, parent.Columns["id"], child.Columns[column]);
		}

		/// <summary>
		/// The catalogue file named by the CatalogueFile setting, Catalogue.xml in the program's
		/// folder when the setting is missing.
		/// </summary>
		public static string DefaultFileName
		{
			get
			{
				return ConfigurationManager.AppSettings["CatalogueFile"] ??
					Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalogue.xml");
			}
		}

		public static MainDs Load()
		{
			return Load(DefaultFileName);
		}

		/// <summary>
		/// Reads the catalogue from its file; a missing file gives an empty catalogue that is saved
		/// to that file.
		/// </summary>
		public static MainDs Load(string fileName)
		{
			MainDs ds = new MainDs();
			ds.FileName = fileName;
			if (File.Exists(fileName))
			{
				ds.EnforceConstraints = false;
				ds.ReadXml(fileName, XmlReadMode.IgnoreSchema);
				ds.EnforceConstraints = true;
				ds.AcceptChanges();
			}
			return ds;
		}

		public void Save()
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
			Directory.CreateDirectory(dir);
			WriteXml(FileName, XmlWriteMode.IgnoreSchema);
			AcceptChanges();
		}
	}
}
