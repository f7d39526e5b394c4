/*
 * Builds what is needed to reach a host's agent from the host's catalogue entry, and starts it.
 */
using System;
using AgentProvider;
using CommonTools;
using DBManager;

namespace SyraVo
{
	public static class ClientFactoryEx
	{
		/// <summary>
		/// The host's transfer options as the catalogue keeps them; zero ports or buffer size
		/// fall back to the TransferOpts defaults, and no host gives the defaults.
		/// </summary>
		public static TransferOpts GetTransferOptions(CDBHost host)
		{
			if (host == null)
				return new TransferOpts();
			return new TransferOpts(host.StartPort, host.EndPort, TransferOpts.DEFAULT_TIMEOUT, host.ServerSide,
				host.BufferSize, true);
		}

		/// <summary>
		/// An agent on the host that works on the host's files and reads backup files there too.
		/// </summary>
		public static BackupClient StartClient(CDBHost host, string agentName)
		{
			return StartClientServer(host, host, false, agentName);
		}

		/// <summary>
		/// An agent on clientHost, whose files it works on, joined to its server side on
		/// serverHost, where it reads backup files.
		/// </summary>
		public static BackupClient StartClientServer(CDBHost clientHost, CDBHost serverHost, bool serverSide, string agentName)
		{
			LogFile.AppendToLog(1, "Starting agent \"{0}\" on host \"{1}\", server on \"{2}\"", agentName,
				clientHost.Name, serverHost.Name);
			return new BackupClient(clientHost.Name, serverHost.Name);
		}
	}
}
