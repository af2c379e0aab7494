/*
 * Edits a single price for one subscription-type animal record and sends it to a web API. The
 * constructor stores the record ID and puts the starting price in both OrigPrice and Price, so
 * HasChanges is false until the user edits Price. UpdateCommand and CloseSave both go through
 * UpdatePrice, which sends the ID and price as query-string parameters. IsUpdating blocks another
 * request until the callback runs, and when CloseSave started the update and the server reports
 * success, the callback raises CloseView.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using RalreTra.ViewModels;
using MessageBox = System.Windows.MessageBox;
using RalreTra.Shared;
using ObvoTia.Helpers;

namespace NorvoVio.ViewModels
{
    public class AnimalPriceViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed at construction and sent with every update request.
        /// </summary>
        private int SubscriptionTypeAnimalID;
        private string _animalName;
        private bool _IsUpdating;
        /// <summary>
        /// Set by CloseSave and read by the callback to decide whether a successful update closes
        /// the view.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;

        /// <summary>
        /// Baseline set only in the constructor; HasChanges compares it with _price.
        /// </summary>
        private double _origprice;
        private double _price;

        public AnimalPriceViewModel(int subscriptionTypeAnimalID, double price, string animalName)
        {
            SubscriptionTypeAnimalID = subscriptionTypeAnimalID;
            OrigPrice = price;
            Price = price;
            SetupCommands();
        }

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
        }

        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set
            {
                if (value == IsUpdating)
                    return;

                _IsUpdating = value;
                RaisePropertyChanged(() => IsUpdating);
            }
        }

        /// <summary>
        /// Same contract as the agent editor: true means close now, and false keeps the view open
        /// while an update runs, after Yes, or after the prompt is dismissed.
        /// </summary>
        public bool CloseSave()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Update is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            // Set before the change check; with no changes, the method returns true and the flag
            // stays set.
            _closeSave = true;

            if (!HasChanges())
            {
                return (true);
            }

            var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == System.Windows.MessageBoxResult.No)
                return true;

            // Yes only starts the request and returns false. The view closes later, from the
            // callback, if the server answers true.
            if (result == System.Windows.MessageBoxResult.Yes)
                UpdatePrice();
            else
                _closeSave = false;

            return false;
        }

        public bool HasChanges()
        {
            // Compares the edited price with the constructor's starting value.
            return ChangeTrackingHelper.HasChanges(OrigPrice, Price);
        }

        #region Commands

        #region UpdateCommand

        public RelayCommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        private bool UpdateCommandCanExecute()
        {
            var price = Price;
            return true;
        }

        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdatePrice();
            }
        }
        #endregion

        #endregion

        #region Public Properties

        public double OrigPrice
        {
            get { return _origprice; }
            set
            {
                if (Equals(value, OrigPrice))
                    return;

                _origprice = value;
                RaisePropertyChanged(() => OrigPrice);
            }
        }

        public double Price
        {
            get { return _price; }
            set
            {
                if (Equals(value, Price))
                    return;

                _price = value;
                RaisePropertyChanged(() => Price);
            }
        }

        public string AnimalName
        {
            get { return _animalName; }
            set
            {
                if (Equals(value, AnimalName))
                    return;

                _animalName = value;
                RaisePropertyChanged(() => AnimalName);
            }
        }

        #endregion

        private void UpdatePrice()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the request, so a second call during the request only shows the wait
            // message.
            IsUpdating = true;

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += UpdateSubscriptionTypeAnimalPrice_wc_DownloadStringCompleted;
            // The price is appended in its default string form. For example, ID 42 and price 12.5
            // give "...?SubscriptionTypeAnimalID=42&price=12.5" under a culture that uses a dot as
            // the decimal separator.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/UpdateSubscriptionTypeAnimalPrice/?SubscriptionTypeAnimalID=" + SubscriptionTypeAnimalID + "&price=" + Price));
        }

        /// <summary>
        /// The server answers with a JSON boolean, and true means the price was stored. A false
        /// answer or a failed request clears the close flag, so a later Update click does not
        /// close the view.
        /// </summary>
        private void UpdateSubscriptionTypeAnimalPrice_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared first, so a failed request does not block later updates.
            IsUpdating = false;

            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= UpdateSubscriptionTypeAnimalPrice_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<bool>(e.Result);

                if (result)
                {
                    if (_closeSave) CloseView(this, EventArgs.Empty);
                }
                else
                {
                    _closeSave = false;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                _closeSave = false;
            }

            wc.Dispose();
        }

        public event EventHandler CloseView;

        #region Dispose
        #region DoDisponse
        /// <summary>
        /// Disposes the update command when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
            }
        }
        #endregion
        #endregion
    }
}
