/*
 * Opens the file commander of a host: its files are reached over SSH with the host's stored
 * credentials.
 */
using DBManager;

namespace SyraVo
{
	public static class FileCommanderFactory
	{
		public static IFileCommander GetCommander(CDBHost host)
		{
			return GetCommander(host, true);
		}

		/// <summary>
		/// With logDrivesInfo the host's drives and their free space are logged once it is open.
		/// </summary>
		public static IFileCommander GetCommander(CDBHost host, bool logDrivesInfo)
		{
			IFileCommander commander = new LinFileCommander(host);
			if (logDrivesInfo)
			{
				commander.LogDrivesInfo();
			}
			return commander;
		}
	}
}
