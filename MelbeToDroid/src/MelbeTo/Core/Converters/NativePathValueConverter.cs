using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using MvvmCross.Platform.Droid;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using MelbeTo.Common;

namespace MelbeTo.Core.Converters
{
    /// <summary>
    /// Converter which takes the relative path value and converts it into a native application file path
    /// </summary>
    public class NativePathValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty or whitespace input is returned unchanged, with no file store lookup.
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();

            //if file ends in .mov (must swap to .png)
            if (value.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase))
            {
                string thumbnailPathNative = "";

                IMvxFileStore _mvxFileStore = Mvx.Resolve<IMvxFileStore>();
                // Keeps only the text after the last "/", so "media/clip.mov" gives "clip.mov".
                // With no slash, LastIndexOf returns -1 and the whole value is kept.
                string vidThumbnailFileName = value.Substring((value.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase) + 1), value.Length - value.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase) - 1);
                //Thumbnails are saved into .png thus we just swap out the extensions
                vidThumbnailFileName = System.IO.Path.ChangeExtension(vidThumbnailFileName, ".png");
                // The thumbnail folder is created here if missing, so converting a video path also
                // writes to storage.
                _mvxFileStore.EnsureFolderExists(Constants.ThumbnailDirectoryName);
                // The preview path drops the video's own folders and always points into the
                // thumbnail directory.
                thumbnailPathNative = _mvxFileStore.PathCombine(Constants.ThumbnailDirectoryName, vidThumbnailFileName);

                return fileStore.NativePath(thumbnailPathNative);
            }

            //else simply swap out with native path
            return fileStore.NativePath(value);
        }
    }
}
