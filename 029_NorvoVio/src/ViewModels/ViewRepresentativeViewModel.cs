/*
 * Loads one representative by id through an asynchronous web request and exposes it as
 * Representative for binding. The constructor starts the request. The completion handler detaches
 * itself, assigns the deserialized result or hands the error to WebErrorHelper, and disposes its
 * WebClient.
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
    public class ViewRepresentativeViewModel : RalreTra.ViewModels.ViewModelBase
    {
        private int RepId;

        private Representative _Representative;

        public ViewRepresentativeViewModel(int repId)
        {
            RepId = repId;

            LoadLookups();
        }

        private void LoadLookups()
        {
            LoadRep();
        }

        #region Properties
        public Representative Representative
        {
            get { return _Representative; }
            set
            {
                // Bindings are notified only when the new value differs from the current one.
                if (!Object.Equals(value, Representative))
                {
                    _Representative = value;
                    RaisePropertyChanged(() => Representative);
                }
            }
        }

        private void LoadRep()
        {
            // An id of 0 sends no request, leaving Representative null.
            if (RepId == 0)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += rep_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/representative/?repID=" + RepId.ToString()));
        }

        void rep_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= rep_wc_DownloadStringCompleted;
            
            if (e.Error == null)
            {
                // Assigning through the property, not the field, raises PropertyChanged for the
                // loaded representative.
                Representative c = JsonConvert.DeserializeObject<Representative>(e.Result);
                Representative = c;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // The client is disposed on both paths; each request creates its own WebClient.
            wc.Dispose();
        }

        #endregion

        protected override void DoDispose(bool disposing)
        {
            // no disposing needed at this point.
        }
    }
}
