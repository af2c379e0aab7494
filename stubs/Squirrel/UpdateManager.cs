// Stand-in for the Squirrel updater's UpdateManager (not served by NuGet): a small working
// replacement with the members 035_UpdateUI calls. An install is a folder holding Update.exe,
// packages/ and one app-<version> folder per installed version; the program runs from one of
// those, and that folder's name is the running version. The feed (an http(s) URL or a local
// folder) lists its packages in RELEASES, one line each: SHA1, file name
// (<app>-<version>-full.nupkg, beside RELEASES) and size. Only full packages are applied.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// One package named in an update feed's RELEASES.
    /// </summary>
    public class ReleaseEntry
    {
        public string SHA1 { get; set; }
        public string Filename { get; set; }
        public long Filesize { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// What a check found: the releases newer than the running install, oldest first.
    /// </summary>
    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }

    public class UpdateManager : IDisposable
    {
        private static readonly Regex PackageName = new Regex(@"^.+?-(\d+(?:\.\d+){1,3})(?:-(full|delta))?\.nupkg$", RegexOptions.IgnoreCase);

        private readonly string feed;
        private readonly string appDirectory;
        private readonly string installDirectory;

        /// <summary>
        /// urlOrPath is the feed: an http(s) URL or a local folder. The running program (the entry
        /// assembly, or the caller's under a host that has none) gives the install around it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdateManager(string urlOrPath)
        {
            feed = urlOrPath;
            appDirectory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location);
            installDirectory = Path.GetDirectoryName(appDirectory) ?? appDirectory;
        }

        /// <summary>
        /// An installed program runs from an app-&lt;version&gt; folder with Update.exe one folder up.
        /// </summary>
        public bool IsInstalledApp
        {
            get { return AppVersion(appDirectory) != null && File.Exists(Path.Combine(installDirectory, "Update.exe")); }
        }

        /// <summary>
        /// Reads the feed's RELEASES and lists the full packages newer than the running version.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            progress?.Invoke(0);
            Version running = AppVersion(appDirectory);
            if (running == null)
            {
                throw new InvalidOperationException("The program does not run from an app-<version> folder of an install: " + appDirectory);
            }
            string releases;
            using (var reader = new StreamReader(new MemoryStream(await Fetch("RELEASES"))))
            {
                releases = reader.ReadToEnd();
            }
            progress?.Invoke(50);
            var info = new UpdateInfo();
            foreach (string line in releases.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                Match name = fields.Length == 3 ? PackageName.Match(fields[1]) : Match.Empty;
                if (name.Success && !name.Groups[2].Value.Equals("delta", StringComparison.OrdinalIgnoreCase)
                    && ParseVersion(name.Groups[1].Value) > running)
                {
                    info.ReleasesToApply.Add(new ReleaseEntry { SHA1 = fields[0], Filename = fields[1], Filesize = long.Parse(fields[2]), Version = name.Groups[1].Value });
                }
            }
            info.ReleasesToApply.Sort((a, b) => ParseVersion(a.Version).CompareTo(ParseVersion(b.Version)));
            progress?.Invoke(100);
            return info;
        }

        /// <summary>
        /// Fetches the packages into the install's packages folder; one whose size or SHA1 differs
        /// from the feed's line is refused (an InvalidDataException) and not kept.
        /// </summary>
        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            List<ReleaseEntry> releases = releasesToDownload.ToList();
            progress?.Invoke(0);
            for (int i = 0; i < releases.Count; i++)
            {
                byte[] package = await Fetch(releases[i].Filename);
                string sha1;
                using (SHA1 hash = SHA1.Create())
                {
                    sha1 = BitConverter.ToString(hash.ComputeHash(package)).Replace("-", "");
                }
                if (package.Length != releases[i].Filesize || !sha1.Equals(releases[i].SHA1, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(string.Format("{0} refused: {1} bytes with SHA1 {2}, the feed says {3} bytes with SHA1 {4}.",
                        releases[i].Filename, package.Length, sha1, releases[i].Filesize, releases[i].SHA1));
                }
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(PackagesDirectory).FullName, releases[i].Filename), package);
                progress?.Invoke((i + 1) * 100 / releases.Count);
            }
        }

        /// <summary>
        /// Unpacks the newest downloaded package's program files (a .nupkg is a zip; they are its
        /// lib/&lt;framework&gt;/ entries) into app-&lt;version&gt; beside the running folder, and returns that folder.
        /// </summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            ReleaseEntry newest = updateInfo.ReleasesToApply.OrderBy(r => ParseVersion(r.Version)).Last();
            string target = Path.Combine(installDirectory, "app-" + newest.Version);
            progress?.Invoke(0);
            using (ZipArchive package = ZipFile.OpenRead(Path.Combine(PackagesDirectory, newest.Filename)))
            {
                List<ZipArchiveEntry> files = package.Entries
                    .Where(e => e.Name.Length > 0 && e.FullName.StartsWith("lib/") && e.FullName.Split('/').Length > 2).ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    string relative = Uri.UnescapeDataString(files[i].FullName.Split(new[] { '/' }, 3)[2]);
                    string path = Path.Combine(target, relative.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    files[i].ExtractToFile(path, true);
                    progress?.Invoke((i + 1) * 100 / files.Count);
                }
            }
            progress?.Invoke(100);
            return Task.FromResult(target);
        }

        /// <summary>
        /// Removes the install: Update.exe, packages and every app folder.
        /// </summary>
        public Task FullUninstall()
        {
            if (IsInstalledApp)
            {
                Directory.Delete(installDirectory, true);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Starts the program (or exeToStart) again with the given arguments and ends this process.
        /// In an install the program starts from the newest app folder, where an update was put.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            Process.Start(exeToStart ?? NewestCopy(EntryLocation()), arguments ?? string.Empty);
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        private string PackagesDirectory
        {
            get { return Path.Combine(installDirectory, "packages"); }
        }

        private bool FeedIsWeb
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(feed, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            }
        }

        /// <summary>
        /// A file of the feed: fetched from beside the feed's URL, or read from its folder.
        /// </summary>
        private async Task<byte[]> Fetch(string fileName)
        {
            if (!FeedIsWeb)
            {
                return File.ReadAllBytes(Path.Combine(feed, fileName));
            }
            using (var client = new WebClient())
            {
                return await client.DownloadDataTaskAsync(new Uri(feed.TrimEnd('/') + "/" + Uri.EscapeDataString(fileName)));
            }
        }

        /// <summary>
        /// The version an app-&lt;version&gt; folder holds, or null for any other folder.
        /// </summary>
        private static Version AppVersion(string directory)
        {
            string name = Path.GetFileName(directory);
            Version version;
            return name.StartsWith("app-", StringComparison.OrdinalIgnoreCase) && Version.TryParse(name.Substring(4), out version)
                ? ParseVersion(name.Substring(4)) : null;
        }

        /// <summary>
        /// A version with its missing parts as 0, so that 1.2 and 1.2.0 compare equal.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            Version v = Version.Parse(text);
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        private static string NewestCopy(string program)
        {
            string install = Path.GetDirectoryName(Path.GetDirectoryName(program));
            string newest = install == null ? null : Directory.GetDirectories(install, "app-*")
                .Where(d => AppVersion(d) != null && File.Exists(Path.Combine(d, Path.GetFileName(program))))
                .OrderBy(AppVersion).LastOrDefault();
            return newest == null ? program : Path.Combine(newest, Path.GetFileName(program));
        }

        private static string EntryLocation()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
        }
    }
}
