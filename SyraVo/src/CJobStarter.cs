/*
 * Keeps the ids of the jobs that are running, so a job is not started while it still runs.
 */
using System;
using System.Collections.Generic;

namespace SyraVo
{
	public static class CJobStarter
	{
		private static HashSet<Guid> _running = new HashSet<Guid>();

		/// <summary>
		/// Marks the job running; false when it already runs.
		/// </summary>
		public static bool TryStart(Guid jobId)
		{
			lock (_running) { return _running.Add(jobId); }
		}

		public static void Finish(Guid jobId)
		{
			lock (_running) { _running.Remove(jobId); }
		}

		public static bool IsRunning(Guid jobId)
		{
			lock (_running) { return _running.Contains(jobId); }
		}
	}
}
