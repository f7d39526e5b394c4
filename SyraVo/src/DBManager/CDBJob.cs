/*
 * A backup job of the catalogue, its objects, and the options stored with it as XML.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace DBManager
{
	public class CDBJob
	{
		private CDBManager _dbManager;
		private MainDs.JobsRow _row;

		public CDBJob(CDBManager dbManager, MainDs.JobsRow row)
		{
			_dbManager = dbManager;
			_row = row;
		}

		public MainDs.JobsRow Row { get { return _row; } }
		public CDBManager DBManager { get { return _dbManager; } }
		public Guid Id { get { return _row.id; } }
		public string Name { get { return _row.Get<string>("name"); } }
		public bool IsDeleted { get { return _row.Get<bool>("is_deleted"); } }

		public ScheduleOptions GetScheduleOptions()
		{
			return Xml.Read<ScheduleOptions>(_row.Get<string>("schedule"));
		}

		public BackupJobOptions GetOptions()
		{
			return Xml.Read<BackupJobOptions>(_row.Get<string>("options"));
		}

		public CVssOptions GetVssOptions()
		{
			return Xml.Read<CVssOptions>(_row.Get<string>("vss_options"));
		}

		/// <summary>
		/// True when the job writes that backup file on that host.
		/// </summary>
		public bool IsBindToBackup(Guid hostId, string fileName)
		{
			return _row.Get<Guid>("target_host_id") == hostId &&
				string.Equals(_row.Get<string>("target_file"), fileName, StringComparison.OrdinalIgnoreCase);
		}

		public static CDBJob Find(CDBManager dbManager, Guid id)
		{
			MainDs.JobsRow row = dbManager.MainDS.Jobs.FindByid(id);
			return row == null ? null : new CDBJob(dbManager, row);
		}
	}

	public class CDBObjectInJob
	{
		private CDBManager _dbManager;
		private MainDs.ObjectsInJobsRow _row;

		public CDBObjectInJob(CDBManager dbManager, MainDs.ObjectsInJobsRow row)
		{
			_dbManager = dbManager;
			_row = row;
		}

		/// <summary>
		/// The entry's own VSS options, or else those of its job.
		/// </summary>
		public CVssOptions GetEffectiveVssOptions()
		{
			string own = _row.Get<string>("vss_options");
			return own != null ? Xml.Read<CVssOptions>(own) : new CDBJob(_dbManager, _row.JobsRow).GetVssOptions();
		}
	}

	public class ScheduleOptions
	{
		public class DailyOptions
		{
			public bool Enabled;
			public DayOfWeek[] Days = new DayOfWeek[0];
		}

		public class PeriodicallyOptions
		{
			public bool Enabled;
			/// <summary>Minutes between runs.</summary>
			public int FullPeriod;
			/// <summary>The weekly grid of permitted hours, as ScheduleInfo serializes it.</summary>
			public string Schedule;
		}

		public int RepeatNumber;
		public int RepeatTimeUnitMs;
		public bool RepeatSpecified;
		public DateTime StartDateTime;
		public DateTime LatestRun;
		public DateTime EndDateTime;
		public bool EndDateTimeSpecified;
		public DailyOptions OptionsDaily;
		public PeriodicallyOptions OptionsPeriodically;
	}

	public class BackupJobOptions
	{
		public bool RunManually;
	}

	public class CVssOptions
	{
		public bool Enabled;

		public static string Serialize(CVssOptions options)
		{
			return Xml.Write(options);
		}
	}

	/// <summary>
	/// Options kept as XML; an empty value gives the options' defaults.
	/// </summary>
	static class Xml
	{
		public static T Read<T>(string text) where T : new()
		{
			if (string.IsNullOrEmpty(text))
			{
				return new T();
			}
			return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(text));
		}

		public static string Write<T>(T value)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(typeof(T)).Serialize(writer, value);
			return writer.ToString();
		}
	}
}
