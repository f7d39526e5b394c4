/*
 * Opens the SOAP connection to the server that serves a host.
 */
using DBManager;
using CylenoSoap;

namespace SyraVo
{
	public static class SSoapConnection
	{
		public static CSoapConnection Create(CDBHost host)
		{
			return new CSoapConnection(host.Name);
		}
	}
}
