/*
 * Access to the catalogue for the rest of the program: the dataset, saving it, and removing a
 * backup's rows.
 */
using System;

namespace DBManager
{
	public class CDBManager
	{
		private MainDs _mainDs;

		public CDBManager(MainDs mainDs)
		{
			_mainDs = mainDs;
		}

		public MainDs MainDS
		{
			get { return _mainDs; }
		}

		public void Save()
		{
			_mainDs.Save();
		}

		/// <summary>
		/// Deletes the backup's row, and with it its rollbacks and the objects in them, and saves.
		/// </summary>
		public void DeleteBackupFromBase(CDBBackup backup)
		{
			backup.Row.Delete();
			Save();
		}
	}
}
