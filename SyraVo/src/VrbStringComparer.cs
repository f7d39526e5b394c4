/*
 * Orders the rollback files of a backup newest first: their paths differ only in the timestamp
 * (yyyy-MM-ddTHHmmss) their names end with, which sorts as text.
 */
using System;
using System.Collections.Generic;

namespace SyraVo
{
	public class VrbStringComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			return string.Compare(y, x, StringComparison.OrdinalIgnoreCase);
		}
	}
}
