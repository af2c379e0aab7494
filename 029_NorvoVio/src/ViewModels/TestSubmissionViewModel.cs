/*
 * Backs a staff window that creates, views and edits a lab test submission. It talks to the staff
 * web API with one WebClient per request and copies each JSON reply into bindable properties. A
 * new submission starts with NewTestSubmission, which loads the client; as each selection arrives
 * it cascades into company, service types, animal types, breeds, stock classes, labels and
 * products. An existing submission starts with EditTestSubmission, which loads a read-only summary
 * and its sample list, and switching EditTestSubmissionChecked on fetches the editable record.
 * Edits go into TestSubmission while OrigTestSubmission holds the last server copy, and HasChanges
 * compares the two before any save or close prompt. IsSaving and IsAddingBreed stop overlapping
 * requests, and the Close, TestSubmissionAdded and TestSubmissionResultsSent events tell the host
 * window what happened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using RalreTra.ViewModels;
using NorvoVio.TestSubmissionWindows;
using DalbeNia.Web.Models;
using System.Net;
using NorvoVio.Models;
using AnimalType = NorvoVio.Models.AnimalType;
using ServiceTypeLookup = NorvoVio.Models.ServiceTypeLookup;
using TestSubmission = NorvoVio.Models.TestSubmission;
using Newtonsoft.Json;
using RalreTra.Shared;
using RalreTra;
using ObvoTia.Helpers;
using System.Web;
using NorvoVio.ClientWindows;
using RalreTra.Models;
using RalreTra.Controls;
using NorvoVio.Helpers;

namespace NorvoVio.ViewModels
{
   public class TestSubmissionViewModel : ViewModelBase
   {
      /// <summary>
      /// Lab id of the submission being edited. Only EditTestSubmission sets it, so it stays 0 for
      /// a new submission. It builds the URLs for uncomplete, completion, markup, unwanted, wanted,
      /// invoice and sample-list requests, and for the edit-mode fetch in
      /// EditTestSubmissionChecked.
      /// </summary>
      int _labId;
      bool _IsSaving;
      RelayCommand _AddRejectedReasonWindowCommand;
      RelayCommand _UncompleteSubmissionCommand;
      /// <summary>
      /// Stops UncompleteSubmissionExecute from sending a second request while one is outstanding.
      /// The completion handler clears it first, whether the call failed or not, so an error still
      /// allows a retry.
      /// </summary>
      bool isUncompleteInProgress;
      RelayCommand _RefreshSamplesListCommand;
      RelayCommand _CloseCommand;
      RelayCommand _PrintLabelCommand;
      RelayCommand _PrintTSLabelCommand;
      RelayCommand _SaveCommand;
      RelayCommand _CompleteBSRSubmissionCommand;
      RelayCommand _ReadyForMarkupCommand;
      RelayCommand _SelectedSampleUnwantedCommand;
      RelayCommand _UnwantedCommand;
      /// <summary>
      /// Set by CloseSave before it checks for changes. Both save callbacks reset it to false at
      /// their end, on success and on error.
      /// </summary>
      public bool _closeSave;
      RelayCommand _UpdateCommand;
      RelayCommand _InvoicedCommand;
      RelayCommand _EmailCommand;
      RelayCommand _ViewRecommendationCommand;
      RelayCommand _ViewRepDetailsCommand;
      RelayCommand _EditTestSubmissionCommand;
      bool _editTestSubmissionChecked;
      Client _Client;
      int _clientID;
      string _clientEmail;
      CompanyLookup _selectedCompany;
      IEnumerable<CompanyLookup> _companies;
      Representative _representative;
      AnimalTypeCollection _AnimalTypes;
      AnimalType _SelectedAnimalType;
      ObservableCollection<Label> _Labels;
      IEnumerable<ProductLookup> _products;
      ProductLookup _selectedProduct;

      IEnumerable<ServiceTypeLookup> _ServiceTypes;
      ServiceTypeLookup _SelectedServiceType;

      string _breedName;
      ObservableCollection<BreedLookup> _breeds;
      BreedLookup _selectedBreed;

      IEnumerable<StockClassLookup> _stockClasses;
      StockClassLookup _selectedStockClass;

      /// <summary>
      /// Server summary of an existing submission, loaded by LoadTestSubmissionReadOnly. It stays
      /// null for a new submission, and most Show*, Is* and Has* flags below treat null as false.
      /// </summary>
      TestSubmissionReadOnly _testSubmissionReadOnly;
      TestSubmissionCollection _testSubmissions;
      /// <summary>
      /// Baseline copy from the last server reply. HasChanges compares it against the working copy,
      /// so it must be replaced whenever a fresh reply is accepted.
      /// </summary>
      TestSubmission _origTestSubmission;
      /// <summary>
      /// Working copy bound to the edit fields. The Selected* setters write their ids into it, and
      /// the loaders read those ids to build their request URLs.
      /// </summary>
      TestSubmission _testSubmission;
      TestSubmission _selectedTestSubmission;
      AnimalType _animalType;
      Product _product;
      Breed _breed;
      StockClass _stockClass;
      ObservableCollection<PropertyInformation> _properties;
      PropertyInformation _selectedProperty;
      /// <summary>
      /// These clients are kept in fields so that a newer load can cancel one still running. Their
      /// completion handlers skip cancelled replies. wcClient carries the company request.
      /// </summary>
      WebClient wcLabels;
      WebClient wcProducts;
      WebClient wcBreeds;
      WebClient wcAnimalType;
      WebClient wcClient;
      RelayCommand _addBreedCommand;
      bool _IsAddingBreed;
      RelayCommand _AddDrenchSmartSampleWindowCommand;
      RelayCommand _AddBSRSampleWindowCommand;
      RelayCommand _ViewDrenchSmartSampleWindowCommand;
      RelayCommand _AddSampleWindowCommand;
      RelayCommand _EditSampleWindowCommand;
      /// <summary>
      /// Read-only sample rows for the current lab id. Many button flags and IsInvoiced are derived
      /// from it, and null means not yet loaded.
      /// </summary>
      SamplesReadOnlyListCollection _testSubmissionSamples;
      SamplesReadOnlyList _selectedSample;
      string _SampleScan;

      #region Constructor
      /// <summary>
      /// Only wires up the commands. No data is loaded until NewTestSubmission or
      /// EditTestSubmission is called.
      /// </summary>
      public TestSubmissionViewModel() : base()
      {
         SetupCommands();
      }

      /// <summary>
      /// Setsup a new test submission with the client
      /// when the user has pressed new
      /// </summary>
      /// <param name="clientId"></param>
      public void NewTestSubmission(int clientId)
      {
         // Both copies start blank, so the change-tracking baseline for a new submission is an
         // empty submission.
         OrigTestSubmission = new TestSubmission();
         TestSubmission = new TestSubmission();
         // ClientID must be set before LoadClient, because LoadClient sends its request only for a
         // positive TestSubmission.ClientID.
         TestSubmission.ClientID = clientId;

         // The client reply then starts the company, rep, properties and products loads. The
         // company selection in turn drives service types, animal types and the rest of the
         // cascade.
         LoadClient();
      }

      /// <summary>
      /// Opens an existing submission in read-only mode. Nothing editable is fetched until
      /// EditTestSubmissionChecked becomes true.
      /// </summary>
      public void EditTestSubmission(int labId)
      {
         _labId = labId;
         // This writes the backing field, not the property, so the setter's LoadTestSubmission
         // fetch is not triggered and no change notification is raised.
         _editTestSubmissionChecked = false;

         // The two requests run independently and may finish in either order. The summary drives
         // the flags and labels, and the samples fill the grid.
         LoadTestSubmissionReadOnly(labId);
         LoadReadOnlySamples();
      }
      #endregion

      #region Setup

      /// <summary>
      /// Each command is created once here and held for the life of the view model. DoDispose later
      /// disposes the ones it lists.
      /// </summary>
      private void SetupCommands()
      {
         AddSampleWindowCommand = new RelayCommand(AddSampleWindowCommandExecute);
         AddDrenchSmartSampleWindowCommand = new RelayCommand(AddDrenchSmartSampleWindowCommandExecute);
         AddBSRSampleWindowCommand = new RelayCommand(AddBSRSampleWindowCommandExecute);

         ViewDrenchSmartSampleWindowCommand = new RelayCommand(ViewDrenchSmartSampleWindowCommandExecute);

         AddBreedCommand = new RelayCommand(AddBreedCommandExecute);
         EditSampleWindowCommand = new RelayCommand(EditSampleWindowCommandExecute);

         UpdateCommand = new RelayCommand(UpdateCommandExecute);
         SaveCommand = new RelayCommand(SaveCommandExecute);
         ReadyForMarkupCommand = new RelayCommand(ReadyForMarkupCommandExecute);

         SelectedSampleUnwantedCommand = new RelayCommand(SelectedSampleUnwantedCommandExecute);
         UnwantedCommand = new RelayCommand(UnwantedCommandExecute);

         CompleteBSRSubmissionCommand = new RelayCommand(CompleteBSRSubmissionCommandExecute);

         PrintLabelCommand = new RelayCommand(PrintLabelCommandExecute);
         PrintTSLabelCommand = new RelayCommand(PrintTSLabelCommandExecute);

         EmailCommand = new RelayCommand(EmailCommandExecute);
         InvoicedCommand = new RelayCommand(InvoicedCommandExecute);

         AddRejectedReasonWindowCommand = new RelayCommand(AddRejectedReasonWindowCommandExecute);
         ViewRecommendationCommand = new RelayCommand(ViewRecommendationCommandExecute);
         ViewRepDetailsCommand = new RelayCommand(ViewRepDetailsCommandExecute);

         EditTestSubmissionCommand = new RelayCommand(EditTestSubmissionCommandExecute);

         CloseCommand = new RelayCommand(CloseCommandExecute);
         RefreshSamplesListCommand = new RelayCommand(RefreshSamplesListCommandExecute);

         UncompleteSubmissionCommand = new RelayCommand(UncompleteSubmissionExecute);

         // FindSampleCommand is built through the base class's SetupCommand helper with a property
         // selector, rather than by assigning a new RelayCommand.
         SetupCommand(() => FindSampleCommand, FindSampleCommandExecute);
      }
      #endregion

      #region Properties
      /// <summary>
      /// True from the moment an add or update request is sent until its callback finishes.
      /// SaveTestSubmission, UpdateTestSubmission and CloseSave refuse to start while it is set.
      /// Change notification is raised only when the value actually changes.
      /// </summary>
      public bool IsSaving
      {
         get { return _IsSaving; }
         set
         {
            if (value != IsSaving)
            {
               _IsSaving = value;
               RaisePropertyChanged(() => IsSaving);
            }
         }
      }

      /// <summary>
      /// Can be used to add rejected notice to sample
      /// </summary>
      public RelayCommand AddRejectedReasonWindowCommand
      {
         get { return _AddRejectedReasonWindowCommand; }
         set
         {
            _AddRejectedReasonWindowCommand = value;
            RaisePropertyChanged(() => AddRejectedReasonWindowCommand);
         }
      }

      /// <summary>
      /// Command assigned to AddRejectedReasonWindowCommandCanExecute
      /// </summary>
      /// <returns></returns>
      private bool AddRejectedReasonWindowCommandCanExecute()
      {
         // determine if command can be executed
         return true;
      }

      /// <summary>
      /// Available to open the add reject reason window
      /// </summary>
      private void AddRejectedReasonWindowCommandExecute()
      {
         // The sample list must already be loaded. An empty list stops here with a message, so the
         // reject window opens only when there is at least one sample.
         if (TestSubmissionSamples.Count < 1)
         {
            MessageBox.Show("There are no samples to reject");
            return;
         }
         AddRejectedReasonWindow();
      }

      /// <summary>
      /// Add reject reason to all samples
      /// </summary>
      private void AddRejectedReasonWindow()
      {
         // RejectAll is given the lab id before the modal dialog is shown.
         AddRejectedReasonWindow window = new AddRejectedReasonWindow();
         window.RejectAll(_labId);
         window.ShowDialog();

         // After the dialog closes, Close is raised whatever the dialog's outcome, so the host
         // closes this submission too.
         if (Close != null)
         {
            Close(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Remove COMPLETED status and Invoiced
      /// </summary>
      public RelayCommand UncompleteSubmissionCommand
      {
         get { return _UncompleteSubmissionCommand; }
         set
         {
            if (value != _UncompleteSubmissionCommand)
            {
               _UncompleteSubmissionCommand = value;
               RaisePropertyChanged(() => UncompleteSubmissionCommand);
            }
         }
      }

      /// <summary>
      /// Remove COMPLETED status and Invoiced
      /// </summary>
      private void UncompleteSubmissionExecute()
      {
         // A second press while the request is pending is ignored silently.
         if (isUncompleteInProgress)
            return;


         isUncompleteInProgress = true;
         // The handler variable is declared null first so the lambda can refer to itself and
         // unsubscribe when the request completes.
         var wc = WebFactory.ReturnWebClient();
         DownloadStringCompletedEventHandler eventListener = null;
         eventListener = (sender, e) =>
         {
            // The flag is reset before the reply is examined, so both error and success paths
            // allow another attempt.
            isUncompleteInProgress = false;
            // The using block disposes the client after the handler has run, whatever branch it
            // takes.
            using (var wco = (WebClient)sender)
            {
               wco.DownloadStringCompleted -= eventListener;

               if (e.Error == null)
               {
                  // The reply is the updated submission. Only when it has no validation errors is
                  // the baseline replaced.
                  TestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);
                  if (!TestSubmission.HasErrors)
                  {
                     // A second deserialization of the same text gives a separate object, so later
                     // edits to TestSubmission do not change the baseline that HasChanges compares
                     // against.
                     OrigTestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);

                     ReloadTestSubmissionReadOnly();
                  }
                  else
                     MessageBox.Show("Some errors exist");
               }
               else
                  WebErrorHelper.ProcessWebError(e.Error);
            }
         };
         wc.DownloadStringCompleted += eventListener;
         // A GET request keyed by the current lab id. Its JSON body is handled by the handler
         // above.
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/UncompleteSubmission/?labId=" + _labId.ToString()));
      }


      public RelayCommand RefreshSamplesListCommand
      {
         get { return _RefreshSamplesListCommand; }
         set
         {
            _RefreshSamplesListCommand = value;
            RaisePropertyChanged(() => RefreshSamplesListCommand);
         }
      }

      private bool RefreshSamplesListCommandCanExecute()
      {
         return true;
      }

      /// <summary>
      /// Reloads the summary, which also leaves edit mode through ReloadTestSubmissionReadOnly, and
      /// reloads the sample list. The unwanted-sample callback reuses it after the server accepts
      /// the change.
      /// </summary>
      private void RefreshSamplesListCommandExecute()
      {
         if (RefreshSamplesListCommandCanExecute())
         {
            ReloadTestSubmissionReadOnly();
            LoadReadOnlySamples();
         }
      }

      public event EventHandler RefreshSamplesList;
      public RelayCommand FindSampleCommand { get; set; }

      private void FindSampleCommandExecute()
      {
         var scanText = SampleScan;

         // An empty scan, or samples not yet loaded, returns here and leaves the scan text in
         // place.
         if (string.IsNullOrWhiteSpace(scanText) || TestSubmissionSamples == null)
            return;


         if (scanText.StartsWith("@S", StringComparison.OrdinalIgnoreCase))
         {
            // Strips the two prefix characters. A bare "@S" leaves an empty string, which fails
            // TryParse.
            scanText = scanText.Substring(2);
            int sampleId = 0;
            // TryParse's default integer style allows surrounding whitespace and a sign, so "@S
            // 42" also finds sample 42.
            if (int.TryParse(scanText, out sampleId))
            {
               var samples = TestSubmissionSamples.Where(v => v.SampleID == sampleId);
               if(samples.Any())
               {
                  SelectedSample = samples.First();
                  // The edit command opens a modal window and, once it closes, reloads the summary
                  // and the samples.
                  EditSampleWindowCommandExecute();
               }
            }
         }
         else
         {
            var samples = TestSubmissionSamples.Where(v => string.Equals(v.SampleName, scanText, StringComparison.OrdinalIgnoreCase));
            if (samples.Any())
            {
               SelectedSample = samples.First();
               EditSampleWindowCommandExecute();
            }
         }

         // Every scan that passes the guard ends here, matched or not, so the next scan starts
         // with an empty box.
         SampleScan = null;
      }

      public RelayCommand CloseCommand
      {
         get { return _CloseCommand; }
         set
         {
            _CloseCommand = value;
            RaisePropertyChanged(() => CloseCommand);
         }
      }

      private bool CloseCommandCanExecute()
      {
         return true;
      }

      private void CloseCommandExecute()
      {
         if (CloseCommandCanExecute())
         {
            if (Close != null) Close(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Raised to ask the host window to close. CloseCommand, the reject-all window and a
      /// successful Unwanted change all raise it.
      /// </summary>
      public event EventHandler Close;

      /// <summary>
      /// Command to print labels for test submission
      /// </summary>
      public RelayCommand PrintLabelCommand
      {
         get { return _PrintLabelCommand; }
         set
         {
            _PrintLabelCommand = value;
            RaisePropertyChanged(() => PrintLabelCommand);
         }
      }

      private bool PrintLabelCommandCanExecute()
      {
         // Printing needs the summary, because the lab id is read from it rather than from _labId.
         return TestSubmissionReadOnly != null;
      }

      private void PrintLabelCommandExecute()
      {
         if (PrintLabelCommandCanExecute())
         {
            // Edit mode may hold unsaved changes, so printing is refused until the submission is
            // saved.
            if (EditTestSubmissionChecked)
            {
               MessageBox.Show("Please save submission first.");
               return;
            }

            // The view model is constructed and discarded, so whatever it does happens inside its
            // constructor. The flag is false here and true in PrintTSLabelCommandExecute, which is
            // the only difference between the two commands.
            new PrintSamplesViewModel(TestSubmissionReadOnly.LabID, false);
         }
      }

      public RelayCommand PrintTSLabelCommand
      {
         get { return _PrintTSLabelCommand; }
         set
         {
            _PrintTSLabelCommand = value;
            RaisePropertyChanged(() => PrintTSLabelCommand);
         }
      }

      private bool PrintTSLabelCommandCanExecute()
      {
         return TestSubmissionReadOnly != null;
      }

      private void PrintTSLabelCommandExecute()
      {
         if (PrintTSLabelCommandCanExecute())
         {
            if (EditTestSubmissionChecked)
            {
               MessageBox.Show("Please save submission first.");
               return;
            }

            new PrintSamplesViewModel(TestSubmissionReadOnly.LabID, true);
         }
      }

      public RelayCommand SaveCommand
      {
         get { return _SaveCommand; }
         set
         {
            if (!Equals(value, SaveCommand))
            {
               _SaveCommand = value;
               RaisePropertyChanged(() => SaveCommand);
            }
         }
      }

      /// <summary>
      /// Posts only when HasChanges finds a difference from OrigTestSubmission. It always goes
      /// through SaveTestSubmission, which adds a new record; existing submissions are updated
      /// through UpdateCommand or CloseSave.
      /// </summary>
      private void SaveCommandExecute()
      {
         if (HasChanges())
         {
            SaveTestSubmission();
         }
         else
            ShowMessage("Please enter test information.");
      }

      /// <summary>
      /// Complete BSR Sub
      /// </summary>
      public RelayCommand CompleteBSRSubmissionCommand
      {
         get { return _CompleteBSRSubmissionCommand; }
         set
         {
            if (!Equals(value, CompleteBSRSubmissionCommand))
            {
               _CompleteBSRSubmissionCommand = value;
               RaisePropertyChanged(() => CompleteBSRSubmissionCommand);
            }
         }
      }

      private void CompleteBSRSubmissionCommandExecute()
      {
         CompleteBSRTestSubmission();
      }

      /// <summary>
      /// Complete BSR Sub
      /// </summary>
      private void CompleteBSRTestSubmission()
      {
         // A GET keyed by _labId. The reply is the completed submission, which the handler below
         // applies.
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += completeSubmission_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/completeBSRTestSubmission/?labId=" + _labId.ToString()));
      }

      /// <summary>
      /// Detaches itself and always disposes the client. Cancelled replies are skipped.
      /// </summary>
      void completeSubmission_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= completeSubmission_wc_DownloadStringCompleted;

         // On success both copies are replaced from the same reply, and the summary is reloaded so
         // the BSR button flags and IsComplete are recomputed before the confirmation appears.
         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               TestSubmission = JsonConvert.DeserializeObject<TestSubmission>(e.Result);

               OrigTestSubmission = JsonConvert.DeserializeObject<TestSubmission>(e.Result);

               LoadTestSubmissionReadOnly(_labId);
               MessageBox.Show("BSR Submission has been completed");
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      public RelayCommand ReadyForMarkupCommand
      {
         get { return _ReadyForMarkupCommand; }
         set
         {
            if (!Equals(value, ReadyForMarkupCommand))
            {
               _ReadyForMarkupCommand = value;
               RaisePropertyChanged(() => ReadyForMarkupCommand);
            }
         }
      }

      private void ReadyForMarkupCommandExecute()
      {
         ReadyForMarkup();
      }

      /// <summary>
      /// Turns on edit mode first. Through the EditTestSubmissionChecked setter this starts
      /// fetching the editable record, while the ready-for-markup request runs alongside it. Both
      /// replies assign TestSubmission, and whichever arrives last is the one kept.
      /// </summary>
      private void ReadyForMarkup()
      {
         EditTestSubmissionChecked = true;

         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += readyformarkup_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/readyformarkup/?labId=" + _labId.ToString()));
      }

      void readyformarkup_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= readyformarkup_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               // Only the working copy is replaced. OrigTestSubmission keeps the value set by the
               // edit-mode fetch.
               TestSubmission = JsonConvert.DeserializeObject<TestSubmission>(e.Result);

               LoadTestSubmissionReadOnly(_labId);
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      public RelayCommand SelectedSampleUnwantedCommand
      {
         get { return _SelectedSampleUnwantedCommand; }
         set
         {
            if (!Equals(value, SelectedSampleUnwantedCommand))
            {
               _SelectedSampleUnwantedCommand = value;
               RaisePropertyChanged(() => SelectedSampleUnwantedCommand);
            }
         }
      }

      /// <summary>
      /// A selected sample is required, and the user must confirm with Yes before any request is
      /// sent.
      /// </summary>
      private void SelectedSampleUnwantedCommandExecute()
      {
         if (SelectedSample != null)
         {
            if (MessageBox.Show("Are you sure the selected sample is Unwanted?", "Selected Sample Unwanted Confirmation",
                   MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
               SelectedSampleUnwanted();
            }
         }
         else
            MessageBox.Show("The unwanted sample must be selected");
      }

      /// <summary>
      /// Mark sample as unwanted
      /// </summary>
      private void SelectedSampleUnwanted()
      {
         if (SelectedSample == null)
         {
            MessageBox.Show("The unwanted sample must be selected");
            return;
         }

         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += SelectedSampleUnwanted_wc_DownloadStringCompleted;
         // This request is keyed by the selected sample's SampleID, not by the lab id.
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/SampleUnwanted/?sampleId=" + SelectedSample.SampleID.ToString()));
      }

      void SelectedSampleUnwanted_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= SelectedSampleUnwanted_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               MessageBox.Show("Selected Sample marked as Unwanted.");
               RefreshSamplesListCommandExecute();
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Mark test submission as unwanted
      /// </summary>
      public RelayCommand UnwantedCommand
      {
         get { return _UnwantedCommand; }
         set
         {
            if (!Equals(value, UnwantedCommand))
            {
               _UnwantedCommand = value;
               RaisePropertyChanged(() => UnwantedCommand);
            }
         }
      }

      /// <summary>
      /// The prompt and the request both flip the current flag: an Unwanted submission is offered
      /// Wanted, and the other way round. The summary must be loaded, because its Unwanted flag is
      /// read before asking.
      /// </summary>
      private void UnwantedCommandExecute()
      {
         if (MessageBox.Show(string.Format("Are you sure this submission is {0}?", TestSubmissionReadOnly.Unwanted ? "Wanted" : "Unwanted"), "Unwanted Status Change Confirmation",
            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
         {
            if (TestSubmissionReadOnly.Unwanted)
               Wanted();
            else
               Unwanted();
         }
      }


      /// <summary>
      /// Mark test submission as unwanted
      /// </summary>
      private void Unwanted()
      {
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += Unwanted_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/Unwanted/?labId=" + _labId.ToString()));
      }

      void Unwanted_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= Unwanted_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               // The local flag is set to match the server, and then the host is asked to close
               // through Close. Unlike the Wanted path, no change notification is raised here.
               TestSubmissionReadOnly.Unwanted = true;
               MessageBox.Show("Test Submission marked as Unwanted.");

               if (Close != null)
               {
                  Close(this, EventArgs.Empty);
               }
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Mark test submission as wanted
      /// </summary>
      private void Wanted()
      {
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += Wanted_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/Wanted/?labId=" + _labId.ToString()));
      }

      void Wanted_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= Wanted_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               TestSubmissionReadOnly.Unwanted = false;
               // Changing a field on the existing summary object does not notify by itself, so the
               // property is raised explicitly to refresh bindings that go through it.
               RaisePropertyChanged(() => TestSubmissionReadOnly);
               MessageBox.Show("Test Submission marked as Wanted.");
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Answers whether the window may close now. It returns false while a save is running, and
      /// true when nothing changed or the user answers No. After Yes it starts an add or update and
      /// returns false, so the window stays open while the asynchronous save runs; any other answer
      /// also returns false.
      /// </summary>
      public bool CloseSave()
      {
         if (IsSaving)
         {
            MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
            return false;
         }

         // Set before the no-changes check, so it is also true when the window closes without
         // changes.
         _closeSave = true;

         if (!HasChanges())
            return true;

         var ret = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
         if (ret == MessageBoxResult.No)
            return true;
         else if (ret == MessageBoxResult.Yes)
         {
            // A LabID of 0 or less means the submission has never been saved, so it is added
            // rather than updated.
            if (TestSubmission.LabID <= 0)
            {
               SaveTestSubmission();
            }
            else
            {
               // UpdateTestSubmission posts only in edit mode with changes. Otherwise it just
               // reloads the summary, so this branch can end without sending the edits.
               UpdateTestSubmission();
            }
         }

         return false;
      }

      /// <summary>
      /// Delegates to ChangeTrackingHelper, with the baseline first and the working copy second.
      /// </summary>
      public bool HasChanges()
      {
         return ChangeTrackingHelper.HasChanges(OrigTestSubmission, TestSubmission);
      }

      public RelayCommand UpdateCommand
      {
         get { return _UpdateCommand; }
         set
         {
            if (!Equals(value, UpdateCommand))
            {
               _UpdateCommand = value;
               RaisePropertyChanged(() => UpdateCommand);
            }
         }
      }

      private void UpdateCommandExecute()
      {
         UpdateTestSubmission();
      }

      /// <summary>
      /// Leaves edit mode first; the setter fetches only when switched on, so switching off
      /// triggers no load. The summary is then refetched by its own LabID, so
      /// TestSubmissionReadOnly must already be loaded.
      /// </summary>
      private void ReloadTestSubmissionReadOnly()
      {
         EditTestSubmissionChecked = false;
         LoadTestSubmissionReadOnly(TestSubmissionReadOnly.LabID);
      }

      /// <summary>
      /// Marks the test submission samples as invoiced
      /// </summary>
      public RelayCommand InvoicedCommand
      {
         get { return _InvoicedCommand; }
         set
         {
            if (!Equals(value, InvoicedCommand))
            {
               _InvoicedCommand = value;
               RaisePropertyChanged(() => InvoicedCommand);
            }
         }
      }

      private void InvoicedCommandExecute()
      {
         // Only a completed submission can be invoiced. Yes sends the request, No returns, and any
         // other answer does nothing.
         if (TestSubmissionReadOnly != null && TestSubmissionReadOnly.Date_Completed.HasValue)
         {
            var res = ConfirmationPromptWindow.Show("Invoice Confirmation", "Mark samples as invoiced?");
            if (res == MessageBoxResult.No)
               return;
            else if (res == MessageBoxResult.Yes)
            {
               InvoiceSent();
            }
         }
         else
            MessageBox.Show("This Test Submission is still in progress.", "Invoice cannot be sent while in progress");
      }

      /// <summary>
      /// Send the email to clients if required done on add window
      /// </summary>
      public RelayCommand EmailCommand
      {
         get { return _EmailCommand; }
         set
         {
            if (!Equals(value, EmailCommand))
            {
               _EmailCommand = value;
               RaisePropertyChanged(() => EmailCommand);
            }
         }
      }

      private void EmailCommandExecute()
      {
         // Results can be emailed only after completion. The email window is modal and gets the
         // lab id from the summary.
         if (TestSubmissionReadOnly != null && TestSubmissionReadOnly.Date_Completed.HasValue)
         {
            var wnd = new EmailResultsWindow(TestSubmissionReadOnly.LabID);
            wnd.ShowDialog();

            // Raised once the modal window closes, whatever happened inside it.
            if (TestSubmissionResultsSent != null)
            {
               TestSubmissionResultsSent(this, EventArgs.Empty);
            }
         }
         else
            MessageBox.Show("This Test Submission is still in progress.", "Results cannot be sent while in progress");
      }

      public event EventHandler TestSubmissionResultsSent;

      public RelayCommand ViewRecommendationCommand
      {
         get { return _ViewRecommendationCommand; }
         set
         {
            if (!Equals(value, ViewRecommendationCommand))
            {
               _ViewRecommendationCommand = value;
               RaisePropertyChanged(() => ViewRecommendationCommand);
            }
         }
      }

      private void ViewRecommendationCommandExecute()
      {
         if (SelectedSample != null)
         {
            var recommendationsWindow = new RecommendationsWindow();
            recommendationsWindow.LoadSampleRecommendations(SelectedSample.SampleID);
            recommendationsWindow.ShowDialog();
         }
         else
            MessageBox.Show("To view a samples descion support, please select a sample");
      }

      public RelayCommand ViewRepDetailsCommand
      {
         get { return _ViewRepDetailsCommand; }
         set
         {
            if (!Equals(value, ViewRepDetailsCommand))
            {
               _ViewRepDetailsCommand = value;
               RaisePropertyChanged(() => ViewRepDetailsCommand);
            }
         }
      }

      private void ViewRepDetailsCommandExecute()
      {
         // With no summary a message is shown. With a summary but no RepID nothing happens at all.
         if (TestSubmissionReadOnly != null)
         {
            if (TestSubmissionReadOnly.RepID.HasValue)
            {
               var view = new ViewRepresentativeWindow(TestSubmissionReadOnly.RepID.Value);
               view.ShowDialog();
            }
         }
         else
         {
            MessageBox.Show("Rep details are not available");
         }
      }


      /// <summary>
      /// Edits submission details as the staff 
      /// they want to mark the start the btn appears on the samples
      /// when they are in progress
      /// </summary>
      public RelayCommand EditTestSubmissionCommand
      {
         get { return _EditTestSubmissionCommand; }
         set
         {
            if (!Equals(value, EditTestSubmissionCommand))
            {
               _EditTestSubmissionCommand = value;
               RaisePropertyChanged(() => EditTestSubmissionCommand);
            }
         }
      }

      /// <summary>
      /// Only flips the flag; the setter fetches the editable submission when it turns on.
      /// </summary>
      private void EditTestSubmissionCommandExecute()
      {
         EditTestSubmissionChecked = true;
      }

      /// <summary>
      /// Updates the tst submission when required
      /// when the user presses the save button 
      /// </summary>
      private void UpdateTestSubmission()
      {
         UpdateTestSubmission(null);
      }


      /// <summary>
      /// Posts the working copy only in edit mode with a non-null submission and changes. The
      /// continuation travels as the request's user state and runs after a clean reply. Otherwise
      /// the summary is reloaded and the continuation runs at once. For example, with no edits
      /// pending ShowAddSampleWindow opens immediately; with edits pending it opens only after the
      /// server accepts them.
      /// </summary>
      private void UpdateTestSubmission(Action continuation)
      {
         // A blocked call shows its message and drops the continuation, so the window that the
         // caller wanted to open is not opened.
         if (IsAddingBreed)
         {
            MessageBox.Show("Adding Breed in progress. " + Environment.NewLine + "Please wait.");
            return;
         }

         if (IsSaving)
         {
            MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
            return;
         }

         if (EditTestSubmissionChecked && TestSubmission != null && HasChanges())
         {
            IsSaving = true;

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += UpdateTestSubmission_wc_uploadStringCompleted;
            // This overload takes the HTTP method and a user token, which is how the continuation
            // reaches the completion handler.
            wc.UploadStringAsync(WebFactory.BuildUri("api/staffsubmission/updateTestSubmission/"), "POST", JsonConvert.SerializeObject(TestSubmission), continuation);
         }
         else
         {
            // The reload is asynchronous, so the continuation runs before the new summary arrives
            // and still sees the current one.
            ReloadTestSubmissionReadOnly();

            if (continuation != null)
               continuation();
         }
      }

      /// <summary>
      /// Replaces the working copy from the reply. A clean reply also replaces the baseline,
      /// reloads the summary, and then runs the continuation or, when there is none, raises
      /// TestSubmissionAdded. A reply with HasErrors replaces only the working copy and shows
      /// nothing, so HasChanges still reports the edits and the continuation is dropped. IsSaving
      /// and _closeSave are cleared at the end on every path.
      /// </summary>
      void UpdateTestSubmission_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.UploadStringCompleted -= UpdateTestSubmission_wc_uploadStringCompleted;

         if (e.Error == null)
         {
            TestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);

            if (!TestSubmission.HasErrors)
            {
               OrigTestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);
               MessageBox.Show("Test Submission Updated.");

               ReloadTestSubmissionReadOnly();
               var continuation = e.UserState as Action;

               if(continuation != null)
               {
                  continuation();
               }
               else if (TestSubmissionAdded != null)
               {
                  // IsSaving is cleared before the event is raised, so a handler that calls
                  // CloseSave is not refused as save-in-progress.
                  IsSaving = false;
                  TestSubmissionAdded(this, EventArgs.Empty);
               }
            }
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
         IsSaving = false;
         _closeSave = false;
      }


      /// <summary>
      /// Saves the test submission to the database
      /// </summary>
      private void SaveTestSubmission()
      {
         // Always posts to addTestSubmission, so this path is for submissions without a lab id;
         // CloseSave sends existing ones to UpdateTestSubmission instead. The blocking messages go
         // through ShowMessage so a subclass can redirect them.
         if (IsAddingBreed)
         {
            ShowMessage("Adding Breed in progress. " + Environment.NewLine + "Please wait.");
            return;
         }

         if (IsSaving)
         {
            ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
            return;
         }

         IsSaving = true;

         var wc = WebFactory.ReturnWebClient();
         wc.UploadStringCompleted += tsadd_wc_uploadStringCompleted;
         // The two-argument UploadStringAsync overload sends a POST with the serialized working
         // copy.
         wc.UploadStringAsync(WebFactory.BuildUri("api/staffsubmission/addTestSubmission/"), JsonConvert.SerializeObject(TestSubmission));
      }

      void tsadd_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.UploadStringCompleted -= tsadd_wc_uploadStringCompleted;

         if (e.Error == null)
         {
            // The reply is null-checked before HasErrors is read, and a null or errored reply
            // shows the same message.
            TestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);

            if (TestSubmission != null && !TestSubmission.HasErrors)
            {
               OrigTestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);

               // Both steps run only when a TestSubmissionAdded handler is attached, so without a
               // subscriber the edit window is not opened.
               if (TestSubmissionAdded != null)
               {
                  IsSaving = false;
                  TestSubmissionAdded(this, EventArgs.Empty);
                  // ShowDialog blocks this callback until the edit window closes, so the client
                  // disposal and flag resets below wait for it.
                  OpenTestSubmission();
               }
            }
            else
               ShowMessage("Some errors exist");
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }


         wc.Dispose();
         IsSaving = false;
         _closeSave = false;
      }

      public event EventHandler TestSubmissionAdded;

      /// <summary>
      /// Opens the test submission
      /// </summary>
      protected virtual void OpenTestSubmission()
      {
         // Opens the edit window modally for the LabID the server just assigned. Subclasses can
         // override it to avoid creating a window.
         var wnd = new EditTestWindow(TestSubmission.LabID);
         wnd.ShowDialog();
      }

      // Kept apart so the submission's commands run (e.g. under test) where the window types
      // cannot be loaded.
      protected virtual void ShowMessage(string message)
      {
         MessageBox.Show(message);
      }

      /// <summary>
      /// Used to determine if the user has 
      /// opend the test edit
      /// </summary>
      public bool EditTestSubmissionChecked
      {
         // Switching to true fetches the editable record for _labId, and that reply then reloads
         // the client and its lookups. Switching to false fetches nothing. While it is true, the
         // sample and print commands refuse to run, and it is the only state in which
         // UpdateTestSubmission posts.
         get { return _editTestSubmissionChecked; }
         set
         {
            if (value != EditTestSubmissionChecked)
            {
               _editTestSubmissionChecked = value;
               RaisePropertyChanged(() => EditTestSubmissionChecked);

               if (value)
               {
                  LoadTestSubmission(_labId);
               }
            }
         }
      }

      /// <summary>
      /// Determines if the submission is in progress
      /// if not it will be editable
      /// </summary>
      public bool HasStarted
      {
         // With no summary loaded, as for a new submission, this reports true. The loaders then
         // read ids from TestSubmission, which the Selected* setters have already filled.
         get
         {
            if (TestSubmissionReadOnly != null)
               return TestSubmissionReadOnly.Date_Started.HasValue;
            return true;
         }
      }

      public DalbeNia.Web.Models.StaffInformation StaffUser
      {
         get { return WebFactory.Staff; }
      }

      /// <summary>
      /// ShowFieldsForNew depends only on Client, so it is raised here as well.
      /// </summary>
      public Client Client
      {
         get { return _Client; }
         set
         {
            if (!Equals(value, Client))
            {
               _Client = value;
               RaisePropertyChanged(() => Client);
               RaisePropertyChanged(() => ShowFieldsForNew);
            }
         }
      }

      public int ClientID
      {
         get { return _clientID; }
         set
         {
            if (value != ClientID)
            {
               _clientID = value;
               RaisePropertyChanged(() => ClientID);
            }
         }
      }

      public string ClientEmail
      {
         get { return _clientEmail; }
         set
         {
            if (!string.Equals(value, ClientEmail))
            {
               _clientEmail = value;
               RaisePropertyChanged(() => ClientEmail);
            }
         }
      }

      /// <summary>
      /// CompanyID is written into TestSubmission before the reloads, because products and services
      /// read it from there. Setting null leaves the id unchanged but still reloads service types,
      /// rep and products. A non-null value needs TestSubmission loaded.
      /// </summary>
      public CompanyLookup SelectedCompany
      {
         get
         {
            return _selectedCompany;
         }
         set
         {
            if (!Equals(value, SelectedCompany))
            {
               _selectedCompany = value;

               if (value != null)
                  TestSubmission.CompanyID = value.CompanyID;

               RaisePropertyChanged(() => SelectedCompany);

               LoadServiceTypes();
               LoadRep();
               LoadProducts();
            }
         }
      }

      public IEnumerable<CompanyLookup> Companies
      {
         get { return _companies; }
         set
         {
            if (!Equals(value, Companies))
            {
               _companies = value;
               RaisePropertyChanged(() => Companies);
            }
         }
      }

      public Representative Representative
      {
         get { return _representative; }
         set
         {
            if (!Equals(value, Representative))
            {
               _representative = value;
               RaisePropertyChanged(() => Representative);
            }
         }
      }

      public AnimalTypeCollection AnimalTypes
      {
         get { return _AnimalTypes; }
         set
         {
            if (!Equals(value, AnimalTypes))
            {
               _AnimalTypes = value;
               RaisePropertyChanged(() => AnimalTypes);
            }
         }
      }

      /// <summary>
      /// Writes AnimalTypeID first, then reloads labels, breeds, stock classes and products, which
      /// all use the animal type. A non-null value needs TestSubmission loaded.
      /// </summary>
      public AnimalType SelectedAnimalType
      {
         get
         {
            return _SelectedAnimalType;
         }
         set
         {
            if (!Equals(SelectedAnimalType, value))
            {
               _SelectedAnimalType = value;

               if (value != null)
                  TestSubmission.AnimalTypeID = value.AnimalTypeID;

               RaisePropertyChanged(() => SelectedAnimalType);

               LoadLabels();
               LoadBreeds();
               LoadStockClasses();
               LoadProducts();
            }
         }
      }

      public ObservableCollection<Label> Labels
      {
         get { return _Labels; }
         set
         {
            if (!Equals(value, Labels))
            {
               _Labels = value;
               RaisePropertyChanged(() => Labels);
            }
         }
      }

      public IEnumerable<ProductLookup> Products
      {
         get { return _products; }
         set
         {
            if (!Equals(value, Products))
            {
               _products = value;
               RaisePropertyChanged(() => Products);
            }
         }
      }

      /// <summary>
      /// Writes ProductID, then re-raises the button and sample flags the view shows with the
      /// product. A null value leaves ProductID as it was.
      /// </summary>
      public ProductLookup SelectedProduct
      {
         get
         {
            return _selectedProduct;
         }
         set
         {
            if (!Equals(value, SelectedProduct))
            {
               _selectedProduct = value;

               if (value != null)
                  TestSubmission.ProductID = value.ProductID;

               RaisePropertyChanged(() => SelectedProduct);
               RaisePropertyChanged(() => ShowAddButton);
               RaisePropertyChanged(() => IsDrenchSmartTest);
               RaisePropertyChanged(() => ShowDSAddButton);
               RaisePropertyChanged(() => ShowBSRAddButton);

               RaisePropertyChanged(() => ShowReadyForMarkupButton);
               RaisePropertyChanged(() => ShowBSRCompleteButton);
               RaisePropertyChanged(() => HasSamples);
            }
         }
      }

      /// <summary>
      /// Determines if the service type flag should be visible on the test submission screen
      /// if true the lab/company/s has service types to display
      /// </summary>
      public bool ServiceTypeActive
      {
         // True only when at least one service type is loaded, which hides the service field for
         // companies that have none.
         get
         {
            return ServiceTypes != null && ServiceTypes.Any();
         }
      }

      public IEnumerable<ServiceTypeLookup> ServiceTypes
      {
         get { return _ServiceTypes; }
         set
         {
            if (!Equals(value, ServiceTypes))
            {
               _ServiceTypes = value;
               RaisePropertyChanged(() => ServiceTypes);
               RaisePropertyChanged(() => ServiceTypeActive);
            }
         }
      }

      /// <summary>
      /// Writes the id, or clears it when set to null, then reloads animal types. LoadAnimalTypes
      /// picks its endpoint by whether a service type is selected.
      /// </summary>
      public ServiceTypeLookup SelectedServiceType
      {
         get
         {
            return _SelectedServiceType;
         }
         set
         {
            if (!Equals(value, SelectedServiceType))
            {
               _SelectedServiceType = value;

               if (value != null)
                  TestSubmission.ServiceTypeID = value.ServiceTypeID;
               else
                  TestSubmission.ServiceTypeID = null;
               RaisePropertyChanged(() => SelectedServiceType);


               LoadAnimalTypes();
            }
         }
      }

      /// <summary>
      /// At least two entries are required, because the properties callback always inserts an extra
      /// entry at index 0. One real property gives a count of 2. The list shows for a new
      /// submission, with no summary, or for an existing one in edit mode.
      /// </summary>
      public bool HasProperties
      {
         get { return Properties != null && Properties.Count > 1 && ((TestSubmissionReadOnly != null && EditTestSubmissionChecked) || TestSubmissionReadOnly == null); }
      }

      public bool HasRep
      {
         get { return TestSubmissionReadOnly != null && TestSubmissionReadOnly.RepID.HasValue; }
      }

      public bool IsComplete
      {
         get { return TestSubmissionReadOnly != null && TestSubmissionReadOnly.Date_Completed.HasValue; }
      }

      /// <summary>
      /// True only when the submission is completed, results are sent, and every loaded sample has
      /// Invoiced set. An empty sample list counts as invoiced once the first two hold.
      /// </summary>
      public bool IsInvoiced
      {
         get
         {
            if (TestSubmissionReadOnly != null && TestSubmissionSamples != null)
            {
               if (TestSubmissionReadOnly.Date_Completed.HasValue && TestSubmissionReadOnly.ResultsSent)
               {
                  return !TestSubmissionSamples.Where(v => !v.Invoiced).Any();
               }

               return false;
            }
            else
               return false;
         }
      }

      public bool ShowResultsSent
      {
         get { return TestSubmissionReadOnly != null && TestSubmissionReadOnly.ResultsSent; }
      }

      /// <summary>
      /// A BreedID of -1 marks the "Add New..." entry that AddBreedListHeaders inserts. Selecting
      /// it shows the field for a new breed name.
      /// </summary>
      public bool ShowAddBreed
      {
         get { return SelectedBreed != null && SelectedBreed.BreedID.GetValueOrDefault() == -1; }
      }

      public bool IsDrenchSmartTest
      {
         get { return TestSubmissionReadOnly != null && TestSubmissionReadOnly.IsDrenchSmart; }
      }

      /// <summary>
      /// DrenchSmart submissions report no samples here even when rows exist, which hides the
      /// sample grid and the ready-for-markup check.
      /// </summary>
      public bool HasSamples
      {
         get { return TestSubmissionSamples != null && TestSubmissionSamples.Any() && !IsDrenchSmartTest; }
      }

      public bool ShowRejectAll
      {
         get { return TestSubmissionSamples != null && TestSubmissionSamples.Any(); }
      }

      public string BreedName
      {
         get { return _breedName; }
         set
         {
            if (!string.Equals(value, BreedName))
            {
               _breedName = value;
               RaisePropertyChanged(() => BreedName);
            }
         }
      }

      public ObservableCollection<BreedLookup> Breeds
      {
         get { return _breeds; }
         set
         {
            if (!Equals(value, Breeds))
            {
               _breeds = value;
               RaisePropertyChanged(() => Breeds);
            }
         }
      }

      /// <summary>
      /// Writes the id into TestSubmission, including -1 when the "Add New..." entry is picked, and
      /// null when cleared. ShowAddBreed depends on the selection, so it is raised too.
      /// </summary>
      public BreedLookup SelectedBreed
      {
         get
         {
            return _selectedBreed;
         }
         set
         {
            if (!Equals(value, SelectedBreed))
            {
               _selectedBreed = value;

               if (value != null)
                  TestSubmission.BreedID = value.BreedID;
               else
                  TestSubmission.BreedID = null;

               RaisePropertyChanged(() => SelectedBreed);
               RaisePropertyChanged(() => ShowAddBreed);
            }
         }
      }

      public IEnumerable<StockClassLookup> StockClasses
      {
         get { return _stockClasses; }
         set
         {
            if (!Equals(value, StockClasses))
            {
               _stockClasses = value;
               RaisePropertyChanged(() => StockClasses);
            }
         }
      }

      /// <summary>
      /// Writes the id, or null when cleared. The blank entry that the stock-class callback puts
      /// first offers a no-selection choice.
      /// </summary>
      public StockClassLookup SelectedStockClass
      {
         get
         {
            return _selectedStockClass;
         }
         set
         {
            if (!Equals(value, SelectedStockClass))
            {
               _selectedStockClass = value;

               if (value != null)
                  TestSubmission.StockClassID = value.StockClassID;
               else
                  TestSubmission.StockClassID = null;

               RaisePropertyChanged(() => SelectedStockClass);
            }
         }
      }

      /// <summary>
      /// Almost every display flag reads the summary, so each one is re-raised here. Labels are
      /// reloaded because LoadLabels falls back to the summary's AnimalTypeID when no animal type
      /// is selected.
      /// </summary>
      public TestSubmissionReadOnly TestSubmissionReadOnly
      {
         get { return _testSubmissionReadOnly; }
         set
         {
            if (!Equals(value, TestSubmissionReadOnly))
            {
               _testSubmissionReadOnly = value;
               RaisePropertyChanged(() => TestSubmissionReadOnly);
               RaisePropertyChanged(() => IsInvoiced);
               RaisePropertyChanged(() => IsComplete);
               RaisePropertyChanged(() => IsAddSampleEnabled);

               RaisePropertyChanged(() => IsDrenchSmartTest);
               RaisePropertyChanged(() => HasRep);
               RaisePropertyChanged(() => HasSamples);
               RaisePropertyChanged(() => HasProperties);
               RaisePropertyChanged(() => ShowAddButton);
               RaisePropertyChanged(() => ShowFields);
               RaisePropertyChanged(() => ShowPrintAllButton);
               RaisePropertyChanged(() => ShowResultsSent);

               RaisePropertyChanged(() => ShowBSRAddButton);
               RaisePropertyChanged(() => ShowDSAddButton);
               RaisePropertyChanged(() => ShowBSRCompleteButton);

               RaisePropertyChanged(() => ShowReadyForMarkupButton);

               RaisePropertyChanged(() => CanUncompleteSubmission);

               LoadLabels();
            }
         }
      }

      /// <summary>
      /// Test Submission UI controls are controlled this propery
      /// </summary>
      public bool ShowFields
      {
         // Existing submissions show their fields once the summary arrives. New ones use
         // ShowFieldsForNew instead.
         get { return TestSubmissionReadOnly != null; }
      }

      public bool ShowFieldsForNew
      {
         get { return Client != null; }
      }

      public TestSubmissionCollection TestSubmissions
      {
         get { return _testSubmissions; }
         set
         {
            if (!Equals(value, TestSubmissions))
            {
               _testSubmissions = value;
               RaisePropertyChanged(() => TestSubmissions);
            }
         }
      }

      public TestSubmission OrigTestSubmission
      {
         get { return _origTestSubmission; }
         set
         {
            if (!Equals(value, OrigTestSubmission))
            {
               _origTestSubmission = value;
               RaisePropertyChanged(() => OrigTestSubmission);
            }
         }
      }

      /// <summary>
      /// Replaced whole by each load or save reply. The Selected* properties are not reset here;
      /// they are matched again only when their lookup lists reload.
      /// </summary>
      public TestSubmission TestSubmission
      {
         get { return _testSubmission; }
         set
         {
            if (!Equals(value, TestSubmission))
            {
               _testSubmission = value;
               RaisePropertyChanged(() => TestSubmission);
               RaisePropertyChanged(() => IsComplete);
               RaisePropertyChanged(() => IsAddSampleEnabled);
            }
         }
      }

      public TestSubmission SelectedTestSubmission
      {
         get { return _selectedTestSubmission; }
         set
         {
            if (!Equals(value, SelectedTestSubmission))
            {
               _selectedTestSubmission = value;
               RaisePropertyChanged(() => SelectedTestSubmission);
            }
         }
      }

      public AnimalType AnimalType
      {
         get { return _animalType; }
         set
         {
            if (!Equals(value, AnimalType))
            {
               _animalType = value;
               RaisePropertyChanged(() => AnimalType);
            }
         }
      }

      public Product Product
      {
         get { return _product; }
         set
         {
            if (!Equals(value, Product))
            {
               _product = value;
               RaisePropertyChanged(() => Product);
            }
         }
      }

      public Breed Breed
      {
         get { return _breed; }
         set
         {
            if (!Equals(value, Breed))
            {
               _breed = value;
               RaisePropertyChanged(() => Breed);
            }
         }
      }

      public StockClass StockClass
      {
         get { return _stockClass; }
         set
         {
            if (!Equals(value, StockClass))
            {
               _stockClass = value;
               RaisePropertyChanged(() => StockClass);
            }
         }
      }

      public ObservableCollection<PropertyInformation> Properties
      {
         get { return _properties; }
         set
         {
            if (!Equals(value, Properties))
            {
               _properties = value;
               RaisePropertyChanged(() => Properties);
            }
         }
      }

      /// <summary>
      /// Writes PropertyID, or null when cleared, so picking the extra first entry sets whatever id
      /// that entry carries.
      /// </summary>
      public PropertyInformation SelectedProperty
      {
         get
         {
            return _selectedProperty;
         }
         set
         {
            if (!Equals(value, SelectedProperty))
            {
               _selectedProperty = value;

               if (value != null)
                  TestSubmission.PropertyID = value.PropertyID;
               else
                  TestSubmission.PropertyID = null;

               RaisePropertyChanged(() => SelectedProperty);
            }
         }
      }

      /// <summary>
      /// Loads all labels from server
      /// </summary>
      private void LoadLabels()
      {
         // Cancels any labels request still running. The nested checks read IsBusy only after the
         // null test.
         if (wcLabels != null)
            if (wcLabels.IsBusy)
               wcLabels.CancelAsync();

         // The animal type comes from the selection, or else from the summary. With neither, the
         // label list is cleared instead of fetched.
         int? animalTypeId = null;
         if (SelectedAnimalType != null)
            animalTypeId = SelectedAnimalType.AnimalTypeID;
         else if (TestSubmissionReadOnly != null)
            animalTypeId = TestSubmissionReadOnly.AnimalTypeID;

         if (animalTypeId.HasValue)
         {
            wcLabels = WebFactory.ReturnWebClient();
            wcLabels.DownloadStringCompleted += Labels_wc_DownloadStringCompleted;
            wcLabels.DownloadStringAsync(WebFactory.BuildUri("api/label/returnActiveLabelsByAnimalTypeID/?animaltypeID=" + animalTypeId));
         }
         else
         {
            Labels = null;
         }
      }

      /// <summary>
      /// Cancelled replies are skipped, so a superseded request never overwrites newer labels.
      /// </summary>
      void Labels_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= Labels_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               var labels = JsonConvert.DeserializeObject<IEnumerable<Label>>(e.Result);
               Labels = new ObservableCollection<Label>(labels);
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Loads all products from server
      /// </summary>
      private void LoadProducts()
      {
         // The request is keyed on animal type, client and company ids read from TestSubmission,
         // which is why the setters write those ids before calling here. The client callback and
         // both setters call it, so requests can start back to back, and each new one cancels the
         // previous.
         if (wcProducts != null && wcProducts.IsBusy)
            wcProducts.CancelAsync();

         wcProducts = WebFactory.ReturnWebClient();
         wcProducts.DownloadStringCompleted += products_wc_DownloadStringCompleted;
         wcProducts.DownloadStringAsync(WebFactory.BuildUri("api/staffSubmission/returnProductsByACID/?animaltypeID=" + TestSubmission.AnimalTypeID.ToString() + "&clientID=" + TestSubmission.ClientID.ToString() + "&companyID=" + TestSubmission.CompanyID.ToString()));
      }

      /// <summary>
      /// ProductID is read before the list is replaced. A positive id found in the list is selected
      /// again; otherwise the first product is taken. For example, ProductID 7 with products [3, 7]
      /// selects 7, and with [3, 5] selects 3. An empty list sets ProductID to -1 and leaves
      /// SelectedProduct as it was.
      /// </summary>
      void products_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= products_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               var productId = TestSubmission.ProductID;
               Products = JsonConvert.DeserializeObject<IEnumerable<ProductLookup>>(e.Result);

               if (Products.Any())
               {
                  if (productId > 0)
                  {
                     var products = Products.Where(v => v.ProductID == productId);

                     if(products.Any())
                     {
                        SelectedProduct = products.First();
                     }
                     else if(Products.Any())
                     {
                        SelectedProduct = Products.First();
                     }
                  }
                  else
                  {
                     SelectedProduct = Products.First();
                  }
               }
               else
               {
                  TestSubmission.ProductID = -1;
                  return;
               }
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Loads all Breeds from server
      /// </summary>
      private void LoadBreeds()
      {
         // Breeds are fetched per animal type and client. HasStarted, which also holds for a new
         // submission, takes the id from TestSubmission. A not-yet-started existing submission
         // takes it from the selection when there is one.
         if (wcBreeds != null && wcBreeds.IsBusy)
            wcBreeds.CancelAsync();

         int animaltypeID;
         if (HasStarted)
            animaltypeID = TestSubmission.AnimalTypeID;
         else if (SelectedAnimalType != null)
            animaltypeID = SelectedAnimalType.AnimalTypeID;
         else
            animaltypeID = TestSubmission.AnimalTypeID;

         wcBreeds = WebFactory.ReturnWebClient();
         wcBreeds.DownloadStringCompleted += breeds_wc_DownloadStringCompleted;
         wcBreeds.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/BreedsByATIdandClientId/?animaltypeID=" + animaltypeID.ToString() +
            "&clientId=" + TestSubmission.ClientID.ToString()));
      }

      /// <summary>
      /// BreedID is saved before the list is replaced, so the stored breed can be selected again
      /// once the new items are in place. The "Add New..." entry and the grouping are added only
      /// after that match.
      /// </summary>
      void breeds_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= breeds_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               var breeds = JsonConvert.DeserializeObject<IEnumerable<BreedLookup>>(e.Result);
               int? breedId = TestSubmission.BreedID;

               Breeds = new ObservableCollection<BreedLookup>(breeds);

               if (breedId.HasValue)
               {
                  var breedLookup = Breeds.Where(v => v.BreedID == breedId.Value);

                  if (breedLookup.Any())
                  {
                     SelectedBreed = breedLookup.First();
                  }
               }

               AddBreedListHeaders();
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Sets breed listbox group headers
      /// </summary>
      public void AddBreedListHeaders()
      {
         // Each call inserts another placeholder and adds the group and sort descriptions again,
         // so this code calls it once for each freshly loaded list. Breeds must be loaded first.
         Breeds.Insert(0, new BreedLookup() { BreedID = -1, BreedName = "Add New..." });
         GroupBreedList();
      }

      // The grouping lives in the WPF list view, kept apart so the breeds load where WPF does not.
      protected virtual void GroupBreedList()
      {
         // bind breed List 
         var view = (ListCollectionView)CollectionViewSource.GetDefaultView(Breeds);
         // Index 0 only affects the underlying order. The view sorts by BreedGroupOrder, SortOrder
         // and BreedName, so where the placeholder appears depends on those values.
         view.GroupDescriptions.Add(new PropertyGroupDescription("BreedGroup"));

         view.SortDescriptions.Add(new SortDescription("BreedGroupOrder", ListSortDirection.Ascending));
         view.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
         view.SortDescriptions.Add(new SortDescription("BreedName", ListSortDirection.Ascending));
      }

      /// <summary>
      /// The reply is a JSON boolean. Only true reloads the samples, so IsInvoiced is recomputed
      /// from each sample's Invoiced flag; false shows nothing.
      /// </summary>
      private void InvoiceSent()
      {
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += invoiced_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/InvoiceSent/?labId=" + _labId.ToString()));
      }

      void invoiced_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= invoiced_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            var sent = JsonConvert.DeserializeObject<bool>(e.Result);
            if (sent)
            {
               LoadReadOnlySamples();
            }
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      private void LoadStockClasses()
      {
         //if TS is not loaded then return
         if (TestSubmission == null)
            return;


         // This client is not kept in a field, so an earlier stock-class request is not cancelled
         // and its reply still updates the list.
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += stockClasses_wc_DownloadStringCompleted;

         int animaltypeID;
         // A started submission, which includes a new one, uses TestSubmission. An unstarted one
         // with no selection reads the summary, which is then non-null because HasStarted was
         // false.
         if (HasStarted)
            animaltypeID = TestSubmission.AnimalTypeID;
         else if (SelectedAnimalType != null)
            animaltypeID = SelectedAnimalType.AnimalTypeID;
         else
            animaltypeID = TestSubmissionReadOnly.AnimalTypeID;

         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/AnimalStockClasses/?animaltypeID=" + animaltypeID.ToString()));
      }

      void stockClasses_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= stockClasses_wc_DownloadStringCompleted;

         // There is no cancellation check, since these requests are never cancelled.
         if (e.Error == null)
         {
            var stockClasses = JsonConvert.DeserializeObject<IList<StockClassLookup>> (e.Result);
            // A blank StockClassLookup is added as the first choice before the list is published.
            stockClasses.Insert(0, new StockClassLookup());

            int? stockClassId = TestSubmission.StockClassID;
            StockClasses = stockClasses;

            if (stockClassId.HasValue)
            {
               var stockClassLookup = StockClasses.Where(v => v.StockClassID == stockClassId.Value);
               if (stockClassLookup.Any())
               {
                  SelectedStockClass = stockClassLookup.First();
               }
            }
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      /// <summary>
      /// Load client siteselect animal types
      /// </summary>
      private void LoadAnimalTypes()
      {
         // A running animal-type request is cancelled first, and its handler ignores the cancelled
         // reply.
         if (wcAnimalType != null && wcAnimalType.IsBusy)
            wcAnimalType.CancelAsync();

         wcAnimalType = WebFactory.ReturnWebClient();
         wcAnimalType.DownloadStringCompleted += animaltypes_wc_DownloadStringCompleted;

         int clientId;
         // The client id comes from TestSubmission when loaded, otherwise from the summary.
         if (TestSubmission != null)
            clientId = TestSubmission.ClientID;
         else
            clientId = TestSubmissionReadOnly.ClientID;

         int companyId;
         int? serviceType;
         // A started or new submission takes company and service type from TestSubmission. An
         // unstarted one takes them from SelectedCompany, which must be set here, and the selected
         // service type.
         if (HasStarted)
         {
            companyId = TestSubmission.CompanyID;
            serviceType = TestSubmission.ServiceTypeID;
         }
         else
         {
            companyId = SelectedCompany.CompanyID;
            if (SelectedServiceType != null)
               serviceType = SelectedServiceType.ServiceTypeID;
            else
               serviceType = TestSubmission.ServiceTypeID;
         }

         // The endpoint depends only on SelectedServiceType. With no service type selected, the
         // company-and-client endpoint is used even if TestSubmission still holds a ServiceTypeID.
         if (SelectedServiceType != null)
            wcAnimalType.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/AnimalTypesByServiceTypeCompanyClientIDs/?servicetypeID=" + serviceType.ToString() + "&companyID=" + companyId.ToString() + "&clientID=" + clientId.ToString()));
         else
            wcAnimalType.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/AnimalTypesByCompanyClientIDs/?companyID=" + companyId.ToString() + "&clientID=" + clientId.ToString()));
      }

      /// <summary>
      /// AnimalTypeID is read before the list is replaced. A saved id found in the list is selected
      /// again; an id that is missing or absent falls back to the first type. For example, saved 4
      /// with [2, 4] selects 4, and with [2, 5] selects 2. An empty list leaves the selection
      /// alone.
      /// </summary>
      void animaltypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= animaltypes_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               var animaltypeId = TestSubmission.AnimalTypeID;
               AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);

               if (animaltypeId > 0)
               {
                  var animalType = AnimalTypes.Where(v => v.AnimalTypeID == animaltypeId);

                  if (animalType.Any())
                  {
                     // Selecting goes through the SelectedAnimalType setter, which starts the
                     // labels, breeds, stock classes and products loads.
                     SelectedAnimalType = animalType.First();
                  }
                  else if(AnimalTypes != null && AnimalTypes.Count >= 1)
                  {
                     SelectedAnimalType = AnimalTypes.First();
                  }
               }
               else if(AnimalTypes != null && AnimalTypes.Count >= 1)
               {
                  SelectedAnimalType = AnimalTypes.First();
               }
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// Load selected client
      /// </summary>
      private void LoadClient()
      {
         // Clearing Client first also hides the new-submission fields. With no positive ClientID
         // no request is sent, and Client stays null.
         Client = null;

         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += clients_wc_DownloadStringCompleted;

         if (TestSubmission != null && TestSubmission.ClientID > 0)
            wc.DownloadStringAsync(WebFactory.BuildUri("api/client/client/" + TestSubmission.ClientID.ToString()));
      }

      /// <summary>
      /// The client reply drives the rest of the form. The company load leads on to service types
      /// and animal types, and rep, properties and products load alongside it.
      /// </summary>
      void clients_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            Client = JsonConvert.DeserializeObject<Client>(e.Result);

            LoadCompany();
            LoadRep();
            LoadProperties();
            LoadProducts();
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      private void LoadCompany()
      {
         // A running company request is cancelled, and its handler skips the cancelled reply.
         if (wcClient != null)
            if (wcClient.IsBusy)
               wcClient.CancelAsync();

         // With no client, the company selection is cleared. Through the setter this also clears
         // the rep and service types and reloads products.
         if (Client == null)
         {
            SelectedCompany = null;
            return;
         }

         wcClient = WebFactory.ReturnWebClient();
         wcClient.DownloadStringCompleted += company_wc_DownloadStringCompleted;
         wcClient.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/CompanyByClientId/?clientId=" + TestSubmission.ClientID.ToString()));
      }

      /// <summary>
      /// A saved CompanyID of 0 means no company has been chosen, so the first company is taken. A
      /// saved id is selected again if offered, and otherwise the first is taken; for example, id
      /// 12 with [5, 12] selects 12. An empty list clears the selection.
      /// </summary>
      void company_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= company_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               int? companyId = TestSubmission.CompanyID;
               Companies = JsonConvert.DeserializeObject<IEnumerable<CompanyLookup>>(e.Result);

               if (Companies.Any())
               {
                  if (TestSubmission.CompanyID != 0)
                  {
                     var companies = Companies.Where(v => v.CompanyID == companyId.Value);

                     if (companies.Any())
                     {
                        SelectedCompany = companies.First();
                     }
                     else if(Companies.Any())
                     {
                        SelectedCompany = Companies.First();
                     }
                  }
                  else
                  {
                     SelectedCompany = Companies.First();
                  }
               }
               else
               {
                  SelectedCompany = null;
               }
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      /// <summary>
      /// The rep depends on both client and company, so the client reply and the company setter
      /// both call this, and each call sends its own request.
      /// </summary>
      private void LoadRep()
      {
         // client/selectedcompany is required for reps
         if (Client == null || SelectedCompany == null)
         {
            Representative = null;
            return;
         }

         string url;
         // if submission has started then the DB can do the submission
         if (HasStarted == false)
            url = "api/staffsubmission/RepByCompanyIdandClientId/?companyId=" + SelectedCompany.CompanyID.ToString() + "&clientId=" + TestSubmission.ClientID.ToString();
         else
            url = "api/staffsubmission/RepByCompanyIdandClientId/?companyId=" + TestSubmission.CompanyID.ToString() + "&clientId=" + TestSubmission.ClientID.ToString();

         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += rep_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri(url));
      }

      void rep_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= rep_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            // A blank reply means no rep is assigned, so Representative is cleared instead of
            // deserialized.
            if (string.IsNullOrWhiteSpace(e.Result))
            {
               Representative = null;
            }
            else
            {
               Representative = JsonConvert.DeserializeObject<Representative>(e.Result);
            }
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      /// <summary>
      /// Loads the service types for the client + company
      /// selected
      /// </summary>
      private void LoadServiceTypes()
      {
         // client is required to get service types
         if (Client == null)
         {
            ServiceTypes = null;
            return;
         }

         // The selected company is used only for an unstarted submission that has one. Otherwise
         // the company comes from TestSubmission.CompanyID, which the company setter has already
         // written.
         string url;
         // if submission has started then the DB can do that
         if (HasStarted == false && SelectedCompany != null)
            url = "api/staffsubmission/LabServiceTypeByCompanyIdandClientId/?companyID=" + SelectedCompany.CompanyID.ToString() + "&clientId=" + TestSubmission.ClientID.ToString();
         else
            url = "api/staffsubmission/LabServiceTypeByCompanyIdandClientId/?companyID=" + TestSubmission.CompanyID.ToString() + "&clientId=" + TestSubmission.ClientID.ToString();


         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += servicetypes_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri(url));
      }

      /// <summary>
      /// The saved ServiceTypeID is read before the list is replaced. A saved id is selected again
      /// when offered, and otherwise the first service type is taken; selecting one triggers
      /// LoadAnimalTypes through the setter.
      /// </summary>
      void servicetypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= servicetypes_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            int? serviceTypeId = TestSubmission.ServiceTypeID;
            ServiceTypes = JsonConvert.DeserializeObject<IEnumerable<ServiceTypeLookup>>(e.Result);

            if (ServiceTypes.Any())
            {
               if (serviceTypeId.HasValue)
               {
                  var serviceType = ServiceTypes.Where(v => v.ServiceTypeID == serviceTypeId.Value);

                  if(serviceType.Any())
                  {
                     SelectedServiceType = serviceType.First();
                  }
                  else if(ServiceTypes.Any())
                  {
                     SelectedServiceType = ServiceTypes.First();
                  }
               }
               else
               {
                  SelectedServiceType = ServiceTypes.First();
               }
            }
            else
            {
               // If a service type was selected, the setter clears ServiceTypeID and loads animal
               // types, and the check below then loads them again, cancelling the first request.
               // If nothing was selected and ServiceTypeID is null, only the check below loads
               // them.
               SelectedServiceType = null;

               if (!TestSubmission.ServiceTypeID.HasValue)
               {
                  LoadAnimalTypes();
               }
            }
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      /// <summary>
      /// Loads the selected test submission
      /// </summary>
      /// <param name="labId"></param>
      private void LoadTestSubmission(int labId)
      {
         // The server is told whether the submission has started, computed from the summary at the
         // time of the call.
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += LoadTestSubmission_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/testsubmission/?labId=" + labId.ToString() + "&hasStarted=" + HasStarted.ToString()));
      }

      /// <summary>
      /// Both copies come from the same reply, so HasChanges starts false. LoadClient then fills
      /// the lookups and selects the stored ids again for the edit form.
      /// </summary>
      void LoadTestSubmission_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= LoadTestSubmission_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            TestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);
            OrigTestSubmission = JsonConvert.DeserializeObject<Models.TestSubmission>(e.Result);

            LoadClient();
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      public RelayCommand AddBreedCommand
      {
         get { return _addBreedCommand; }
         set
         {
            _addBreedCommand = value;
            RaisePropertyChanged(() => AddBreedCommand);
         }
      }

      private void AddBreedCommandExecute()
      {
         AddClientBreed();
      }

      /// <summary>
      /// True while a new breed request is pending. Saves and updates refuse to start while it is
      /// set, so a breed id is not missing from the saved record.
      /// </summary>
      public bool IsAddingBreed
      {
         get { return _IsAddingBreed; }
         set
         {
            if (value != IsAddingBreed)
            {
               _IsAddingBreed = value;
               RaisePropertyChanged(() => IsAddingBreed);
            }
         }
      }

      /// <summary>
      /// Guards against a second add, a missing submission and a blank name. A name already in
      /// Breeds, compared in lower case, is selected without any request; typing "test breed"
      /// selects an existing "Test Breed". Otherwise the name is URL-encoded and sent with the
      /// client and selected animal type ids, so SelectedAnimalType must be set.
      /// </summary>
      private void AddClientBreed()
      {
         if (IsAddingBreed)
         {
            MessageBox.Show("Adding Breed in progress. " + Environment.NewLine + "Please wait.");
            return;
         }

         if (TestSubmission == null)
            return;

         if (string.IsNullOrWhiteSpace(BreedName))
         {
            MessageBox.Show("Please enter a breed Name.");
            return;
         }

         // Set before the lookup. The match branch clears it again, and the reply handler clears
         // it after a request.
         IsAddingBreed = true;
         var res = Breeds.Where(v => v.BreedName != null && v.BreedName.ToLower() == BreedName.ToLower());

         if (res.Any())
         {
            SelectedBreed = res.First();
            BreedName = "";
            IsAddingBreed = false;

            return;
         }

         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += addBreed_wc_DownloadStringCompleted;

         string breedName = HttpUtility.UrlEncode(BreedName);
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/addClientBreed/?clientID=" + TestSubmission.ClientID.ToString() + "&BreedName=" + breedName + "&AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString()));
      }

      /// <summary>
      /// A returned breed with a name is appended and selected, and the view's sort then places it.
      /// A null breed or blank name shows a message and clears the entry. IsAddingBreed is cleared
      /// on every path, errors included.
      /// </summary>
      void addBreed_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= addBreed_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            var breed = JsonConvert.DeserializeObject<BreedLookup>(e.Result);
            if (breed != null && !string.IsNullOrWhiteSpace(breed.BreedName))
            {
               Breeds.Add(breed);
               SelectedBreed = breed;
            }
            else
            {
               MessageBox.Show("Please enter a breed name.");
               BreedName = "";
            }
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();

         IsAddingBreed = false;
      }

      private void LoadProperties()
      {
         // Keyed on the client id, so TestSubmission must be loaded. The client reply is the only
         // caller here.
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += prop_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/PropertyByClientID/?clientId=" + TestSubmission.ClientID.ToString()));
      }

      /// <summary>
      /// Cancelled replies are skipped. Index 0 always gets an extra entry, blank when the client
      /// has no PropertyName and otherwise carrying that name; no PropertyID is set on it here.
      /// </summary>
      void prop_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= prop_wc_DownloadStringCompleted;

         if (!e.Cancelled)
         {
            if (e.Error == null)
            {
               var list = JsonConvert.DeserializeObject<ObservableCollection<PropertyInformation>>(e.Result);

               if (string.IsNullOrWhiteSpace(Client.PropertyName))
                  list.Insert(0, new PropertyInformation());
               else
                  list.Insert(0, new PropertyInformation() { PropertyName = Client.PropertyName });

               // The saved PropertyID is read before the list is replaced, so the stored property
               // can be selected again.
               int? propertyId = TestSubmission.PropertyID;
               Properties = list;

               var propertySite = Properties.Where(v => v.PropertyID == propertyId);
               if (propertySite.Any())
               {
                  SelectedProperty = propertySite.First();
               }

               // The Properties setter raises only Properties, so HasProperties is raised here for
               // the count it depends on.
               RaisePropertyChanged(() => HasProperties);
            }
            else
            {
               WebErrorHelper.ProcessWebError(e.Error);
            }
         }

         wc.Dispose();
      }

      public RelayCommand AddDrenchSmartSampleWindowCommand
      {
         get { return _AddDrenchSmartSampleWindowCommand; }
         set
         {
            _AddDrenchSmartSampleWindowCommand = value;
            RaisePropertyChanged(() => AddDrenchSmartSampleWindowCommand);
         }
      }

      private bool AddDrenchSmartSampleWindowCommandCanExecute()
      {
         if (TestSubmissionReadOnly == null)
            return false;

         return true;
      }

      /// <summary>
      /// Edit mode is refused, so UpdateTestSubmission always takes its no-post branch here. It
      /// reloads the summary and opens the window at once, unless a save or breed add is running,
      /// in which case nothing opens.
      /// </summary>
      private void AddDrenchSmartSampleWindowCommandExecute()
      {
         if (EditTestSubmissionChecked)
         {
            MessageBox.Show("Please save submission first.");
            return;
         }

         UpdateTestSubmission(OpenDrenchSmartSampleWindow);
      }

      /// <summary>
      /// The window gets the lab id from the current summary. Once it closes, the sample list is
      /// reloaded.
      /// </summary>
      private void OpenDrenchSmartSampleWindow()
      {
         var wnd = new AddDrenchSmartSampleWindow(TestSubmissionReadOnly.LabID);
         wnd.ShowDialog();

         LoadReadOnlySamples();
      }

      public RelayCommand AddBSRSampleWindowCommand
      {
         get { return _AddBSRSampleWindowCommand; }
         set
         {
            _AddBSRSampleWindowCommand = value;
            RaisePropertyChanged(() => AddBSRSampleWindowCommand);
         }
      }

      private bool AddBSRSampleWindowCommandCanExecute()
      {
         if (TestSubmissionReadOnly == null)
            return false;

         return true;
      }

      /// <summary>
      /// Same route as the DrenchSmart add: refused in edit mode, then opened through
      /// UpdateTestSubmission's continuation.
      /// </summary>
      private void AddBSRSampleWindowCommandExecute()
      {
         if (EditTestSubmissionChecked)
         {
            MessageBox.Show("Please save submission first.");
            return;
         }

         UpdateTestSubmission(OpenBSRSampleWindow);
      }

      private void OpenBSRSampleWindow()
      {
         var wnd = new AddBSRSamplesWindow(TestSubmissionReadOnly.LabID);
         wnd.ShowDialog();

         LoadReadOnlySamples();
      }

      public RelayCommand ViewDrenchSmartSampleWindowCommand
      {
         get { return _ViewDrenchSmartSampleWindowCommand; }
         set
         {
            _ViewDrenchSmartSampleWindowCommand = value;
            RaisePropertyChanged(() => ViewDrenchSmartSampleWindowCommand);
         }
      }

      private bool ViewDrenchSmartSampleWindowCommandCanExecute()
      {
         if (TestSubmissionReadOnly == null)
            return false;

         return true;
      }

      /// <summary>
      /// Same route as the add commands, except that the window shows existing DrenchSmart samples.
      /// </summary>
      private void ViewDrenchSmartSampleWindowCommandExecute()
      {
         if (EditTestSubmissionChecked)
         {
            MessageBox.Show("Please save submission first.");
            return;
         }

         UpdateTestSubmission(OpenViewDrenchSmartSampleWindow);
      }

      private void OpenViewDrenchSmartSampleWindow()
      {
         var wnd = new ViewDrenchSmartSampleWindow(TestSubmissionReadOnly.LabID);
         wnd.ShowDialog();

         LoadReadOnlySamples();
      }
      public event EventHandler AddingDSSamples;

      public RelayCommand AddSampleWindowCommand
      {
         get { return _AddSampleWindowCommand; }
         set
         {
            _AddSampleWindowCommand = value;
            RaisePropertyChanged(() => AddSampleWindowCommand);
         }
      }

      private bool AddSampleWindowCommandCanExecute()
      {
         if (TestSubmissionReadOnly == null)
            return false;

         return true;
      }

      /// <summary>
      /// Same route as the other add commands; the window opens once UpdateTestSubmission runs the
      /// continuation.
      /// </summary>
      private void AddSampleWindowCommandExecute()
      {
         if (EditTestSubmissionChecked)
         {
            MessageBox.Show("Please save submission first.");
            return;
         }

         // need to update to get the breed ID due to valueConversion only hand test submission TS
         UpdateTestSubmission(ShowAddSampleWindow);
      }

      /// <summary>
      /// After the modal closes, both the summary and the samples reload, so completion-driven
      /// flags and the grid are refreshed.
      /// </summary>
      private void ShowAddSampleWindow()
      {
         var wnd = new AddSampleWindow(TestSubmissionReadOnly.LabID);
         wnd.ShowDialog();

         ReloadTestSubmissionReadOnly();
         LoadReadOnlySamples();
      }

      public RelayCommand EditSampleWindowCommand
      {
         get { return _EditSampleWindowCommand; }
         set
         {
            _EditSampleWindowCommand = value;
            RaisePropertyChanged(() => EditSampleWindowCommand);
         }
      }

      /// <summary>
      /// Uses the selected sample's id. After the modal closes, the summary and samples reload,
      /// which also leaves edit mode.
      /// </summary>
      private void EditSampleWindowCommandExecute()
      {
         if (SelectedSample != null)
         {
            var wnd = new EditSampleWindow(true);
            wnd.LoadExistingSample(SelectedSample.SampleID);
            wnd.ShowDialog();

            ReloadTestSubmissionReadOnly();
            LoadReadOnlySamples();
         }
         else
            MessageBox.Show("Please select a sample to edit");
      }

      /// <summary>
      /// Determines what buttons/options should be shown
      /// </summary>
      public bool ShowAddButton
      {
         // The general add button shows whenever neither the BSR nor the DrenchSmart add button
         // does.
         get { return !ShowBSRAddButton && !ShowDSAddButton; }
      }

      public bool ShowDSAddButton
      {
         // Shown only for a DrenchSmart submission whose sample list is loaded and empty. A null
         // list hides it.
         get { return TestSubmissionReadOnly != null && (TestSubmissionSamples != null && TestSubmissionSamples.Count < 1 && TestSubmissionReadOnly.IsDrenchSmart); }
      }

      public bool ShowEditandRecommendationButton
      {
         // True when no samples are loaded, and also when the list is null.
         get { return TestSubmissionSamples == null || TestSubmissionSamples.Count < 1; }
      }

      public bool ShowPrintAllButton
      {
         get { return TestSubmissionReadOnly != null && !TestSubmissionReadOnly.IsDrenchSmart; }
      }

      /// <summary>
      /// Raises ShowReadyForMarkupMessage from inside the getter, so the message refreshes whenever
      /// the button is evaluated. True only for an uncompleted BSR submission with samples that is
      /// not yet flagged ready, and where every sample has all photos added, is completed, or is
      /// rejected. For example, samples with photos, completed and rejected give 0 outstanding and
      /// true; one sample with none of these gives false.
      /// </summary>
      public bool ShowReadyForMarkupButton
      {
         get
         {
            if (TestSubmissionReadOnly != null)
            {
               RaisePropertyChanged(() => ShowReadyForMarkupMessage);

               // If the submission is not complete then show the Ready for Markup button
               if (TestSubmissionReadOnly.IsBSR && HasSamples)
               {
                  if (TestSubmissionReadOnly.Date_Completed.HasValue == false && TestSubmissionReadOnly.ReadyForMarkup == false)
                  {
                     // Check all samples and check if a sample is completed or has all of its photos uploaded
                     var samplesNotComplete = (from v in TestSubmissionSamples
                                               where v.AllPhotosAdded == false && v.Date_Completed.HasValue == false
                                               && v.Rejected == false
                                               select v).Count();

                     // Return true if all samples are added or completed
                     return samplesNotComplete == 0 ? true : false;
                  }
                  else
                  {
                     return false;
                  }
               }
               else
               {
                  return false;
               }
            }
            else
            {
               return false;
            }
         }
      }

      /// <summary>
      /// Shown after the ready flag is set and until the BSR submission is completed.
      /// </summary>
      public bool ShowReadyForMarkupMessage
      {
         get
         {
            if (TestSubmissionReadOnly != null)
            {
               if (TestSubmissionReadOnly.IsBSR && TestSubmissionReadOnly.ReadyForMarkup)
               {
                  return !TestSubmissionReadOnly.Date_Completed.HasValue;
               }
               else
               {
                  return false;
               }
            }
            else
            {
               return false;
            }
         }
      }

      /// <summary>
      /// BSR samples can be added until the submission has a completion date.
      /// </summary>
      public bool ShowBSRAddButton
      {
         get
         {
            if (TestSubmissionReadOnly != null)
            {
               if (TestSubmissionReadOnly.IsBSR)
               {
                  return !TestSubmissionReadOnly.Date_Completed.HasValue;
               }
               else
               {
                  return false;
               }
            }
            else
            {
               return false;
            }
         }
      }

      public bool ShowBSRCompleteButton
      {
         // Completing a BSR submission also needs at least one loaded sample.
         get { return TestSubmissionReadOnly != null && TestSubmissionSamples != null && ShowBSRAddButton && TestSubmissionSamples.Count > 0; }
      }

      /// <summary>
      /// The sample list feeds several flags, so each one is re-raised when the list is replaced.
      /// </summary>
      public SamplesReadOnlyListCollection TestSubmissionSamples
      {
         get { return _testSubmissionSamples; }
         set
         {
            if (!Equals(value, TestSubmissionSamples))
            {
               _testSubmissionSamples = value;

               RaisePropertyChanged(() => TestSubmissionSamples);
               RaisePropertyChanged(() => HasSamples);
               RaisePropertyChanged(() => ShowReadyForMarkupButton);
               RaisePropertyChanged(() => ShowReadyForMarkupMessage);
               RaisePropertyChanged(() => IsInvoiced);
               RaisePropertyChanged(() => ShowDSAddButton);
               RaisePropertyChanged(() => ShowBSRCompleteButton);
               RaisePropertyChanged(() => ShowEditandRecommendationButton);
            }
         }
      }

      public SamplesReadOnlyList SelectedSample
      {
         get { return _selectedSample; }
         set
         {
            if (!Equals(value, SelectedSample))
            {
               _selectedSample = value;
               RaisePropertyChanged(() => SelectedSample);
            }
         }
      }

      /// <summary>
      /// Adding samples is allowed until the summary has a completion date.
      /// </summary>
      public bool IsAddSampleEnabled
      {
         get { return !IsComplete; }
      }

      /// <summary>
      /// Refreshes all sample information
      /// </summary>
      private void LoadReadOnlySamples()
      {
         // Keyed by _labId, so only EditTestSubmission opens a real lab. There is no cancellation,
         // and the last reply to arrive sets the list.
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += wc_ReadOnlySamples_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnSamplesReadOnlyList/?LabID=" + _labId.ToString()));
      }

      void wc_ReadOnlySamples_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= wc_ReadOnlySamples_DownloadStringCompleted;

         if (e.Error == null)
         {
            TestSubmissionSamples = JsonConvert.DeserializeObject<SamplesReadOnlyListCollection>(e.Result);
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      private void LoadTestSubmissionReadOnly(int labId)
      {
         // Takes an explicit lab id. ReloadTestSubmissionReadOnly passes the summary's own LabID,
         // and the other callers pass _labId.
         var wc = WebFactory.ReturnWebClient();
         wc.DownloadStringCompleted += LoadTestSubmissionReadOnly_wc_DownloadStringCompleted;
         wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/returnReadOnlyTestSubmission/?labId=" + labId.ToString()));
      }

      void LoadTestSubmissionReadOnly_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
      {
         var wc = (WebClient)sender;
         wc.DownloadStringCompleted -= LoadTestSubmissionReadOnly_wc_DownloadStringCompleted;

         if (e.Error == null)
         {
            TestSubmissionReadOnly = JsonConvert.DeserializeObject<Models.TestSubmissionReadOnly>(e.Result);
         }
         else
         {
            WebErrorHelper.ProcessWebError(e.Error);
         }

         wc.Dispose();
      }

      public string SampleScan
      {
         get { return _SampleScan; }
         set
         {
            if (!string.Equals(value, SampleScan))
            {
               _SampleScan = value;
               RaisePropertyChanged(() => SampleScan);
            }
         }
      }

      /// <summary>
      /// Uncompleting is offered only for a completed submission whose results have not been sent,
      /// and then only to staff with MarkupControllerPerm.
      /// </summary>
      public bool CanUncompleteSubmission
      {
         get
         {
            if (TestSubmissionReadOnly != null)
            {
               if (TestSubmissionReadOnly.Date_Completed.HasValue)
               {
                  if (TestSubmissionReadOnly.DateResultsSent.HasValue == false)
                  {
                     return StaffUser.MarkupControllerPerm;
                  }
               }
            }
            return false;
         }
      }

      #endregion

      #region Dispose
      /// <summary>
      /// Disposes the listed commands only when disposing is true. CloseCommand is null-checked,
      /// while the others are used directly and rely on SetupCommands having run.
      /// </summary>
      protected override void DoDispose(bool disposing)
      {
         if (disposing)
         {
            AddSampleWindowCommand.Dispose();
            AddBreedCommand.Dispose();
            EditSampleWindowCommand.Dispose();
            UpdateCommand.Dispose();
            SaveCommand.Dispose();
            CompleteBSRSubmissionCommand.Dispose();
            ReadyForMarkupCommand.Dispose();
            EmailCommand.Dispose();
            AddRejectedReasonWindowCommand.Dispose();

            if (CloseCommand != null)
               CloseCommand.Dispose();

            ViewRecommendationCommand.Dispose();
         }
      }
      #endregion

   }
}
