using System;
using System.Net.Sockets;
using MvvmCross.Platform.Platform;

namespace MelbeTo.Core.Services
{
	/// <summary>
	/// Checks a host by opening a TCP connection to it. The host may be given bare ("host"), with
	/// a port ("host:port") or as a URL ("http://host/"); without a port, 80 is used.
	/// </summary>
	public class ReachabilityService : IReachabilityService
	{
		private const int TimeoutMilliseconds = 3000;

		public ReachabilityService()
		{
			MvxTrace.Trace("ReachabilityService()");
		}

		public bool IsHostReachable(string host)
		{
			if (String.IsNullOrWhiteSpace(host))
			{
				return false;
			}

			try
			{
				var uri = new Uri(host.Contains("://") ? host : "http://" + host);
				using (var client = new TcpClient())
				{
					return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeoutMilliseconds) && client.Connected;
				}
			}
			catch (Exception ex)
			{
				MvxTrace.Trace(ex.Message);
				return false;
			}
		}
	}
}
