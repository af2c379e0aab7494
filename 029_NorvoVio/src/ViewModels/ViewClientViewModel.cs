/*
 * Loads one client by lab id and resolves the staff name and country name shown with it. The
 * constructor starts an asynchronous client request. When that succeeds, assigning Client starts
 * two further independent requests, one for staff and one for country, and their results land in
 * StaffName and CountryName in whatever order they complete. Each request uses its own WebClient,
 * whose completion handler detaches itself, passes errors to WebErrorHelper and disposes the
 * client.
 */
using System;
using System.Net;
using NorvoVio.Models;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class ViewClientViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; zero means no client is requested.
        /// </summary>
        private int LabId;

        private Client _Client;
        private String _StaffName;
        private String _CountryName;

        public ViewClientViewModel(int labId)
        {
            LabId = labId;

            LoadLookups();
        }

        private void LoadLookups()
        {
            LoadClient();
        }

        #region Properties
        public Client Client
        {
            get { return _Client; }
            set
            {
                // A value equal to the current client changes nothing and starts no lookups. A
                // different value notifies bindings and then starts both the staff and the country
                // lookups.
                if (!Object.Equals(value, Client))
                {
                    _Client = value;
                    RaisePropertyChanged(() => Client);

                    LoadStaffName();
                    LoadCountry();
                }
            }
        }

        private void LoadClient()
        {
            // With lab id 0 no request is sent, so Client, StaffName and CountryName keep their
            // defaults.
            if (LabId == 0)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Client_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/client/ClientByLabId/?labID=" + LabId));
        }

        void Client_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Client_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // On success the deserialized client goes through the Client setter, which is what
                // starts the staff and country lookups.
                Client c = JsonConvert.DeserializeObject<Client>(e.Result);
                Client = c;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // The client is disposed on both the success and error paths, since every request gets
            // a fresh WebClient.
            wc.Dispose();
        }

        public String StaffName
        {
            get { return _StaffName; }
            set
            {
                if (!String.Equals(value, StaffName))
                {
                    _StaffName = value;
                    RaisePropertyChanged(() => StaffName);
                }
            }
        }

        private void LoadStaffName()
        {
            // A client without a StaffID gets the text N/A straight away, and no staff request is
            // made.
            if (!Client.StaffID.HasValue)
            {
                StaffName = "N/A";
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += staff_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/staff/staff/?staffId=" + Client.StaffID));
        }

        void staff_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= staff_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                Staff s = JsonConvert.DeserializeObject<Staff>(e.Result);
                StaffName = s.StaffName;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public String CountryName
        {
            get { return _CountryName; }
            set
            {
                if (!String.Equals(value, CountryName))
                {
                    _CountryName = value;
                    RaisePropertyChanged(() => CountryName);
                }
            }
        }

        private void LoadCountry()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Country_wc_DownloadStringCompleted;
            // Unlike the staff lookup, the country request is sent whatever CountryID holds.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Country/?CountryId=" + Client.CountryID));
        }

        void Country_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Country_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                Country c = JsonConvert.DeserializeObject<Country>(e.Result);
                // The country's EnglishShortName is what is shown as the country name.
                CountryName = c.EnglishShortName;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion

        protected override void DoDispose(bool disposing)
        {
            // no disposing needed at this point.
        }
    }
}
