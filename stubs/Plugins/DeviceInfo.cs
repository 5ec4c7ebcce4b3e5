// Stand-in for the device information plugin: a plain description of the Android device the
// app runs on. The host may change the hardware description (e.g. IsTablet) before start.
using System.Net.NetworkInformation;
using System.Reflection;

namespace Acr.DeviceInfo
{
	public enum OperatingSystemType
	{
		Android
	}

	public enum NetworkReachability
	{
		NotReachable,
		Reachable
	}

	public class HardwareInfo
	{
		public string Manufacturer { get; set; } = "Generic";
		public string Model { get; set; } = "Phone 5";
		public OperatingSystemType OS { get; set; } = OperatingSystemType.Android;
		public string OperatingSystem { get; set; } = "8.1";
		public bool IsTablet { get; set; }
	}

	public class ConnectivityInfo
	{
		public string CellularNetworkCarrier { get; set; } = string.Empty;

		public NetworkReachability InternetReachability {
			get { return NetworkInterface.GetIsNetworkAvailable () ? NetworkReachability.Reachable : NetworkReachability.NotReachable; }
		}
	}

	public class AppInfo
	{
		/// <summary>The version of the program that runs the app.</summary>
		public string Version {
			get { return (Assembly.GetEntryAssembly () ?? typeof (AppInfo).Assembly).GetName ().Version.ToString (); }
		}
	}

	public static class DeviceInfo
	{
		public static HardwareInfo Hardware { get; } = new HardwareInfo ();
		public static ConnectivityInfo Connectivity { get; } = new ConnectivityInfo ();
		public static AppInfo App { get; } = new AppInfo ();
	}
}
