/*
 * What a restore is asked to restore.
 */
namespace SyraVo
{
	public static class RestoreFactory
	{
		/// <summary>
		/// One item of a restore; the restores handed it keep what they need in RestoreFilesInfo.
		/// </summary>
		public class RestoreItem
		{
		}
	}
}
