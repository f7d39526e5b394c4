/*
 * Builds what is needed to reach a host's agent from the host's catalogue entry.
 */
using System;
using AgentProvider;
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
	}
}
