// Stand-ins for the crash-reporting and analytics client libraries: what they are given is
// written to the System.Diagnostics trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError (Exception exception, IDictionary<string, string> properties = null)
		{
			Trace.WriteLine (exception + Xamarin.Insights.Format (properties), "Crashes");
		}
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static void TrackEvent (string name, IDictionary<string, string> properties = null)
		{
			Trace.WriteLine (name + Xamarin.Insights.Format (properties), "Analytics");
		}
	}
}

namespace Xamarin
{
	public static class Insights
	{
		public static void Identify (string uid, IDictionary<string, string> table)
		{
			Trace.WriteLine ("Identify " + uid + Format (table), "Insights");
		}

		/// <summary>Nothing is kept for later sending, so nothing is pending.</summary>
		public static Task PurgePendingCrashReports ()
		{
			return Task.CompletedTask;
		}

		internal static string Format (IDictionary<string, string> properties)
		{
			return properties == null ? string.Empty : " {" + string.Join (", ", properties.Select (p => p.Key + "=" + p.Value)) + "}";
		}
	}
}
