// Stand-in for the Squirrel updater's UpdateManager (the real one is not served and its update
// server is not at hand). It reports no release to apply; RestartApp starts the program again.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// One release named in an update feed.
    /// </summary>
    public class ReleaseEntry
    {
        public string Filename { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// What a check found: the releases that would bring the install up to date.
    /// </summary>
    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }

    public class UpdateManager : IDisposable
    {
        private readonly string appLocation;

        /// <summary>
        /// urlOrPath names the update feed, which this stand-in does not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateManager(string urlOrPath)
        {
            appLocation = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location;
        }

        /// <summary>
        /// An installed program runs from an app folder with Update.exe one folder up.
        /// </summary>
        public bool IsInstalledApp
        {
            get
            {
                string dir = Path.GetDirectoryName(appLocation);
                return File.Exists(Path.Combine(Path.GetDirectoryName(dir) ?? dir, "Update.exe"));
            }
        }

        /// <summary>
        /// No update server is at hand: the check finds no release to apply.
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            progress?.Invoke(100);
            return Task.FromResult(new UpdateInfo());
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            progress?.Invoke(100);
            return Task.FromResult(0);
        }

        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            progress?.Invoke(100);
            return Task.FromResult(Path.GetDirectoryName(appLocation));
        }

        /// <summary>
        /// Nothing was installed by this stand-in, so there is nothing to remove.
        /// </summary>
        public Task FullUninstall()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Starts the program (or exeToStart) again with the given arguments and ends this process.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            Process.Start(exeToStart ?? EntryLocation(), arguments ?? string.Empty);
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        private static string EntryLocation()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
        }
    }
}
