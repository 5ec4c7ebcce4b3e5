// Stand-in for the media plugin (Plugin.Media): the device's camera. Taking a photo writes a
// small placeholder picture to Pictures/<Directory>/<Name> under the device's storage folder
// (the Personal folder, as the File plugin uses) and returns that file. Video is recorded
// through the camera app's intent (see Device).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
	public enum PhotoSize
	{
		Small,
		Medium,
		Large,
		Full
	}

	public class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
		public PhotoSize PhotoSize { get; set; }
	}

	public class MediaFile
	{
		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }
	}

	public interface IMedia
	{
		Task<bool> Initialize();
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsTakeVideoSupported { get; }
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		public static IMedia Current { get; } = new DeviceCamera();

		class DeviceCamera : IMedia
		{
			bool _initialized;

			public Task<bool> Initialize()
			{
				_initialized = true;
				return Task.FromResult(true);
			}

			public bool IsCameraAvailable
			{
				get { return true; }
			}

			public bool IsTakePhotoSupported
			{
				get { return _initialized; }
			}

			/// <summary>The device's camera app records video (a placeholder clip, see Device).</summary>
			public bool IsTakeVideoSupported
			{
				get { return _initialized; }
			}

			public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
			{
				var storage = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);
				var folder = Directory.CreateDirectory(Path.Combine(storage, "Pictures", options.Directory ?? "")).FullName;
				var path = Path.Combine(folder, options.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg");
				using (var file = File.Create(path))
					new Android.Graphics.Bitmap().Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
				return Task.FromResult(new MediaFile(path));
			}
		}
	}
}
