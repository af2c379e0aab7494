/*
 * Pages through log summaries fetched as JSON from the lab web API and fetches the text of the
 * selected summary. LoadLogs sets the path and page 1, and the paging commands move PageNumber and
 * reload with that path and PageSize. Each request uses its own WebClient from WebFactory. The
 * completion handler unhooks and disposes that client, then raises LoadCompleted.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using Newtonsoft.Json;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;

namespace RalreTra.ViewModels
{
	/// <summary>
	/// Loads one page of log summaries at a time from the lab web API and the text of the log
	/// selected.
	/// </summary>
	public class LogViewerViewModel : ViewModelBase
	{
		/// <summary>
		/// Set only by LoadLogs, and reused by every later page load, including those the paging
		/// commands start.
		/// </summary>
		private string urlFormat;

		public LogViewerViewModel()
		{
			// Next page can run only while MoreResults is true, which only a successful page load
			// sets. Previous page can run only above page 1, so these commands never take
			// PageNumber below 1.
			SetupCommand(() => NextPageCommand, NextPageCommandExecute, () => MoreResults);
			SetupCommand(() => PreviousPageCommand, PreviousPageCommandExecute, () => PageNumber > 1);
		}

		public RelayCommand NextPageCommand { get; set; }
		public RelayCommand PreviousPageCommand { get; set; }

		/// <summary>
		/// Raised when a load finishes (a page or a log's text), with its error or null.
		/// </summary>
		public event EventHandler<Exception> LoadCompleted;

		public int PageSize { get; set; } = 20;

		private int _PageNumber = 1;
		/// <summary>
		/// Pages count from 1.
		/// </summary>
		public int PageNumber
		{
			get { return _PageNumber; }
			private set { _PageNumber = value; RaisePropertyChanged(() => PageNumber); }
		}

		private bool _MoreResults;
		public bool MoreResults
		{
			get { return _MoreResults; }
			private set { _MoreResults = value; RaisePropertyChanged(() => MoreResults); }
		}

		private ObservableCollection<LogSummary> _Logs = new ObservableCollection<LogSummary>();
		public ObservableCollection<LogSummary> Logs
		{
			get { return _Logs; }
			private set { _Logs = value; RaisePropertyChanged(() => Logs); }
		}

		private LogSummary _SelectedLog;
		public LogSummary SelectedLog
		{
			get { return _SelectedLog; }
			set
			{
				_SelectedLog = value;
				RaisePropertyChanged(() => SelectedLog);
				// Every assignment starts a load, even of the same log; null clears LogText and
				// sends no request.
				LoadLogText(value);
			}
		}

		private string _LogText;
		public string LogText
		{
			get { return _LogText; }
			private set { _LogText = value; RaisePropertyChanged(() => LogText); }
		}

		public void LoadLogs(string url)
		{
			urlFormat = url;
			// A new path always starts again at the first page.
			PageNumber = 1;
			LoadPage();
		}

		private void NextPageCommandExecute()
		{
			PageNumber++;
			LoadPage();
		}

		private void PreviousPageCommandExecute()
		{
			PageNumber--;
			LoadPage();
		}

		private void LoadPage()
		{
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += Page_DownloadStringCompleted;
			// BuildUri appends to UrlBase, which ends with a slash, so the leading one is dropped.
			wc.DownloadStringAsync(WebFactory.BuildUri(urlFormat.TrimStart('/'), PageNumber, PageSize));
		}

		private void Page_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= Page_DownloadStringCompleted;
			if (e.Error == null)
			{
				var page = JsonConvert.DeserializeObject<PagedData<LogSummary>>(e.Result);
				// A body that deserializes to null gives an empty list and MoreResults false; the
				// collection is replaced as a whole, not refilled.
				Logs = new ObservableCollection<LogSummary>(page?.Results ?? new LogSummary[0]);
				MoreResults = page != null && page.MoreResults;
			}
			else
			{
				ReportError(e.Error);
			}
			wc.Dispose();
			// Raised after the client is disposed, on success as well as on error, with null when
			// there was no error.
			LoadCompleted?.Invoke(this, e.Error);
		}

		private void LoadLogText(LogSummary log)
		{
			// Cleared first so the previous log's text is not shown while the next one loads or
			// after the selection is cleared.
			LogText = null;
			string address = log?.LogDownloadUrl();
			if (string.IsNullOrWhiteSpace(address))
			{
				return;
			}
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += Text_DownloadStringCompleted;
			// An absolute address is used as it is; a relative one such as "/a/b" becomes "a/b"
			// and is joined to the service base by BuildUri.
			Uri uri = Uri.IsWellFormedUriString(address, UriKind.Absolute) ? new Uri(address) : WebFactory.BuildUri(address.TrimStart('/'));
			wc.DownloadStringAsync(uri);
		}

		private void Text_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= Text_DownloadStringCompleted;
			if (e.Error == null)
			{
				LogText = e.Result;
			}
			else
			{
				ReportError(e.Error);
			}
			wc.Dispose();
			LoadCompleted?.Invoke(this, e.Error);
		}

		private static void ReportError(Exception error)
		{
			WebErrorHelper.ProcessWebError(error);
		}
	}
}
