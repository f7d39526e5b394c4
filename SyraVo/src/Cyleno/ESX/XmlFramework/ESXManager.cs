/*
 * Commands run on an ESX host.
 */
using System;
using CylenoSSH;

namespace Cyleno.ESX.XmlFramework
{
	public static class ESXManager
	{
		/// <summary>
		/// Sets the access mode of a host file; mode is octal, e.g. "0755".
		/// </summary>
		public static void Chmod(CSshConnection soapPerl, string mode, string path)
		{
			FileManager.Chmod(soapPerl, path, Convert.ToInt32(mode, 8));
		}
	}
}
