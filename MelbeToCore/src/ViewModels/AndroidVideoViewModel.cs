/*
 * Holds a video's file name and directory for a view to bind to; MvvmCross navigation supplies
 * both through Init, and each setter raises a property-changed notification.
 */
using MvvmCross.Core.ViewModels;

namespace MelbeTo.Core.ViewModels
{
	public class AndroidVideoViewModel : BaseViewModel
	{
      	private string _fileName;
        private string _directory;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; RaisePropertyChanged(() => FileName); }
        }

        public string Directory
        {
            get { return _directory; }
            set { _directory = value; RaisePropertyChanged(() => Directory); }
        }	

		public AndroidVideoViewModel() 
		{
		}

        /// <summary>
        /// Assigns through the properties rather than the fields, so bound views are notified of
        /// both values.
        /// </summary>
        public void Init(string filename, string directory)
        {
            this.FileName = filename;
            this.Directory = directory;
        }
	}
}
