/*
 * Runs a paged, type-ahead client search and lets the user step through the results and pick one.
 * Changes to the search text, or moves to another page, go through a 125 ms debounce worker. Only
 * the last request in a burst reaches LoadClients, which fetches one page as JSON. The completion
 * handler stores the page in ClientSearch, selects its first client and hides the overlay, or
 * shows a "no matches" message. The Next and Previous commands move SelectedClient within the
 * current page. SelectCommand reports the chosen client to subscribers through ClientSelected.
 */
using FecpakG2DataSync.Helpers.Attributes;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Windows;
using DalbeNia.Web.Models;
using ValvaRex.Validation;
using ObvoTia.Helpers;
using RalreTra.Helpers;
using RalreTra.Shared;

namespace RalreTra.ViewModels
{
	public class SearchClientViewModel : ViewModelBase
	{
		#region Paging
		/// <summary>
		/// Offset of the first record of the current page; for example, pageIndex 2 with pageSize
		/// 10 skips 20 records.
		/// </summary>
		private int SkipNum { get { return pageIndex * pageSize; } }

		/// <summary>
		/// Zero-based page number; it is reset to 0 whenever the search text changes.
		/// </summary>
		private int pageIndex = 0;
		private int pageSize = 10;

		#region Next Page Command

		private RelayCommand _NextPageCommand;

		public RelayCommand NextPageCommand
		{
			get
			{
				return _NextPageCommand;
			}
			set
			{
				_NextPageCommand = value;
				RaisePropertyChanged(() => NextPageCommand);
			}
		}

		/// <summary>
		/// Paging forward depends on the server's MoreResults flag from the last page, not on a
		/// local count.
		/// </summary>
		private bool NextPageCommandCanExecute()
		{
			return ClientSearch != null && ClientSearch.MoreResults;
		}

		private void NextPageCommandExecute()
		{
			if (NextPageCommandCanExecute())
			{
				// The index is incremented first so the debounced search builds its skip value
				// from the new page.
				pageIndex++;
				StartSearchWait();
			}
			else
			{
				MessageBox.Show("This is the last page");
			}
		}


		#endregion

		#region Previous Page Command

		private RelayCommand _PreviousPageCommand;

		public RelayCommand PreviousPageCommand
		{
			get
			{
				return _PreviousPageCommand;
			}
			set
			{
				_PreviousPageCommand = value;
				RaisePropertyChanged(() => PreviousPageCommand);
			}
		}

		private bool PreviousPageCommandCanExecute()
		{
			return pageIndex > 0;
		}

		private void PreviousPageCommandExecute()
		{
			if (PreviousPageCommandCanExecute())
			{
				pageIndex--;
				StartSearchWait();
			}
			else
			{
				MessageBox.Show("This is the first page");
			}
		}

		#endregion

		#endregion

		#region Select Command

		private RelayCommand _SelectCommand;

		public RelayCommand SelectCommand
		{
			get
			{
				return _SelectCommand;
			}
			set
			{
				_SelectCommand = value;
				RaisePropertyChanged(() => SelectCommand);
			}
		}

		/// <summary>
		/// Does nothing when no handler is attached; otherwise it requires a selection and passes
		/// that client's ID, active flag and email to the handlers.
		/// </summary>
		private void SelectCommandExecute()
		{
			if (ClientSelected != null)
			{
				if (SelectedClient == null)
				{
					MessageBox.Show("Please select a client");
				}
				else
				{
					ClientSelected(this, new ClientSelectedEventArgs(SelectedClient.ClientID, SelectedClient.IsActive, SelectedClient.ClientEmail));
				}
			}
		}

		public event EventHandler<ClientSelectedEventArgs> ClientSelected;

		#endregion

		#region Next Command

		private RelayCommand _NextCommand;

		public RelayCommand NextCommand
		{
			get
			{
				return _NextCommand;
			}
			set
			{
				_NextCommand = value;
				RaisePropertyChanged(() => NextCommand);
			}
		}

		/// <summary>
		/// True when there is a page with results and either nothing is selected or the selection
		/// is not the last item; for example, with 3 results, index 1 passes (3 &gt; 2) and index 2
		/// fails (3 &gt; 3).
		/// </summary>
		private bool NextCommandCanExecute()
		{
			return ClientSearch != null && ClientSearch.Results.Any() && (SelectedClient == null || (ClientSearch.Results.Count > ClientSearch.Results.IndexOf(SelectedClient) + 1));
		}

