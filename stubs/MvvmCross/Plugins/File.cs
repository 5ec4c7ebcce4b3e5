// Stand-in for the MVVM framework's File plugin: System.IO under the device's storage folder
// (the Personal folder: $HOME/Documents on this runtime). Relative paths are taken from that
// folder; rooted paths are used as they are.
using System;
using System.IO;

namespace MvvmCross.Plugins.File
{
	public interface IMvxFileStore
	{
		string PathCombine (string items0, string items1);
		string NativePath (string path);
		bool Exists (string path);
		bool FolderExists (string folderPath);
		void EnsureFolderExists (string folderPath);
		void WriteFile (string path, string contents);
		void DeleteFile (string path);
		void DeleteFolder (string folderPath, bool recursive);
		bool TryMove (string from, string to, bool overwrite);
	}

	public class MvxFileStore : IMvxFileStore
	{
		/// <summary>The device's app storage folder (created when missing, as a device always has it).</summary>
		public static string StorageFolder {
			get { return Directory.CreateDirectory (Environment.GetFolderPath (Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify)).FullName; }
		}

		public string PathCombine (string items0, string items1)
		{
			return Path.Combine (items0, items1);
		}

		public string NativePath (string path)
		{
			return Path.Combine (StorageFolder, path);
		}

		public bool Exists (string path)
		{
			return System.IO.File.Exists (NativePath (path));
		}

		public bool FolderExists (string folderPath)
		{
			return Directory.Exists (NativePath (folderPath));
		}

		public void EnsureFolderExists (string folderPath)
		{
			Directory.CreateDirectory (NativePath (folderPath));
		}

		public void WriteFile (string path, string contents)
		{
			System.IO.File.WriteAllText (NativePath (path), contents);
		}

		public void DeleteFile (string path)
		{
			System.IO.File.Delete (NativePath (path));
		}

		public void DeleteFolder (string folderPath, bool recursive)
		{
			Directory.Delete (NativePath (folderPath), recursive);
		}

		/// <summary>False when the source is missing or the move fails.</summary>
		public bool TryMove (string from, string to, bool overwrite)
		{
			try {
				System.IO.File.Move (NativePath (from), NativePath (to), overwrite);
				return true;
			} catch (IOException) {
				return false;
			} catch (UnauthorizedAccessException) {
				return false;
			}
		}
	}
}
