// Stand-in for the MVVM framework's PhoneCall plugin: the device's dialler. Each call is
// recorded in Calls, where the host shows it.
using System.Collections.Generic;

namespace MvvmCross.Plugins.PhoneCall
{
	public interface IMvxPhoneCallTask
	{
		void MakePhoneCall (string name, string number);
	}

	public class MvxPhoneCallTask : IMvxPhoneCallTask
	{
		/// <summary>Every call dialled as (name, number), oldest first (lock it to read).</summary>
		public static readonly List<KeyValuePair<string, string>> Calls = new List<KeyValuePair<string, string>> ();

		public void MakePhoneCall (string name, string number)
		{
			lock (Calls)
				Calls.Add (new KeyValuePair<string, string> (name, number));
		}
	}
}
