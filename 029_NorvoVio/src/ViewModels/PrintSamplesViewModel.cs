/*
 * Fetches one lab's sample label data from the web API as soon as the view model is built, and
 * prints it straight away. The constructor flag printTSLabel picks the endpoint. The completion
 * handler stores the deserialized list and calls PrintLabel, which uses the TS label print handler
 * or the general print handler to match the same flag and then raises LabelsPrinted. Nothing is
 * fetched or printed for lab ID 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using DalbeNia.Web.Models;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels

{
    public class PrintSamplesViewModel : ViewModelBase
    {
		/// <summary>
		/// Raised after a print handler's Print returns; it is not raised when the reply is null or
		/// the request fails.
		/// </summary>
		public event EventHandler LabelsPrinted;

		#region Properties
		int _labId;

        /// <summary>
        /// Picks both the endpoint and the print handler class, which keeps the two in step.
        /// </summary>
        bool _printTSLabel;

        ObservableCollection<SampleLabelData> _SampleLabelData;

        public PrintSamplesViewModel(int labId, bool printTSLabel)
        {
            _labId = labId;
            _printTSLabel = printTSLabel;

            // Starts empty so the property is non-null before the asynchronous load replaces it.
            _SampleLabelData = new ObservableCollection<SampleLabelData>();
            LoadSampleLabelData();
        }

        #endregion

        #region Lookups

        public ObservableCollection<SampleLabelData> SampleLabelData
        {
            get
            {
                return _SampleLabelData;
            }
        }

        #endregion

        #region TestSubmission

        public int LabId
        {
            get
            {
                return _labId;
            }
            // Changing LabId after construction does not reload or reprint; the load runs once,
            // from the constructor.
            set
            {
                if (!object.Equals(value, LabId))
                {
                    _labId = value;
                    RaisePropertyChanged(() => LabId);
                }
            }
        }

        private void LoadSampleLabelData()
        {
            // Zero is taken as no lab, so no request is made and neither printing nor
            // LabelsPrinted follows.
            if (_labId == 0)
            {
                return;
            }
            var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_LoadSampleLabelData_DownloadStringCompleted;
            string Url;
            if (_printTSLabel)
            {
                Url = "api/sample/PrintTSLabel/?labId=" + _labId;
            }
            else
            {
                Url = "api/sample/AllSampleLabelData/?labId=" + _labId;
            }
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri(Url));
        }
		private void wc_LoadSampleLabelData_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= wc_LoadSampleLabelData_DownloadStringCompleted;
			if (e.Error == null)
			{
				var results = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<SampleLabelData>>(e.Result);
                // A JSON null reply deserializes to null, which the check below turns into a
                // message instead of a print.
                _SampleLabelData = results;
                if (SampleLabelData != null)
                {
                    PrintLabel();
                }
                else
                {
                    MessageBox.Show("No samples that exist under this TestSubmission");
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
			wc.Dispose();
		}

        /// <summary>
        /// Prints the stored list with the handler class that matches the endpoint used to load it.
        /// </summary>
        private void PrintLabel()
        {
            if (SampleLabelData == null)
            {
                MessageBox.Show("Sample could not be found.");
                return;
            }
            else
            {
                if (_printTSLabel)
                {
                    TSLabelPrintHandler PrintHandler;
                    PrintHandler = new TSLabelPrintHandler(SampleLabelData, true);
                    PrintHandler.Print();
                    LabelsPrinted?.Invoke(this, System.EventArgs.Empty);
                }
                else
                {
                    PrintHandler PrintHandler;
                    PrintHandler = new PrintHandler(SampleLabelData, true, true);
                    PrintHandler.Print();
                    LabelsPrinted?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        #endregion


        /// <summary>
        /// Drops the reference to the label list when disposed explicitly.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (SampleLabelData != null)
                {
                    _SampleLabelData = null;
                }
            }
        }





    }



}
