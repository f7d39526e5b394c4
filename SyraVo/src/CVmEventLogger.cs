/*
 * Writes to the log when work on a VM starts and when it stops.
 */
using CommonTools;

namespace SyraVo
{
	public class CVmEventLogger
	{
		private string _action;
		private string _vmName;

		public CVmEventLogger(string action, string vmName)
		{
			_action = action;
			_vmName = vmName;
		}

		public void LogStart()
		{
			LogFile.AppendToLog(1, "{0} of VM \"{1}\" started", _action, _vmName);
		}

		public void LogStop()
		{
			LogFile.AppendToLog(1, "{0} of VM \"{1}\" stopped", _action, _vmName);
		}
	}
}
