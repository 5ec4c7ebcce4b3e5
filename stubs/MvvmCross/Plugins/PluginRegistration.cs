// Stand-in for the MVVM framework's plugin loader: registers the plugins' device
// implementations in Mvx. The platform's Setup calls RegisterAll once.
using MvvmCross.Platform;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.PhoneCall;
using MvvmCross.Plugins.Sqlite;

namespace MvvmCross.Plugins
{
	public static class PluginRegistration
	{
		public static void RegisterAll ()
		{
			Mvx.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub> ();
			Mvx.LazyConstructAndRegisterSingleton<IMvxFileStore, MvxFileStore> ();
			Mvx.LazyConstructAndRegisterSingleton<IMvxSqliteConnectionFactory, MvxSqliteConnectionFactory> ();
			Mvx.LazyConstructAndRegisterSingleton<IMvxComposeEmailTask, MvxComposeEmailTask> ();
			Mvx.LazyConstructAndRegisterSingleton<IMvxPhoneCallTask, MvxPhoneCallTask> ();
			Mvx.LazyConstructAndRegisterSingleton<IMvxLocationWatcher, MvxLocationWatcher> ();
		}
	}
}
