/*
 * Loads a single client's details by ID when constructed and exposes them as Client for binding.
 * The constructor stores the ID and starts an asynchronous request through WebFactory. The
 * completion handler deserializes the JSON reply into Client or passes the error to
 * WebErrorHelper, then detaches itself and disposes the WebClient.
 */
using Newtonsoft.Json;
using System.Net;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;

namespace RalreTra.ViewModels
{
	public class ViewClientViewModel : ViewModelBase
	{
		private int ClientId { get; }

		#region Client

		private ClientInformation _Client;

		public ClientInformation Client
		{
			get
			{
				return _Client;
			}
			set
			{
				if (Equals(value, Client))
				{
					return;
				}

				_Client = value;
				RaisePropertyChanged(() => Client);
			}
		}

		#endregion

		#region Load Client

		private void LoadClient()
		{
			// An ID of 0 skips the request, so Client stays null.
			if (ClientId == 0)
			{
				return;
			}

			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += Client_wc_DownloadStringCompleted;
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Client/?ClientID=" + ClientId));
		}

		private void Client_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= Client_wc_DownloadStringCompleted;

			if (e.Error == null)
			{
				ClientInformation result = JsonConvert.DeserializeObject<ClientInformation>(e.Result);
				Client = result;
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}

			wc.Dispose();
		}

		#endregion

		private void LoadLookups()
		{
			LoadClient();
		}

		/// <summary>
		/// The ID must be stored before LoadLookups runs, because LoadClient reads it to build the
		/// query.
		/// </summary>
		public ViewClientViewModel(int ClientId)
		{
			this.ClientId = ClientId;
			LoadLookups();
		}

        protected override void DoDispose(bool disposing) { }
	}
}
