// Stand-in for Mono.Android's small platform types: Java.Lang objects and char sequences,
// Android.Runtime attributes, Android.OS (Bundle, Build, Looper, Handler), Android.Text watchers,
// Android.Net.Uri, Android.Provider/Android.Database names, Android.Manifest permissions,
// Android.Graphics colours and bitmaps, Android.Media and Android.Locations.
using System;
using System.IO;
using System.Threading;

namespace Java.Lang
{
	public class Object
	{
	}

	public interface ICharSequence
	{
	}

	public class String : Object, ICharSequence
	{
		readonly string _value;

		public String(string value)
		{
			_value = value ?? "";
		}

		public override string ToString()
		{
			return _value;
		}
	}
}

namespace Android.Runtime
{
	/// <summary>The Java name a managed class is known by.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Android.OS
{
	/// <summary>Saved instance state; the stand-in device never saves any, so it is always null.</summary>
	public class Bundle
	{
	}

	public enum BuildVersionCodes
	{
		M = 23,
		O = 26
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The device runs Android 8.0 (API 26).</summary>
			public static BuildVersionCodes SdkInt
			{
				get { return BuildVersionCodes.O; }
			}
		}
	}

	public interface IBinder
	{
	}

	/// <summary>The message queue of a thread; the device's UI thread has the main looper.</summary>
	public class Looper
	{
		internal Thread Thread;

		internal Looper()
		{
		}

		public static Looper MainLooper
		{
			get { return Android.Device.MainLooper; }
		}

		public static Looper MyLooper()
		{
			var main = Android.Device.MainLooper;
			return Thread.CurrentThread == main.Thread ? main : null;
		}
	}

	public class Handler
	{
		readonly Looper _looper;

		public Handler(Looper looper)
		{
			_looper = looper;
		}

		/// <summary>Queues the action on the looper's thread.</summary>
		public bool Post(Action action)
		{
			Android.Device.Post(action);
			return true;
		}
	}
}

namespace Android.Text
{
	using Java.Lang;

	public interface IEditable : ICharSequence
	{
	}

	public class SpannableStringBuilder : Java.Lang.String, IEditable
	{
		public SpannableStringBuilder(string text) : base(text)
		{
		}
	}

	public interface ITextWatcher
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(ICharSequence s, int start, int count, int after);
		void OnTextChanged(ICharSequence s, int start, int before, int count);
	}
}

namespace Android.Net
{
	public class Uri
	{
		readonly string _text;

		Uri(string text)
		{
			_text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		/// <summary>The part before the first ':', or null when there is none.</summary>
		public string Scheme
		{
			get
			{
				var colon = _text.IndexOf(':');
				return colon > 0 && _text.IndexOf('/') > colon ? _text.Substring(0, colon) : null;
			}
		}

		public string Path
		{
			get
			{
				System.Uri uri;
				return Scheme != null && System.Uri.TryCreate(_text, UriKind.Absolute, out uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : _text;
			}
		}

		public override string ToString()
		{
			return _text;
		}
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";

		public static class Video
		{
			public static class VideoColumns
			{
				public const string Data = "_data";
			}
		}
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		int GetColumnIndexOrThrow(string columnName);
		bool MoveToFirst();
		string GetString(int columnIndex);
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string Camera = "android.permission.CAMERA";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int argb)
		{
			Argb = argb;
		}

		public int Argb { get; private set; }

		/// <summary>Reads "#RRGGBB" or "#AARRGGBB".</summary>
		public static Color ParseColor(string colorString)
		{
			var value = Convert.ToUInt32(colorString.TrimStart('#'), 16);
			if (colorString.Length == 7)
				value |= 0xFF000000;
			return new Color(unchecked((int)value));
		}
	}

	public class Bitmap
	{
		public enum CompressFormat
		{
			Jpeg,
			Png,
			Webp
		}

		// A 1x1 grey PNG: the stand-in device has no codecs, so every bitmap it makes is this blank,
		// written as PNG whatever format is asked for.
		static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNoAAAAggCBd81ytgAAAABJRU5ErkJggg==");

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(Blank, 0, Blank.Length);
			return true;
		}
	}
}

namespace Android.Graphics.Drawables
{
	/// <summary>A drawable resource as an image view shows it: its resource name.</summary>
	public class Drawable
	{
		public Drawable(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}

namespace Android.Media
{
	using Android.Graphics;

	public enum ThumbnailKind
	{
		MiniKind = 1,
		MicroKind = 3
	}

	public static class ThumbnailUtils
	{
		/// <summary>A blank frame for an existing file; null when there is no file to read.</summary>
		public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
		{
			return File.Exists(filePath) ? new Bitmap() : null;
		}
	}

	public class MediaPlayer
	{
		public interface IOnPreparedListener
		{
			void OnPrepared(MediaPlayer mp);
		}
	}
}

namespace Android.Locations
{
	/// <summary>The device's location providers: on while the device's location setting is on.</summary>
	public class LocationManager
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		public bool IsProviderEnabled(string provider)
		{
			return Android.Device.LocationEnabled;
		}
	}
}
