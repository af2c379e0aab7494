using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using RalreTra.ErrorLogger;
using UpdateUI;
using Xunit;

namespace Enterprise.Tests.Part035
{
	/// <summary>
	/// The update check at the lab program's start, on the Squirrel stand-in (which finds no
	/// update). An installed program has Update.exe one folder above it.
	/// </summary>
	[Collection("WebFactory.UrlBase")]
	public class UpdateCheckerTests : IDisposable
	{
		private readonly LabApiStandIn updateServer = new LabApiStandIn();
		private readonly string updateExe;
		private readonly List<string> messages = new List<string>();

		public UpdateCheckerTests()
		{
			// Where UpdateChecker looks: beside the running program, or its own assembly under a runner.
			string appDir = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? typeof(UpdateChecker).Assembly).Location);
			updateExe = Path.Combine(Path.GetDirectoryName(appDir), "Update.exe");
			File.WriteAllText(updateExe, "");
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = updateServer.UrlBase;
			ErrorLogHelper.LogFile = Path.Combine(Path.GetTempPath(), "Part035-" + Guid.NewGuid() + ".txt");
		}

		public void Dispose()
		{
			File.Delete(updateExe);
			File.Delete(ErrorLogHelper.LogFile);
			updateServer.Dispose();
		}

		[Fact]
		public async Task With_no_update_the_check_says_go_on_with_the_start()
		{
			bool updated = await UpdateChecker.UpdateCheck(updateServer.UrlBase + "SquirrelApps/Lab", messages.Add, p => { });

			Assert.False(updated);
			Assert.Equal(new[] { "Checking for Internet Connection", "Checking for Updates..." }, messages);
		}

		[Fact]
		public async Task A_failing_check_is_recorded_and_the_start_goes_on()
		{
			bool updated = await UpdateChecker.UpdateCheck("not an address", messages.Add, p => { });

			Assert.False(updated);
			Assert.Equal("Error checking for updates. Starting software.", messages[messages.Count - 1]);
			Assert.Contains("UriFormatException", File.ReadAllText(ErrorLogHelper.LogFile));
		}
	}
}
