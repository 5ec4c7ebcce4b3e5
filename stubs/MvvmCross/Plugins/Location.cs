// Stand-in for the MVVM framework's Location plugin: the device's GPS. The host sets the
// device's position with MvxLocationWatcher.SetPosition; started watchers receive it on the
// main thread (at once on Start when a position is known, and on every later change).
using System;
using System.Collections.Generic;
using MvvmCross.Platform.Core;

namespace MvvmCross.Plugins.Location
{
	public enum MvxLocationAccuracy
	{
		Fine,
		Coarse
	}

	public class MvxLocationOptions
	{
		public MvxLocationAccuracy Accuracy { get; set; }
	}

	public class MvxCoordinates
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class MvxGeoLocation
	{
		public MvxCoordinates Coordinates { get; set; }
	}

	public enum MvxLocationErrorCode
	{
		ServiceUnavailable,
		PermissionDenied,
		PositionUnavailable,
		Timeout
	}

	public class MvxLocationError
	{
		public MvxLocationError (MvxLocationErrorCode code)
		{
			Code = code;
		}

		public MvxLocationErrorCode Code { get; private set; }
	}

	public interface IMvxLocationWatcher
	{
		void Start (MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
		void Stop ();
		bool Started { get; }
	}

	public class MvxLocationWatcher : IMvxLocationWatcher
	{
		static readonly object _lock = new object ();
		static readonly List<MvxLocationWatcher> _started = new List<MvxLocationWatcher> ();
		static MvxGeoLocation _position;

		Action<MvxGeoLocation> _success;

		/// <summary>The device's GPS reports a new fix.</summary>
		public static void SetPosition (double latitude, double longitude)
		{
			var position = new MvxGeoLocation {
				Coordinates = new MvxCoordinates { Latitude = latitude, Longitude = longitude }
			};
			List<MvxLocationWatcher> watchers;
			lock (_lock) {
				_position = position;
				watchers = new List<MvxLocationWatcher> (_started);
			}
			foreach (var watcher in watchers)
				watcher.Deliver (position);
		}

		public bool Started {
			get { lock (_lock) return _success != null; }
		}

		public void Start (MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
		{
			MvxGeoLocation position;
			lock (_lock) {
				if (_success != null)
					throw new InvalidOperationException ("The location watcher is already started");
				_success = success;
				_started.Add (this);
				position = _position;
			}
			if (position != null)
				Deliver (position);
		}

		public void Stop ()
		{
			lock (_lock) {
				_success = null;
				_started.Remove (this);
			}
		}

		void Deliver (MvxGeoLocation position)
		{
			Action<MvxGeoLocation> success;
			lock (_lock)
				success = _success;
			MvxMainThread.Run (() => {
				// Skipped when the watcher was stopped or restarted meanwhile.
				lock (_lock)
					if (_success != success)
						return;
				success (position);
			});
		}
	}
}
