/*
 * Stores the app's Settings entity in the shared SQLite database file and reads back its first
 * row.
 */
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
	public class SettingsRepository : ISettingsRepository
	{
		private readonly SQLiteConnection _connection;

		/// <summary>
		/// Creates the Settings table if it is absent; constructing again leaves existing rows in
		/// place.
		/// </summary>
		public SettingsRepository(IMvxSqliteConnectionFactory factory)
		{
			_connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
			_connection.CreateTable<Common.Entities.Settings>();
		}

		/// <summary>
		/// Returns null when the table is empty; if there are several rows, only the first is read.
		/// </summary>
		public Common.Entities.Settings GetSettings()
		{
			return _connection.Table<Common.Entities.Settings>().FirstOrDefault();
		}

		/// <summary>
		/// Insert, Update and Delete ignore null; Update and Delete locate the row by the entity's
		/// primary key.
		/// </summary>
		public void Insert(Common.Entities.Settings settings)
		{
			if (settings != null)
			{
				_connection.Insert(settings);
			}
		}

		public void Update(Common.Entities.Settings settings)
		{
			if (settings != null)
			{
				_connection.Update(settings);
			}
		}

		public void Delete(Common.Entities.Settings settings)
		{
			if (settings != null)
			{
				_connection.Delete(settings);
			}
		}
	}
}
