/*
 * Covers two paths of the error-log code against the local server in api. LogError is expected to
 * append a line to the file named by the static ErrorLogHelper.LogFile and to post the exception
 * to api/ErrorLog/Log. The test waits on ErrorPosted because the post completes away from the
 * calling thread. LogViewerViewModel fills a URL template with page number and size, loads one
 * log's text when SelectedLog is set, and raises LoadCompleted after each load. The test waits on
 * that event between steps so requests and asserts stay in order.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalreTra.ErrorLogger;
using RalreTra.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part033
{
	[Collection("WebFactory.UrlBase")]
	public class ErrorAndLogTests : IDisposable
	{
		private readonly LabApiStandIn api = new LabApiStandIn();

		public ErrorAndLogTests()
		{
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
		}

		public void Dispose()
		{
			api.Dispose();
		}

		[Fact]
		public void An_error_is_written_to_the_log_file_and_posted_to_the_API()
		{
			// A unique temporary file per run, so the text read below holds only this test's
			// entry.
			string file = Path.Combine(Path.GetTempPath(), "Part033-" + Guid.NewGuid() + ".txt");
			// LogFile is static and shared by every user of ErrorLogHelper in the process.
			ErrorLogHelper.LogFile = file;
			// An empty body answers the post; only the request is checked.
			api.On("api/ErrorLog/Log", "");
			using (var posted = new ManualResetEventSlim())
			{
				// Kept in a variable so the same delegate can be removed in finally; writing the
				// lambda again would create a different delegate, and -= would not detach the
				// first one.
				EventHandler<Exception> onPosted = (s, e) => posted.Set();
				ErrorLogHelper.ErrorPosted += onPosted;
				try
				{
					// The title given here is expected both as Title in the JSON and in front of
					// the message in the file.
					ErrorLogHelper.LogError(new InvalidOperationException("Sample 17 has no images"), false, "Error Syncing");
					// Wait returns false after 15 s, which fails the test instead of hanging it.
					Assert.True(posted.Wait(15000));
				}
				finally
				{
					ErrorLogHelper.ErrorPosted -= onPosted;
				}
			}

			var request = api.Next();
			Assert.Equal("POST", request.Method);
			var sent = JObject.Parse(request.Body);
			Assert.Equal("Sample 17 has no images", (string)sent["Message"]);
			Assert.Equal("Error Syncing", (string)sent["Title"]);
			// The stack trace field is expected to include the exception's type name.
			Assert.Contains("InvalidOperationException", (string)sent["StackTrace"]);
			string logged = File.ReadAllText(file);
			Assert.Contains("Error Syncing Sample 17 has no images", logged);
			// Reached only when every assert passed; a failed run leaves the file in the temp
			// folder.
			File.Delete(file);
		}

		[Fact]
		public void The_log_viewer_pages_through_the_logs_and_loads_the_one_selected()
		{
			// The answer depends on the pageNumber query value. Page 1 returns two of three
			// results with MoreResults true; any other page returns the third result with
			// MoreResults false.
			api.On("api/ErrorLog/ReturnErrorLogsNoUser", r => new LabApiStandIn.Answer
			{
				Body = r.Query("pageNumber") == "1"
					? "{\"TotalResults\":3,\"MoreResults\":true,\"Results\":[{\"Id\":7,\"Note\":\"first\",\"LogUrlPath\":\"api/ErrorLog/Download/{0}\"},{\"Id\":8,\"Note\":\"second\"}]}"
					: "{\"TotalResults\":3,\"MoreResults\":false,\"Results\":[{\"Id\":9,\"Note\":\"third\"}]}"
			});
			// The first result's LogUrlPath "api/ErrorLog/Download/{0}" filled with its Id 7 gives
			// this path, which is fetched when that log is selected.
			api.On("api/ErrorLog/Download/7", "line one\nline two");
			var vm = new LogViewerViewModel();
			// AutoResetEvent resets after each wait, so one event can serve all three loads below
			// without a later wait passing on an earlier signal.
			var loaded = new AutoResetEvent(false);
			vm.LoadCompleted += (s, e) => loaded.Set();

			// {0} and {1} are expected to become page 1 and size 20, as the next assert checks.
			vm.LoadLogs("/api/ErrorLog/ReturnErrorLogsNoUser/?pageNumber={0}&pageSize={1}");
			Assert.True(loaded.WaitOne(15000));
			Assert.EndsWith("?pageNumber=1&pageSize=20", api.Next().PathAndQuery);
			Assert.Equal(new[] { "first", "second" }, new[] { vm.Logs[0].Note, vm.Logs[1].Note });
			// MoreResults true on page 1 enables the next-page command.
			Assert.True(vm.NextPageCommand.CanExecute());

			// Setting the selection alone starts the download of Id 7.
			vm.SelectedLog = vm.Logs[0];
			Assert.True(loaded.WaitOne(15000));
			Assert.Equal("api/ErrorLog/Download/7", api.Next().Path);
			Assert.Equal("line one\nline two", vm.LogText);

			// Page 2 answers MoreResults false, so next-page is disabled and previous-page is
			// enabled.
			vm.NextPageCommand.Execute();
			Assert.True(loaded.WaitOne(15000));
			Assert.EndsWith("?pageNumber=2&pageSize=20", api.Next().PathAndQuery);
			Assert.Equal("third", Assert.Single(vm.Logs).Note);
			Assert.False(vm.NextPageCommand.CanExecute());
			Assert.True(vm.PreviousPageCommand.CanExecute());
		}
	}
}
