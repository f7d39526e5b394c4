/*
 * A host of the catalogue with its stored SSH credentials and agent transfer settings.
 */
using System;
using CommonTools;

namespace DBManager
{
	public class CDBHost
	{
		public enum EType
		{
			ELocal,
			EVmWare
		}

		private CDBManager _dbManager;
		private MainDs.HostsRow _row;

		public CDBHost(CDBManager dbManager, MainDs.HostsRow row)
		{
			_dbManager = dbManager;
			_row = row;
		}

		public MainDs.HostsRow Row { get { return _row; } }
		public CDBManager DbManager { get { return _dbManager; } }
		public Guid Id { get { return _row.id; } }
		public string Name { get { return _row.Get<string>("name"); } }
		/// <summary>
		/// The host's managed object reference on its SOAP server ("ha-host" for a standalone ESX).
		/// </summary>
		public string Reference { get { return _row.Get<string>("reference"); } }
		public EType Type { get { return (EType)_row.Get<int>("type"); } }
		public CDBSshCreds SshCreds { get { return new CDBSshCreds(_row); } }
		// Agent transfer settings; 0 leaves the transfer options' defaults.
		public int StartPort { get { return _row.Get<int>("start_port"); } }
		public int EndPort { get { return _row.Get<int>("end_port"); } }
		public bool ServerSide { get { return _row.Get<bool>("server_side"); } }
		public int BufferSize { get { return _row.Get<int>("buffer_size"); } }

		/// <summary>
		/// The host whose SOAP server serves this host; each host is reached directly.
		/// </summary>
		public CDBHost GetSoapConnHost()
		{
			return this;
		}

		public static CDBHost Get(CDBManager dbManager, Guid id)
		{
			MainDs.HostsRow row = dbManager.MainDS.Hosts.FindByid(id);
			if (row == null)
			{
				throw new CommonException("Host {{{0}}} is not found", id);
			}
			return new CDBHost(dbManager, row);
		}

		/// <summary>
		/// The host of that name, compared without case, or null.
		/// </summary>
		public static CDBHost Find(CDBManager dbManager, string name)
		{
			foreach (MainDs.HostsRow row in dbManager.MainDS.Hosts.Rows)
			{
				if (string.Equals(row.Get<string>("name"), name, StringComparison.OrdinalIgnoreCase))
				{
					return new CDBHost(dbManager, row);
				}
			}
			return null;
		}

		public static CDBHost Create(CDBManager dbManager, string name, string reference, EType type)
		{
			return new CDBHost(dbManager, dbManager.MainDS.Hosts.AddRow("name", name, "reference", reference,
				"type", (int)type, "ssh_enabled", false, "ssh_port", 22));
		}
	}

	/// <summary>
	/// The SSH credentials stored in a host's row; a password not saved is null.
	/// </summary>
	public class CDBSshCreds
	{
		private MainDs.HostsRow _row;

		public CDBSshCreds(MainDs.HostsRow row)
		{
			_row = row;
		}

		public bool Enabled { get { return _row.Get<bool>("ssh_enabled"); } }
		public int Port { get { return _row.Get<int>("ssh_port"); } }
		public string User { get { return _row.Get<string>("ssh_user"); } }
		public string Password { get { return _row.Get<string>("ssh_password"); } }
		public bool ElevateRoot { get { return _row.Get<bool>("ssh_elevate_root"); } }
		public string RootPassword { get { return _row.Get<string>("ssh_root_password"); } }
		public bool AutoSudo { get { return _row.Get<bool>("ssh_auto_sudo"); } }

		public bool IsPasswordSet()
		{
			return !_row.IsNull("ssh_password");
		}
	}
}
