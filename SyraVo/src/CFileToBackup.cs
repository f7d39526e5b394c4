/*
 * Tells the kinds of a VM's files apart by their extension.
 */
using System;

namespace SyraVo
{
	public static class CFileToBackup
	{
		/// <summary>
		/// A VM's config file; the extension is compared without case.
		/// </summary>
		public static bool IsVmx(string fileName)
		{
			return fileName.EndsWith(".vmx", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A template's config file; the extension is compared without case.
		/// </summary>
		public static bool IsVmtx(string fileName)
		{
			return fileName.EndsWith(".vmtx", StringComparison.OrdinalIgnoreCase);
		}
	}
}