		private void NextCommandExecute()
		{
			if (NextCommandCanExecute())
			{
				if (SelectedClient == null)
				{
					// With no selection, stepping forward starts at the first result.
					SelectedClient = ClientSearch.Results.First();
				}
				else
				{
					int index = ClientSearch.Results.IndexOf(SelectedClient);
					SelectedClient = ClientSearch.Results[index + 1];
				}
			}
		}

		#endregion

		#region Previous Command

		private RelayCommand _PreviousCommand;

		public RelayCommand PreviousCommand
		{
			get
			{
				return _PreviousCommand;
			}
			set
			{
				_PreviousCommand = value;
				RaisePropertyChanged(() => PreviousCommand);
			}
		}

		private bool PreviousCommandCanExecute()
		{
			// True when results exist and either nothing is selected or the selection is past
			// index 0.
			return ClientSearch != null && ClientSearch.Results.Any() && (SelectedClient == null || (ClientSearch.Results.IndexOf(SelectedClient) > 0));
		}

		private void PreviousCommandExecute()
		{
			if (PreviousCommandCanExecute())
			{
				if (SelectedClient == null)
				{
					// With no selection, stepping backward also lands on the first result rather
					// than the last.
					SelectedClient = ClientSearch.Results.First();
				}
				else
				{
					int index = ClientSearch.Results.IndexOf(SelectedClient);
					SelectedClient = ClientSearch.Results[index - 1];
				}
			}
		}

		#endregion

		#region Properites

		#region ShowMessageOverlay

		/// <summary>
		/// Starts visible so the initial "Search for Client" prompt covers the empty list.
		/// </summary>
		private bool _ShowMessageOverlay = true;

		public bool ShowMessageOverlay
		{
			get
			{
				return _ShowMessageOverlay;
			}
			set
			{
				if (Equals(value, ShowMessageOverlay))
				{
					return;
				}

				_ShowMessageOverlay = value;
				RaisePropertyChanged(() => ShowMessageOverlay);
			}
		}

		#endregion

		#region Message

		private string _Message = "Search for Client";

		public string Message
		{
			get
			{
				return _Message;
			}
			set
			{
				if (string.Equals(value, Message))
				{
					return;
				}
				_Message = value;
				RaisePropertyChanged(() => Message);
			}
		}

		#endregion

		#region ShowSearchWatermark

		/// <summary>
		/// Derived from the search text and the focus state, so both setters raise a change
		/// notification for it as well.
		/// </summary>
		public bool ShowSearchWatermark
		{
			get
			{
				return string.IsNullOrWhiteSpace(SearchString) && !SearchFocused;
			}
		}

		#endregion

		#region SearchFocused

		private bool _SearchFocused;

		public bool SearchFocused
		{
			get
			{
				return _SearchFocused;
			}
			set
			{
				if (Equals(value, SearchFocused))
				{
					return;
				}

				_SearchFocused = value;
				RaisePropertyChanged(() => SearchFocused);
				RaisePropertyChanged(() => ShowSearchWatermark);
			}
		}

		#endregion

		#region SearchString

		private string _searchString;

		public string SearchString
		{
			get
			{
				return _searchString;
			}
			set
			{
				if (string.Equals(value, SearchString))
				{
					return;
				}

				// Any real change to the text returns to page one and restarts the debounce, so
				// each keystroke postpones the query.
				_searchString = value;
				RaisePropertyChanged(() => SearchString);
				RaisePropertyChanged(() => ShowSearchWatermark);
				pageIndex = 0;
				StartSearchWait();
			}
		}

		#endregion

		#region ClientSearch

		private ClientSearch _ClientSearch;

		public ClientSearch ClientSearch
		{
			get
			{
				return _ClientSearch;
			}
			set
			{
				if (Equals(value, ClientSearch))
				{
					return;
				}

				_ClientSearch = value;
				RaisePropertyChanged(() => ClientSearch);
			}
		}

		#endregion

		#region SelectedClient

		private ClientInformation _selectedClient;

		public ClientInformation SelectedClient
		{
			get
			{
				return _selectedClient;
			}
			set
			{
				if (Equals(value, SelectedClient))
				{
					return;
				}

				// After the Equals test, a reference comparison is also made before the value is
				// stored.
				if (value == SelectedClient)
				{
					return;
				}

				_selectedClient = value;
				RaisePropertyChanged(() => SelectedClient);
				// SelectCommand must already exist here; the constructor creates the commands
				// before any search can set a selection.
				SelectCommand.RaiseCanExecuteChanged();
			}
		}

		#endregion

		#endregion

		#region Search Wait

