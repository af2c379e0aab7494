/*
 * Exercises UpdateChecker from a copy of its assembly placed inside a temporary install folder,
 * with an update feed served from a local folder over HTTP. The constructor builds the install
 * layout, Update.exe beside app-1.0.0 holding the copied UpdateUI.dll, and loads that copy with
 * Assembly.LoadFile. It keeps the copy's UpdateChecker type, so reflected calls work from the
 * copy's location. It also sends the error log to a temporary file and answers the error-log post
 * on labApi. Publish builds a minimal package for one version and adds its line to RELEASES.
 * UpdateCheck calls the static method through reflection, with the message and progress lists as
 * callbacks, and allows it sixty seconds. Dispose removes the install, log file, feed and API
 * server after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalreTra.ErrorLogger;
using UpdateUI;
using Xunit;

namespace Enterprise.Tests.Part035
{
	/// <summary>
	/// The update check at the lab program's start, run as an installed program runs it: UpdateUI.dll
	/// loaded from an app-1.0.0 folder of a temporary install with Update.exe beside that folder. The
	/// feed is a folder served over HTTP on 127.0.0.1.
	/// </summary>
	[Collection("WebFactory.UrlBase")]
	public class UpdateCheckerTests : IDisposable
	{
		private readonly LabApiStandIn labApi = new LabApiStandIn();
		private readonly Feed feed = new Feed();
		/// <summary>
		/// A unique install root per test; Uninstall deletes it, so Dispose deletes only what
		/// remains.
		/// </summary>
		private readonly string install = Path.Combine(Path.GetTempPath(), "Part035-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// UpdateChecker taken from the copied assembly. Calling it through typeof(UpdateChecker)
		/// would run from the test assembly's own location instead.
		/// </summary>
		private readonly Type installedChecker;
		/// <summary>
		/// Collects the status texts passed to the check's callback, in order; progress below does
		/// the same for percentages.
		/// </summary>
		private readonly List<string> messages = new List<string>();
		private readonly List<int> progress = new List<int>();

		public UpdateCheckerTests()
		{
			string app = Directory.CreateDirectory(Path.Combine(install, "app-1.0.0")).FullName;
			File.WriteAllText(Path.Combine(install, "Update.exe"), "");
			// The folder name app-1.0.0 makes the running version 1.0.0, which decides below
			// whether a published version counts as newer.
			File.Copy(typeof(UpdateChecker).Assembly.Location, Path.Combine(app, "UpdateUI.dll"));
			// The copy's UpdateChecker and its update manager find the install around the copy.
			installedChecker = Assembly.LoadFile(Path.Combine(app, "UpdateUI.dll")).GetType(typeof(UpdateChecker).FullName);
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = labApi.UrlBase;
			// A recorded error is posted to the lab web API; taken there, it is not queued for a sync.
			labApi.On("api/ErrorLog/Log", "");
			// A fresh log file per test, so the checks read only that test's errors.
			ErrorLogHelper.LogFile = Path.Combine(Path.GetTempPath(), "Part035-" + Guid.NewGuid() + ".txt");
		}

		public void Dispose()
		{
			// Checked first because Uninstall_removes_the_install has already deleted it.
			if (Directory.Exists(install)) Directory.Delete(install, true);
			File.Delete(ErrorLogHelper.LogFile);
			feed.Dispose();
			labApi.Dispose();
		}

		[Fact]
		public async Task A_newer_release_is_downloaded_and_installed_beside_the_running_one()
		{
			// Both versions are listed, and only 1.1.0 is newer than the running 1.0.0.
			Publish("1.0.0");
			Publish("1.1.0");

			bool updated = await UpdateCheck(feed.Url);

			Assert.True(updated);
			Assert.Equal(new[] { "Checking for Internet Connection", "Checking for Updates...", "Downloading Updates...", "Installing Updates...",
				"Updates Installed Please Restart Application" }, messages);
			// The package's lib/net45/NorvoVio.exe is expected as app-1.1.0/NorvoVio.exe, holding
			// the text Publish wrote for 1.1.0.
			Assert.Equal("NorvoVio 1.1.0", File.ReadAllText(Path.Combine(install, "app-1.1.0", "NorvoVio.exe")));
			// The last progress report is expected to be 100.
			Assert.Equal(100, progress.Last());
		}

		[Fact]
		public async Task With_only_the_running_version_in_the_feed_the_check_says_go_on_with_the_start()
		{
			Publish("1.0.0");

			bool updated = await UpdateCheck(feed.Url);

			Assert.False(updated);
			Assert.Equal(new[] { "Checking for Internet Connection", "Checking for Updates..." }, messages);
			// No packages folder means nothing was downloaded.
			Assert.False(Directory.Exists(Path.Combine(install, "packages")));
		}

		[Fact]
		public async Task A_package_that_does_not_match_its_SHA1_is_refused_and_the_start_goes_on()
		{
			// RELEASES then lists the hash of the file name instead of the package bytes, so the
			// download does not match it.
			Publish("1.1.0", wrongSha1: true);

			bool updated = await UpdateCheck(feed.Url);

			Assert.False(updated);
			Assert.Equal("Error checking for updates. Starting software.", messages.Last());
			// The refusal is expected in the error log, naming the package.
			Assert.Contains("NorvoVio-1.1.0-full.nupkg refused", File.ReadAllText(ErrorLogHelper.LogFile));
			Assert.False(Directory.Exists(Path.Combine(install, "app-1.1.0")));
		}

		[Fact]
		public async Task A_failing_check_is_recorded_and_the_start_goes_on()
		{
			// An address that cannot be parsed as a URI; the failure is expected as a logged
			// UriFormatException and a false result.
			bool updated = await UpdateCheck("not an address");

			Assert.False(updated);
			Assert.Equal("Error checking for updates. Starting software.", messages[messages.Count - 1]);
			Assert.Contains("UriFormatException", File.ReadAllText(ErrorLogHelper.LogFile));
		}

		[Fact]
		public void Uninstall_removes_the_install()
		{
			// The method is static, hence the null target; the whole install root is expected to
			// be gone afterwards.
			installedChecker.GetMethod("Uninstall").Invoke(null, new object[] { feed.Url });

			Assert.False(Directory.Exists(install));
		}

		private async Task<bool> UpdateCheck(string updateUrl)
		{
			// Invoke returns object, so the Task<bool> is cast back. The lists' Add methods become
			// the message and progress callbacks, and the last argument is passed as null.
			var check = (Task<bool>)installedChecker.GetMethod("UpdateCheck").Invoke(null, new object[] { updateUrl, (Action<string>)messages.Add, (Action<int>)progress.Add, null });
			// WhenAny returns whichever task finishes first. If the delay wins, the check took
			// over 60 s and the assert fails with this message instead of hanging the run.
			Assert.True(check == await Task.WhenAny(check, Task.Delay(TimeSpan.FromSeconds(60))), "The update check did not finish in 60 s.");
			// The task has already finished, so this only unwraps its result or rethrows its
			// exception.
			return await check;
		}

		/// <summary>
		/// Puts a package of the version into the feed (its program file lib/net45/NorvoVio.exe) and
		/// lists it in RELEASES, with the SHA1 of other bytes if wrongSha1.
		/// </summary>
		private void Publish(string version, bool wrongSha1 = false)
		{
			string name = "NorvoVio-" + version + "-full.nupkg";
			// Left open by the ZipArchive (leaveOpen true) so its bytes can still be read after
			// the archive is disposed.
			var package = new MemoryStream();
			using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
			{
				// Each pair is an entry name and its text: a nuspec giving id and version, and the
				// program file whose text the install test reads back.
				foreach (var file in new[] { new[] { "NorvoVio.nuspec", "<package><metadata><id>NorvoVio</id><version>" + version + "</version></metadata></package>" },
					new[] { "lib/net45/NorvoVio.exe", "NorvoVio " + version } })
				{
					using (var writer = new StreamWriter(zip.CreateEntry(file[0]).Open()))
						writer.Write(file[1]);
				}
			}
			// Read after the using block, because the archive writes its central directory when
			// disposed; earlier bytes would not form a complete zip.
			byte[] bytes = package.ToArray();
			File.WriteAllBytes(Path.Combine(feed.Folder, name), bytes);
			using (var sha1 = SHA1.Create())
			{
				// Hex SHA1 with the dashes of BitConverter.ToString removed. With wrongSha1 it
				// hashes the name's UTF-8 bytes, which does not match the package.
				string hash = BitConverter.ToString(sha1.ComputeHash(wrongSha1 ? Encoding.UTF8.GetBytes(name) : bytes)).Replace("-", "");
				// Each line is the hash, file name and size in bytes. Appending lets several
				// versions share one RELEASES file.
				File.AppendAllText(Path.Combine(feed.Folder, "RELEASES"), hash + " " + name + " " + bytes.Length + "\n");
			}
		}

		/// <summary>
		/// An update feed: the files of a temporary folder, served under /SquirrelApps/Lab/ by an
		/// HttpListener on 127.0.0.1 at a free port; any other path gets 404.
		/// </summary>
		private sealed class Feed : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Part035-feed-" + Guid.NewGuid().ToString("N"))).FullName;
			public readonly string Url;

			public Feed()
			{
				// Port 0 lets the system choose a free port; the probe is stopped at once so
				// HttpListener can bind it.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				// The feed URL given to the check has no trailing slash; Serve answers file
				// requests under it.
				Url = root + "SquirrelApps/Lab";
				// The prefix is the whole root, so requests outside /SquirrelApps/Lab/ also arrive
				// here and get 404.
				listener.Prefixes.Add(root);
				listener.Start();
				// A background thread, so a serving loop still running cannot keep the test
				// process alive.
				new Thread(Serve) { IsBackground = true }.Start();
			}

			private void Serve()
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					// GetContext throws once the listener is stopped, and returning ends the
					// thread.
					try { ctx = listener.GetContext(); }
					catch { return; }
					string path = ctx.Request.Url.AbsolutePath;
					// Only the last path segment names the file, so every request maps into Folder
					// itself.
					string file = Path.Combine(Folder, Path.GetFileName(path));
					if (path.StartsWith("/SquirrelApps/Lab/") && File.Exists(file))
					{
						byte[] bytes = File.ReadAllBytes(file);
						// The length is set before writing so the response carries Content-Length.
						ctx.Response.ContentLength64 = bytes.Length;
						ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					}
					else
					{
						ctx.Response.StatusCode = 404;
					}
					// Closing sends the response, for files and 404s alike.
					ctx.Response.Close();
				}
			}

			public void Dispose()
			{
				// Errors while stopping are swallowed so the folder is still deleted.
				try { listener.Stop(); listener.Close(); } catch { }
				Directory.Delete(Folder, true);
			}
		}
	}
}
