// Stand-in for the MVVM framework's Sqlite plugin: opens sqlite-net connections on database
// files in the device's storage folder.
using System.IO;
using MvvmCross.Plugins.File;
using SQLite;

namespace MvvmCross.Plugins.Sqlite
{
	public interface IMvxSqliteConnectionFactory
	{
		SQLiteConnection GetConnection (string databaseName, bool storeDateTimeAsTicks = true);
	}

	public class MvxSqliteConnectionFactory : IMvxSqliteConnectionFactory
	{
		public SQLiteConnection GetConnection (string databaseName, bool storeDateTimeAsTicks = true)
		{
			return new SQLiteConnection (Path.Combine (MvxFileStore.StorageFolder, databaseName), storeDateTimeAsTicks);
		}
	}
}
