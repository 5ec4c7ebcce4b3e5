using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace MelbeTo.Core.Helpers
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// These key strings name the persisted entries, so renaming one leaves values saved under
		/// the old key unreachable.
		/// </summary>
		private const string SettingsKey = "settings_key";
		private const string ServerSettingsKey = "Server";
		private const string VersionSettingsKey = "Version";

		/// <summary>
		/// Returned by the getters while nothing has been stored under the matching key.
		/// </summary>
		private static readonly string SettingsDefault = string.Empty;
		private static readonly string ServerSettingsDefault = string.Empty;
		private static readonly string VersionSettingsDefault = string.Empty;


		#region Setting Constants

		/// <summary>
		/// Resolved through CrossSettings on every access, so all properties read and write the
		/// same platform settings store.
		/// </summary>
		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		#endregion


		public static string GeneralSettings
		{
			get
			{
				return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(SettingsKey, value);
			}
		}

		public static string ServerSettings
		{
			get
			{
				return AppSettings.GetValueOrDefault(ServerSettingsKey, ServerSettingsDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(ServerSettingsKey, value);
			}
		}

		public static string VersionSettings
		{
			get
			{
				return AppSettings.GetValueOrDefault(VersionSettingsKey, VersionSettingsDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(VersionSettingsKey, value);
			}
		}
	}
}
