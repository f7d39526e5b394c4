/*
 * The summary a backup file holds for each VM (summary.xml in the VM's folder): the VM and the job
 * that backed it up (Object), with the VM's files (Files) nested in it, read as the DataSet's XML.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;

namespace ManagerLib
{
	public class BackupSummary : DataSet
	{
		/// <summary>
		/// A table whose rows are of type TRow, read by index or in a foreach.
		/// </summary>
		public class Table<TRow> : DataTable where TRow : DataRow
		{
			private Func<DataRowBuilder, TRow> _create;

			internal Table(string name, Func<DataRowBuilder, TRow> create, params object[] columns) : base(name)
			{
				_create = create;
				for (int i = 0; i < columns.Length; i += 2)
				{
					Columns.Add((string)columns[i], (Type)columns[i + 1]);
				}
			}

			public TRow this[int index]
			{
				get { return (TRow)Rows[index]; }
			}

			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return _create(builder);
			}
		}

		public class ObjectRow : DataRow
		{
			internal ObjectRow(DataRowBuilder b) : base(b) { }
			public string name { get { return (string)this["name"]; } }
			public string host_name { get { return (string)this["host_name"]; } }
			public string object_id { get { return (string)this["object_id"]; } }
			public Guid backup_id { get { return (Guid)this["backup_id"]; } }
			public Guid job_id { get { return (Guid)this["job_id"]; } }
			public string job_name { get { return (string)this["job_name"]; } }
			public DateTime creation_time { get { return (DateTime)this["creation_time"]; } }
			public FilesRow[] GetFilesRows() { return Array.ConvertAll(GetChildRows("Object_Files"), r => (FilesRow)r); }
		}

		public class FilesRow : DataRow
		{
			internal FilesRow(DataRowBuilder b) : base(b) { }
			/// <summary>
			/// The file's name in the VM's folder, e.g. "web01.vmx".
			/// </summary>
			public string filename { get { return (string)this["filename"]; } }
		}

		public readonly Table<ObjectRow> Object = new Table<ObjectRow>("Object", b => new ObjectRow(b),
			"Object_Id", typeof(int), "name", typeof(string), "host_name", typeof(string), "object_id", typeof(string),
			"backup_id", typeof(Guid), "job_id", typeof(Guid), "job_name", typeof(string), "creation_time", typeof(DateTime));
		public readonly Table<FilesRow> Files = new Table<FilesRow>("Files", b => new FilesRow(b),
			"Object_Id", typeof(int), "filename", typeof(string));

		public BackupSummary() : base("BackupSummary")
		{
			Tables.AddRange(new DataTable[] { Object, Files });
			// The files are nested in their object's element; the key joining them is not written.
			DataColumn key = Object.Columns["Object_Id"];
			key.AutoIncrement = true;
			key.ColumnMapping = MappingType.Hidden;
			Files.Columns["Object_Id"].ColumnMapping = MappingType.Hidden;
			Relations.Add("Object_Files", key, Files.Columns["Object_Id"]).Nested = true;
		}

		public static BackupSummary LoadFromText(string text)
		{
			BackupSummary summary = new BackupSummary();
			summary.ReadXml(new StringReader(text), XmlReadMode.IgnoreSchema);
			return summary;
		}
	}
}
