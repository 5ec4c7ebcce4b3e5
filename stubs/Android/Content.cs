// Stand-in for Android.Content: contexts, intents with extras, the app's resources (ids from
// the generated Resource class, layouts and strings from the Resources folder copied beside the
// app), package-manager enums and dialog click arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
	public abstract class Context
	{
		public const string InputMethodService = "input_method";
		public const string LocationService = "location";

		public Android.Content.Res.Resources Resources
		{
			get { return Android.Device.Resources; }
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public object GetSystemService(string name)
		{
			return Android.Device.GetSystemService(name);
		}

		public void StartActivity(Intent intent)
		{
			Android.Device.StartActivity(intent, null, -1);
		}
	}

	public class Intent
	{
		readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public string Action { get; private set; }

		/// <summary>The activity class an explicit intent starts.</summary>
		public Type Component { get; private set; }

		public Android.Net.Uri Data { get; set; }

		public Intent PutExtra(string name, string value)
		{
			_extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name)
		{
			string value;
			return _extras.TryGetValue(name, out value) ? value : null;
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		/// <summary>The button pressed: one of the DialogButtonType values.</summary>
		public int Which { get; private set; }
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Standard,
		SingleTop,
		SingleTask,
		SingleInstance
	}

	public enum Permission
	{
		Granted = 0,
		Denied = -1
	}
}

namespace Android.Content.Res
{
	public class Configuration
	{
	}

	/// <summary>
	/// The installed app's resources: every id of the app's generated Resource class (by nested
	/// class: Layout, Id, String, Drawable, Style...), the layout XML files and the strings of
	/// values/*.xml from the Resources folder the build copies beside the app's assembly.
	/// </summary>
	public class Resources
	{
		readonly Dictionary<int, KeyValuePair<string, string>> _names = new Dictionary<int, KeyValuePair<string, string>>();
		readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
		readonly string _folder;

		internal Resources(Assembly app)
		{
			_folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
			var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			foreach (var kind in resource.GetNestedTypes())
			{
				var type = kind.Name.ToLowerInvariant();
				foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
				{
					var id = (int)field.GetRawConstantValue();
					_names[id] = new KeyValuePair<string, string>(type, field.Name);
					_ids[type + "/" + field.Name] = id;
				}
			}
			var values = Path.Combine(_folder, "values");
			if (Directory.Exists(values))
				foreach (var file in Directory.GetFiles(values, "*.xml"))
					foreach (var element in XDocument.Load(file).Root.Elements("string"))
						_strings[(string)element.Attribute("name")] = element.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
		}

		/// <summary>The id of a resource by name and type ("id", "layout", "string"...), or 0.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			int id;
			return _ids.TryGetValue(defType + "/" + name, out id) ? id : 0;
		}

		public string GetResourceEntryName(int resid)
		{
			KeyValuePair<string, string> entry;
			if (!_names.TryGetValue(resid, out entry))
				throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
			return entry.Value;
		}

		public string GetString(int id)
		{
			var name = GetResourceEntryName(id);
			string text;
			if (!_strings.TryGetValue(name, out text))
				throw new NotFoundException("String resource " + name);
			return text;
		}

		/// <summary>A view attribute's text: "@string/name" is looked up, anything else is literal.</summary>
		internal string Text(string value)
		{
			return value != null && value.StartsWith("@string/") ? GetString(GetIdentifier(value.Substring(8), "string", null)) : value;
		}

		/// <summary>The id named by "@+id/name", "@id/name" or "@layout/name" (0 when unknown).</summary>
		internal int Reference(string value)
		{
			var slash = value.IndexOf('/');
			var type = value.Substring(1, slash - 1).TrimStart('+');
			return GetIdentifier(value.Substring(slash + 1), type, null);
		}

		/// <summary>The name of a view id (null for a number that no id resource has).</summary>
		internal string Name(int id)
		{
			KeyValuePair<string, string> entry;
			return _names.TryGetValue(id, out entry) && entry.Key == "id" ? entry.Value : null;
		}

		internal XElement Layout(int id)
		{
			return XDocument.Load(Path.Combine(_folder, "layout", GetResourceEntryName(id) + ".xml")).Root;
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}
