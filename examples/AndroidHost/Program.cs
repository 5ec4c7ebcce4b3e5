// Plays an Android device for the app: boots it as Android would (the application, which runs
// Setup, then the launcher activity) on the stand-in device, then reads what a person does from
// standard input and prints the screen after each command.
//
//   dotnet run --project examples/AndroidHost -- [--storage DIR] [--server HOST:PORT]
//
// --storage: the device's storage folder (default: this user's home); --server: the app's Server
// preference, as a configured device has it. Commands: show | tap ID | type ID TEXT |
// pick LISTID ROW | button TEXT | back | gps LAT LNG | quit
// ID#N is the N-th shown view with that id; "type DatePicker yyyy-MM-dd" sets a shown date picker.
using System;
using System.Globalization;
using System.IO;
using Android;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.PhoneCall;

static class Program
{
	static int Main(string[] args)
	{
		for (var i = 0; i < args.Length; i += 2)
		{
			if (i + 1 == args.Length || (args[i] != "--storage" && args[i] != "--server"))
			{
				Console.Error.WriteLine("usage: AndroidHost [--storage DIR] [--server HOST:PORT]");
				return 2;
			}
			if (args[i] == "--storage")
				Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(args[i + 1]).FullName);
			else
				MelbeTo.Core.Helpers.Settings.ServerSettings = args[i + 1];
		}

		Device.Launch(typeof(MelbeTo.Droid.Setup).Assembly);
		Show();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			var rest = line.Trim().Substring(words[0].Length).Trim();
			try
			{
				switch (words[0])
				{
					case "show":
						break;
					case "tap":
						Device.Tap(rest);
						break;
					case "type":
						Device.Type(words[1], words.Length > 2 ? words[2] : "");
						break;
					case "pick":
						Device.Pick(words[1], int.Parse(words[2]));
						break;
					case "button":
						Device.PressDialogButton(rest);
						break;
					case "back":
						Device.Back();
						break;
					case "gps":
						Device.SetGps(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
						break;
					case "quit":
						return 0;
					default:
						Console.WriteLine("commands: show | tap ID | type ID TEXT | pick LISTID ROW | button TEXT | back | gps LAT LNG | quit");
						Console.WriteLine("ID#N: the N-th shown view with that id; type DatePicker yyyy-MM-dd: sets a shown date picker");
						continue;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("! " + e.Message);
			}
			Show();
		}
		return 0;
	}

	static int _emails, _calls;

	/// <summary>The screen, after any mail or call the app handed to the device's other apps.</summary>
	static void Show()
	{
		try
		{
			Device.WaitIdle();
		}
		catch (Exception e)
		{
			Console.WriteLine("! " + e.Message);
		}
		lock (MvxComposeEmailTask.Composed)
			for (; _emails < MvxComposeEmailTask.Composed.Count; _emails++)
				Console.WriteLine("(mail app) to " + MvxComposeEmailTask.Composed[_emails].To + ": " + MvxComposeEmailTask.Composed[_emails].Subject);
		lock (MvxPhoneCallTask.Calls)
			for (; _calls < MvxPhoneCallTask.Calls.Count; _calls++)
				Console.WriteLine("(dialler) calling " + MvxPhoneCallTask.Calls[_calls].Value);
		Console.WriteLine(Device.Screen());
	}
}
