/*
 * Backs a country picker: the constructor downloads the country list from the web API, and the
 * completion handler deserializes it and puts a "For all countries" entry with ID -1 at the top.
 * LoadingCountries marks a download in progress and makes a second LoadCountries call show a wait
 * message instead of starting another. Select reports the chosen CountryID through the
 * CountrySelected event, or prompts when nothing is chosen.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class SelectCountryViewModel : ViewModelBase
    {
        public SelectCountryViewModel()
        {
            SetupCommands();
            LoadCountries();
        }

        #region Command
        private void SetupCommands()
        {
            SelectCommand = new RelayCommand(SelectCommandExecute);
        }

        private RelayCommand _SelectCommand;
        public RelayCommand SelectCommand
        {
            get { return _SelectCommand; }
            set
            {
                _SelectCommand = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }

        private bool SelectCommandCanExecute()
        {
            return (SelectedCountry != null);
        }

        private void SelectCommandExecute()
        {
            if (SelectCommandCanExecute())
            {
                LoadingCountry = false;
                // The ID is -1 when the added "For all countries" row is picked.
                CountrySelected(this, new CountrySelectedEventArgs(SelectedCountry.CountryID));
            }
            else
            {
                MessageBox.Show("Please select a Country");
            }
        }

        public event EventHandler<CountrySelectedEventArgs> CountrySelected; 
        #endregion



        #region Properties

        bool _loadingCountries;
        public bool LoadingCountries
        {
            get { return _loadingCountries; }
            set
            {
                if (value != LoadingCountries)
                {
                    _loadingCountries = value;
                    RaisePropertyChanged(() => LoadingCountries);
                }
            }
        }

        WebClient wcCountries;
        private void LoadCountries()
        {
            // A running load is not restarted; the user is asked to wait instead.
            if (LoadingCountries)
            {
                MessageBox.Show("Loading Countries. " + Environment.NewLine + "Please wait.");
                return;
            }
            if (wcCountries != null && wcCountries.IsBusy)
                wcCountries.CancelAsync();

            LoadingCountries = true;

            wcCountries = WebFactory.ReturnWebClient();
            wcCountries.DownloadStringCompleted += wc_Countries_DownloadStringCompleted;
            wcCountries.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Countries/"));
        }

        void wc_Countries_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared before anything else, so the flag drops whether the call succeeded, failed
            // or was cancelled.
            LoadingCountries = false;
            var wc = (WebClient)sender;
            //Remove the handler
            wc.DownloadStringCompleted -= wc_Countries_DownloadStringCompleted;
            
            //Was the call cancelled
            if (!e.Cancelled)
            {
                //Was there an error
                if (e.Error == null)
                {
                    //Populate the Countries from the result
                    Countries = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Country>>(e.Result);

                    // Inserted after each successful load at index 0, with ID -1 so listeners can
                    // tell it from the downloaded countries.
                    Countries.Insert(0, new Country { CountryID = -1, EnglishShortName="For all countries",ISO31661Alpha2Code="FAC"});
                }
                else
                {
                    // On error Countries keeps its previous value, which is null if no load has
                    // succeeded yet.
                    WebErrorHelper.ProcessWebError(e.Error);
                }
                wc.Dispose();
            }
            wc.Dispose();
        }
        
        private bool _loadingCountry;
        public bool LoadingCountry
        {
            get { return _loadingCountry; }
            set
            {
                if (value != LoadingCountry)
                {
                    _loadingCountry = value;
                    RaisePropertyChanged(() => LoadingCountry);
                }
            }
        }

        private ObservableCollection<Country> _Countries;
        public ObservableCollection<Country> Countries
        {
            get { return _Countries; }
            set
            {
                if (!Equals(value, Countries))
                {
                    _Countries = value;
                    RaisePropertyChanged(() => Countries);
                }
            }
        }

        Country _SelectedCountry;
        public Country SelectedCountry
        {
            get { return _SelectedCountry; }
            set
            {
                if (!Equals(value, SelectedCountry))
                {
                    _SelectedCountry = value;
                    RaisePropertyChanged(() => SelectedCountry);
                }
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Only SelectCommand is disposed here; the web client is disposed in its completion
        /// handler.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                SelectCommand.Dispose();
                
            }

            // get rid of unmanaged resources
        }
        #endregion
    }
}
