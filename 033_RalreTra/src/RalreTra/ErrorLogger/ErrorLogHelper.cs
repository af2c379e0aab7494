using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync;
using RalreTra.Shared;

namespace RalreTra.ErrorLogger
{
	/// <summary>
	/// Records the program's errors: each is appended to a local log file and posted to the lab
	/// web API (api/ErrorLog/Log/); a post that fails is queued for the next sync.
	/// </summary>
	public static class ErrorLogHelper
	{
		private static int programId;

		/// <summary>
		/// The local error log; by default ErrorLog.txt in the user's LorvaTec application data folder.
		/// </summary>
		public static string LogFile { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LorvaTec", "ErrorLog.txt");

		/// <summary>
		/// Raised when the post of a recorded error has finished, with its error or null.
		/// </summary>
		public static event EventHandler<Exception> ErrorPosted;

		/// <summary>
		/// Records every error the program does not catch itself, tagged with programId. Errors on
		/// the UI thread are shown and the program goes on.
		/// </summary>
		public static void HookupErrors(Application application, int programId)
		{
			ErrorLogHelper.programId = programId;
			application.DispatcherUnhandledException += Application_DispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += (s, e) => RecordError(e.ExceptionObject as Exception, "Unhandled Error");
			TaskScheduler.UnobservedTaskException += (s, e) =>
			{
				RecordError(e.Exception, "Unobserved Task Error");
				e.SetObserved();
			};
		}

		private static void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			LogError(e.Exception, true, "Error");
			e.Handled = true;
		}

		public static void RecordError(Exception ex)
		{
			RecordError(ex, null);
		}

		/// <summary>
		/// Records the error and, with showMessage, tells the user about it under title.
		/// </summary>
		public static void LogError(Exception ex, bool showMessage, string title)
		{
			RecordError(ex, title);
			if (showMessage && ex != null)
			{
				ShowMessage(ex, title);
			}
		}

		private static void ShowMessage(Exception ex, string title)
		{
			MessageBox.Show(ex.Message, title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private static void RecordError(Exception ex, string title)
		{
			if (ex == null)
			{
				return;
			}
			var log = new ErrorLogSync
			{
				ProgramID = programId,
				ErrorDate = DateTime.Now,
				Title = title,
				Message = ex.Message,
				StackTrace = ex.ToString(),
				Version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString()
			};
			WriteToFile(log);
			try
			{
				var wc = WebFactory.ReturnWebClient();
				wc.UploadStringCompleted += Post_UploadStringCompleted;
				wc.UploadStringAsync(WebFactory.BuildUri("api/ErrorLog/Log/"), "POST", JsonConvert.SerializeObject(log), log);
			}
			catch (Exception postError)
			{
				Queue(log);
				ErrorPosted?.Invoke(null, postError);
			}
		}

		private static void Post_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.UploadStringCompleted -= Post_UploadStringCompleted;
			wc.Dispose();
			if (e.Error != null)
			{
				Queue((ErrorLogSync)e.UserState);
			}
			ErrorPosted?.Invoke(null, e.Error);
		}

		/// <summary>
		/// Keeps the record in the local store, whose sync posts it later; an error here is only
		/// written to the log file.
		/// </summary>
		private static void Queue(ErrorLogSync log)
		{
			try
			{
				ClientSyncData.Instance.AddErrorLog(log);
			}
			catch (Exception queueError)
			{
				WriteToFile(new ErrorLogSync { ProgramID = log.ProgramID, ErrorDate = DateTime.Now, Title = "Error queue failed", Message = queueError.Message, StackTrace = queueError.ToString(), Version = log.Version });
			}
		}

		private static readonly object fileLock = new object();

		private static void WriteToFile(ErrorLogSync log)
		{
			try
			{
				lock (fileLock)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
					File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2} {3}{4}{5}{4}{4}",
						log.ErrorDate, log.ProgramID, log.Title, log.Message, Environment.NewLine, log.StackTrace));
				}
			}
			catch (IOException)
			{
				// A log file that cannot be written must not raise a second error.
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
