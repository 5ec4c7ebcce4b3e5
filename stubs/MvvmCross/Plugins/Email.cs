// Stand-in for the MVVM framework's Email plugin: the device's mail app. Each compose request is
// recorded in Composed, where the host shows it.
using System.Collections.Generic;

namespace MvvmCross.Plugins.Email
{
	public interface IMvxComposeEmailTask
	{
		void ComposeEmail (string to, string cc, string subject, string body, bool isHtml);
	}

	public class MvxComposedEmail
	{
		public string To { get; set; }
		public string Cc { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public bool IsHtml { get; set; }
	}

	public class MvxComposeEmailTask : IMvxComposeEmailTask
	{
		/// <summary>Every mail opened in the device's mail app, oldest first (lock it to read).</summary>
		public static readonly List<MvxComposedEmail> Composed = new List<MvxComposedEmail> ();

		public void ComposeEmail (string to, string cc, string subject, string body, bool isHtml)
		{
			lock (Composed)
				Composed.Add (new MvxComposedEmail { To = to, Cc = cc, Subject = subject, Body = body, IsHtml = isHtml });
		}
	}
}
