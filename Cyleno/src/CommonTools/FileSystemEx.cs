/*
 * File-system helpers.
 */
using System;
using System.IO;

namespace CommonTools
{
	public static class FileSystemEx
	{
		/// <summary>
		/// Total length of the files in the directory and all its sub-directories.
		/// </summary>
		public static long GetSize(DirectoryInfo directory)
		{
			long size = 0;
			foreach (FileInfo file in directory.GetFiles("*", SearchOption.AllDirectories))
				size += file.Length;
			return size;
		}
	}
}
