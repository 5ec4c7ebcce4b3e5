// Stand-in for the cross-platform settings plugin: the device's app preferences, kept as a JSON
// object of strings in preferences.json in the device's storage folder (the Personal folder:
// $HOME/Documents on this runtime).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault (string key, string defaultValue);
		bool AddOrUpdateValue (string key, string value);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		static readonly Lazy<ISettings> _current = new Lazy<ISettings> (() => new FileSettings ());

		public static ISettings Current {
			get { return _current.Value; }
		}
	}

	class FileSettings : ISettings
	{
		readonly string _path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "preferences.json");
		Dictionary<string, string> _values;

		public string GetValueOrDefault (string key, string defaultValue)
		{
			lock (this) {
				string value;
				return Values.TryGetValue (key, out value) ? value : defaultValue;
			}
		}

		/// <summary>True when the stored value changed.</summary>
		public bool AddOrUpdateValue (string key, string value)
		{
			lock (this) {
				string old;
				if (Values.TryGetValue (key, out old) && old == value)
					return false;
				Values [key] = value;
				Directory.CreateDirectory (Path.GetDirectoryName (_path));
				File.WriteAllText (_path, JsonSerializer.Serialize (Values));
				return true;
			}
		}

		Dictionary<string, string> Values {
			get {
				if (_values == null)
					_values = File.Exists (_path)
						? JsonSerializer.Deserialize<Dictionary<string, string>> (File.ReadAllText (_path))
						: new Dictionary<string, string> ();
				return _values;
			}
		}
	}
}
