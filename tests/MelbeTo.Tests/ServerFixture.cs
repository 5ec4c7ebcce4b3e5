/*
 * Starts the mobile API server built under stubs/MobileApi as a child dotnet process, on a free
 * loopback port with a new temporary data folder. It polls until the server answers, and only then
 * points the app's server setting at it. The seed.json shipped with the server is loaded first, so
 * tests can derive their expected values from it. Disposing kills the process and deletes the data
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Runs the mobile API stand-in (the built stubs/MobileApi) on a free loopback port with its own
    /// data folder, and points the app's Server preference at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _process;

        public int Port { get; private set; }

        /// <summary>Where the server keeps what it receives.</summary>
        public string DataDir { get; private set; }

        /// <summary>The server's seed data (users, locations, surveys...).</summary>
        public JObject Seed { get; private set; }

        public ServerFixture()
        {
            TestApp.EnsureStarted();
            // Test output is bin/{Configuration}/{tfm}; the server is built to the same places.
            var output = new DirectoryInfo(System.AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = output;
            // Walks up from the test output until it reaches the folder holding MelbeTo.sln, the
            // base of the server's path.
            while (!File.Exists(Path.Combine(root.FullName, "MelbeTo.sln")))
                root = root.Parent;
            var serverDir = Path.Combine(root.FullName, "stubs", "MobileApi", "bin", output.Parent.Name, output.Name);
            Seed = JObject.Parse(File.ReadAllText(Path.Combine(serverDir, "seed.json")));

            Port = FreePort();
            DataDir = Directory.CreateTempSubdirectory("mobileapi-tests-").FullName;
            _process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(serverDir, "MobileApi.dll"), "--port", Port.ToString(), "--data", DataDir },
                UseShellExecute = false
            });

            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                // Polls every 200 ms and gives up after 100 failed tries or as soon as the process
                // has exited; each try may also wait up to the 2 s client timeout.
                for (var i = 0; !Answers(client); i++)
                {
                    if (i == 100 || _process.HasExited)
                    {
                        // Stops the process and removes the data folder before throwing, because a
                        // constructor that throws leaves no object for the test runner to dispose.
                        Dispose();
                        throw new InvalidOperationException("The mobile API stand-in did not start on port " + Port);
                    }
                    Thread.Sleep(200);
                }
            }
            MelbeTo.Core.Helpers.Settings.ServerSettings = "127.0.0.1:" + Port;
        }

        private bool Answers(HttpClient client)
        {
            try
            {
                // Refused connections and timeouts surface from Result as AggregateException and
                // count as not answering; a status other than 200 also counts as not ready.
                return client.GetAsync("http://127.0.0.1:" + Port + "/").Result.StatusCode == HttpStatusCode.OK;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped at once so the
            // server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kills the whole process tree and waits for it to exit, so the data folder is no
            // longer in use when it is deleted.
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }
}
