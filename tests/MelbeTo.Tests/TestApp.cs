using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeTo.Tests
{
    /// <summary>
    /// Starts the app once per test run as the platform's Setup does: device storage in a fresh
    /// temp folder, the plugins registered, then App.Initialize.
    /// </summary>
    public static class TestApp
    {
        private static readonly object _lock = new object();
        private static bool _started;

        public static void EnsureStarted()
        {
            lock (_lock)
            {
                if (_started)
                    return;
                var home = Path.Combine(Path.GetTempPath(), "melbeto-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("HOME", home);
                MvvmCross.Plugins.PluginRegistration.RegisterAll();
                new MelbeTo.Core.App().Initialize();
                _started = true;
            }
        }
    }
}