		/// <summary>
		/// Holds the most recent debounce worker so that the next call can cancel it while it is
		/// still sleeping.
		/// </summary>
		private BackgroundWorker searchBw;

		/// <summary>
		/// If another call arrives within the 125 ms sleep, it cancels the pending worker; that
		/// worker then reports Cancelled and skips loading. As a result, only the last call of a
		/// burst calls LoadClients.
		/// </summary>
		private void StartSearchWait()
		{
			if (searchBw != null && searchBw.IsBusy)
			{
				searchBw.CancelAsync();
			}

			searchBw = new BackgroundWorker();
			searchBw.WorkerSupportsCancellation = true;
			searchBw.DoWork += (s, e) =>
			{
				Thread.Sleep(125);

				if (((BackgroundWorker)s).CancellationPending)
				{
					e.Cancel = true;
				}
			};
			searchBw.RunWorkerCompleted += (s, e) =>
			{
				if (e.Cancelled)
				{
					return;
				}

				LoadClients();
			};
			searchBw.RunWorkerAsync();
		}

		#endregion

		#region Load Clients

		/// <summary>
		/// Holds the request in flight so a newer search can cancel it before it completes.
		/// </summary>
		private WebClient loadClientWebClient;

		private void LoadClients()
		{
			if (loadClientWebClient != null && loadClientWebClient.IsBusy)
			{
				loadClientWebClient.CancelAsync();
			}

			Message = "Loading Matches...";
			ShowMessageOverlay = true;

			// The completion handler is attached per client and detached again in the handler, so
			// each WebClient is used for a single request.
			loadClientWebClient = WebFactory.ReturnWebClient();
			loadClientWebClient.DownloadStringCompleted += clients_wc_DownloadStringCompleted;
			// When WebFactory.Rep is set, the rep-clients lookup is queried. Otherwise, the
			// active-client search is queried for the staff member's agent, without sub-agents.
			// Both use the same escaped text, skip value and count. The invariant culture keeps
			// the numbers free of locale formatting, and a null search string is sent as empty.
			if (WebFactory.Rep != null)
			{
				loadClientWebClient.DownloadStringAsync(WebFactory.BuildUri(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}{5}", "api/lookup/returnRepClients/?searchString=",
					Uri.EscapeDataString(SearchString ?? string.Empty), "&skip=", SkipNum, "&count=", pageSize)));
			}
			else
			{
				loadClientWebClient.DownloadStringAsync(WebFactory.BuildUri(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}{5}{6}{7}", "api/client/returnActiveSearchClients/?searchString=",
					Uri.EscapeDataString(SearchString ?? string.Empty), "&skip=", SkipNum, "&count=", pageSize, "&showSubAgents=false&agentId=", WebFactory.Staff.AgentId)));
			}
		}

		private void clients_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient client = (WebClient)sender;
			client.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

			// A cancelled request is disposed without touching ClientSearch, so a superseded
			// response cannot overwrite newer results.
			if (e.Cancelled)
			{
				client.Dispose();
				return;
			}

			if (e.Error == null)
			{
				ClientSearch result = JsonConvert.DeserializeObject<ClientSearch>(e.Result);
				ClientSearch = result;
				// A non-empty page selects its first client and reveals the list; an empty page
				// clears the selection and keeps the overlay with a "no matches" message.
				if (ClientSearch.Results.Any())
				{
					SelectedClient = ClientSearch.Results.First();
					ShowMessageOverlay = false;
				}
				else
				{
					SelectedClient = null;
					Message = "No Matches Found";
					ShowMessageOverlay = true;
				}
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}

			client.Dispose();
		}

		#endregion

		#region Commands

		private void SetupCommands()
		{
			SelectCommand = new RelayCommand(SelectCommandExecute);
			PreviousCommand = new RelayCommand(PreviousCommandExecute);
			NextCommand = new RelayCommand(NextCommandExecute);

			PreviousPageCommand = new RelayCommand(PreviousPageCommandExecute);
			NextPageCommand = new RelayCommand(NextPageCommandExecute);
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Commands are created before the first search so the selection setter can call
		/// SelectCommand; the search starts with empty text to fill the list when the view opens.
		/// </summary>
		public SearchClientViewModel()
		{
			SetupCommands();
			StartSearchWait();
		}

		#endregion

		protected override void DoDispose(bool disposing)
		{
			if (disposing)
			{
				PreviousCommand.Dispose();
				SelectCommand.Dispose();
				NextCommand.Dispose();

				if (searchBw != null)
				{
					searchBw.Dispose();
				}
			}
		}
	}
}
