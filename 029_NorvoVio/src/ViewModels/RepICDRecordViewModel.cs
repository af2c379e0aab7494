/*
 * Lets the user link and unlink ICD records for one rep, using a searchable list of unlinked
 * records and a list of linked ones. The constructor wires the commands and starts two
 * asynchronous web requests, and their completion handlers replace the two collections. Add and
 * Remove send a request for the selected record and, on success, move the returned record from one
 * collection to the other, with IsUpdating preventing overlapping add and remove calls. Next and
 * Previous step SelectedICDRecord through the unlinked list. Changes to the search text or
 * ShowSubAgents restart a 125 ms wait, after which the unlinked list is reloaded with the current
 * search string.
 */
using System;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using NorvoVio.Models;
using LorvaTec.Shared;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using Newtonsoft.Json;

namespace NorvoVio.ViewModels {
  public class RepICDRecordViewModel : ViewModelBase {
    #region Constructor

    /// <summary>
    /// Sent as RepID in every request; a value of zero makes AddCommandCanExecute false.
    /// </summary>
    private int RepId;

    /// <summary>
    /// Both loads are only started here, so ICDRecords and RepICDRecords stay null until their
    /// requests complete.
    /// </summary>
    public RepICDRecordViewModel(int RepId) {
      this.RepId = RepId;

      SetupCommands();

      LoadLookups();
    }

    /// <summary>
    /// The two requests run at the same time, and either may complete first.
    /// </summary>
    private void LoadLookups() {
      LoadICDRecordsNotLinked();
      LoadRepICDRecords();
    }

    #endregion

    #region Commands

    /// <summary>
    /// Each RelayCommand gets only an execute delegate, so the CanExecute methods are called inside
    /// the execute methods, which return early when the check fails.
    /// </summary>
    private void SetupCommands() {
      // Remove
      RemoveCommand = new RelayCommand(RemoveCommandExecute);

      // Add
      AddCommand = new RelayCommand(AddCommandExecute);

      // Previous
      PreviousCommand = new RelayCommand(PreviousCommandExecute);

      // Next
      NextCommand = new RelayCommand(NextCommandExecute);
    }

    #region IsUpdating Property

    private bool _IsUpdating;

    /// <summary>
    /// True from the start of an add or remove request until its completion handler runs; an add or
    /// remove tried in between shows a message and is dropped. The two load methods do not check
    /// it.
    /// </summary>
    public bool IsUpdating {
      get { return _IsUpdating; }
      set {
        if (value != IsUpdating) {
          _IsUpdating = value;
          RaisePropertyChanged(() => IsUpdating);
        }
      }
    }

    #endregion

    #region Add Command

    private RelayCommand _AddCommand;

    /// <summary>
    /// Gets the Add command.
    /// </summary>
    public RelayCommand AddCommand {
      get {
        return _AddCommand;
      }
      set {
        _AddCommand = value;
        RaisePropertyChanged(() => AddCommand);
      }
    }

    private bool AddCommandCanExecute() {
      // Needs a selected unlinked record and a non-zero RepId.
      return SelectedICDRecord != null && RepId != 0;
    }

    private void AddCommandExecute() {
      if (!AddCommandCanExecute()) {
        return;
      }
      AddRepICDRecord();
    }
    #endregion

    #region Remove Command

    private RelayCommand _RemoveCommand;

    /// <summary>
    /// Gets the Remove command.
    /// </summary>
    public RelayCommand RemoveCommand {
      get {
        return _RemoveCommand;
      }
      set {
        _RemoveCommand = value;
        RaisePropertyChanged(() => RemoveCommand);
      }
    }

    private bool RemoveCommandCanExecute() {
      return SelectedRepICDRecord != null;
    }

    private void RemoveCommandExecute() {
      if (!RemoveCommandCanExecute())
      {
        return;
      }
      RemoveRepICDRecord();
    }
    #endregion

    #region Next Command

    private RelayCommand _NextCommand;

    public RelayCommand NextCommand {
      get {
        return _NextCommand;
      }
      set {
        _NextCommand = value;
        RaisePropertyChanged(()=> NextCommand);
      }
    }

    private bool NextCommandCanExecute() {
      // Example: with 3 records and the second selected, IndexOf gives 1 and 3 > 2, so Next is
      // allowed; with the third selected, 3 > 3 fails. A selection not in the list gives IndexOf
      // -1, so Next is allowed and moves to index 0.
      return ICDRecords != null && ICDRecords.Any() && (SelectedICDRecord == null || ICDRecords.Count > ICDRecords.IndexOf(SelectedICDRecord) + 1);
    }

    private void NextCommandExecute() {
      if (NextCommandCanExecute()) {
        
        // With nothing selected, Next selects the first record instead of moving.
        if (SelectedICDRecord == null) {
          SelectedICDRecord = ICDRecords.First();
          return;
        }

        var currentIndex = ICDRecords.IndexOf(SelectedICDRecord);

        SelectedICDRecord = ICDRecords[currentIndex + 1];

        return;
      }

    }
      #endregion

    #region Previous Command

    private RelayCommand _PreviousCommand;

    public RelayCommand PreviousCommand {
      get {
        return _PreviousCommand;
      }
      set {
        _PreviousCommand = value;
        RaisePropertyChanged(() => PreviousCommand);
      }
    }

    private bool PreviousCommandCanExecute() {
      // Allowed with no selection or when the selected index is above 0; an index of -1, for a
      // record not in the list, blocks it.
      return ICDRecords != null && ICDRecords.Any() && (SelectedICDRecord == null || ICDRecords.IndexOf(SelectedICDRecord) > 0);
    }

    private void PreviousCommandExecute() {
      if (PreviousCommandCanExecute()) {

        // As with Next, no selection means the first record is chosen.
        if (SelectedICDRecord == null) {
          SelectedICDRecord = ICDRecords.First();
          return;
        }

        var currentIndex = ICDRecords.IndexOf(SelectedICDRecord);

        SelectedICDRecord = ICDRecords[currentIndex - 1];

        return;
      }

    }

    #endregion
    #endregion

    #region ICD

    /// <summary>
    /// Holds the latest unlinked-records request so that a newer search can cancel it if it is
    /// still busy.
    /// </summary>
    private WebClient loadICDWebClient;

    private ICDRecordCollection _ICDRecords;

    private ICDRecordCollection _RepICDRecords;

    /// <summary>
    /// Unlinked records for the current search. It is replaced on each completed search and changed
    /// in place by add and remove completions.
    /// </summary>
    public ICDRecordCollection ICDRecords {
      get { return _ICDRecords; }
      set {
        if (!Equals(value, ICDRecords)) {
          _ICDRecords = value;
          RaisePropertyChanged(() => ICDRecords);
        }
      }
    }

    /// <summary>
    /// Records already linked to the rep, loaded once at construction.
    /// </summary>
    public ICDRecordCollection RepICDRecords {
      get { return _RepICDRecords; }
      set {
        if (!Equals(value, RepICDRecords)) {
          _RepICDRecords = value;
          RaisePropertyChanged(() => RepICDRecords);
        }
      }
    }

    private ICDRecord _SelectedICDRecord;

    public ICDRecord SelectedICDRecord {
      get { return _SelectedICDRecord; }
      set {
        if (!Equals(value, SelectedICDRecord)) {
          _SelectedICDRecord = value;
          RaisePropertyChanged(() => SelectedICDRecord);
        }
      }
    }

    private ICDRecord _selectedRepICDRecord;

    public ICDRecord SelectedRepICDRecord {
      get { return _selectedRepICDRecord; }
      set {
        if (!Equals(value, SelectedRepICDRecord)) {
          _selectedRepICDRecord = value;
          RaisePropertyChanged(() => SelectedRepICDRecord);
        }
      }
    }

    /// <summary>
    /// The record id comes from SelectedRepICDRecord at call time; RemoveCommandExecute only calls
    /// this when it is non-null.
    /// </summary>
    private void RemoveRepICDRecord() {
      if (IsUpdating) {
        MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
        return;
      }
      IsUpdating = true;

      // Each add or remove uses a new client, which its completion handler unsubscribes and
      // disposes.
      var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
      wc.DownloadStringCompleted += RemoveRepICDRecord_wc_DownloadStringCompleted;

      wc.DownloadStringAsync(
          RalreTra.Shared.WebFactory.BuildUri(
              "api/ICD/removeRepICDRecord/?RepID=" + RepId.ToString() + "&ICDRecordID=" + SelectedRepICDRecord.ICDRecordId.ToString()));
    }

    /// <summary>
    /// IsUpdating is cleared first, so an error or a null result also allows the next add or
    /// remove.
    /// </summary>
    private void RemoveRepICDRecord_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e) {
      IsUpdating = false;
      var wc = (WebClient)sender;
      wc.DownloadStringCompleted -= RemoveRepICDRecord_wc_DownloadStringCompleted;

      if (e.Error == null) {
        var data = e.Result;
        // The response is read as the unlinked record, and it is matched by ICDRecordId rather
        // than by reference because deserializing creates a new instance.
        var RepICDRecord = JsonConvert.DeserializeObject<ICDRecord>(data);
        if (RepICDRecord != null) {
          // It is appended to the end of the unlinked list whatever the current search string is,
          // and only when that list has loaded.
          if (ICDRecords != null) ICDRecords.Add(RepICDRecord);
          var items = RepICDRecords.Where(v => v.ICDRecordId == RepICDRecord.ICDRecordId);
          if (items.Any()) {
            RepICDRecords.Remove(items.First());
          }
        }
      } else {
        // On an error both collections stay as they were.
        WebErrorHelper.ProcessWebError(e.Error);
      }
      wc.Dispose();
    }

    private void AddRepICDRecord() {
      if (IsUpdating) {
        MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
        return;
      }
      IsUpdating = true;

      var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
      wc.DownloadStringCompleted += AddRepICDRecord_wc_DownloadStringCompleted;

      wc.DownloadStringAsync(
          RalreTra.Shared.WebFactory.BuildUri(
              "api/ICD/addRepICDRecord/?RepID=" + RepId.ToString() + "&ICDRecordID=" + SelectedICDRecord.ICDRecordId.ToString()));
    }

    /// <summary>
    /// Works like the remove handler in reverse: the returned record is added to RepICDRecords and
    /// the first unlinked entry with the same ICDRecordId is removed.
    /// </summary>
    private void AddRepICDRecord_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e) {
      IsUpdating = false;
      var wc = (WebClient)sender;
      wc.DownloadStringCompleted -= AddRepICDRecord_wc_DownloadStringCompleted;

      if (e.Error == null) {
        var data = e.Result;
        var RepICDRecord = JsonConvert.DeserializeObject<ICDRecord>(data);
        if (RepICDRecord != null) {
          RepICDRecords.Add(RepICDRecord);
          var items = ICDRecords.Where(v => v.ICDRecordId == RepICDRecord.ICDRecordId);
          if (items.Any()) {
            ICDRecords.Remove(items.First());
          }
        }
      } else {
        WebErrorHelper.ProcessWebError(e.Error);
      }
      wc.Dispose();
    }

    private void LoadICDRecordsNotLinked() {
      // Cancelling a busy earlier load makes its completion handler see Cancelled, so it only
      // disposes its client and cannot overwrite newer results.
      if (loadICDWebClient != null && loadICDWebClient.IsBusy) {
        loadICDWebClient.CancelAsync();
      }

      // The overlay covers the list while results load.
      Message = "Loading Matches...";
      ShowMessageOverlay = true;

      var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
      loadICDWebClient = wc;
      wc.DownloadStringCompleted += IcdRecords_wc_DownloadStringCompleted;

      // A null SearchString is sent as an empty string, and the value is escaped for use in the
      // query string.
      wc.DownloadStringAsync(
          RalreTra.Shared.WebFactory.BuildUri(
              "api/ICD/ICDRecordsNotLinkedByRepId/?RepID=" + RepId.ToString() + "&searchstring=" + Uri.EscapeDataString(SearchString ?? "")));
    }

    /// <summary>
    /// Handles both the constructor's load and every debounced search reload.
    /// </summary>
    private void IcdRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
    {
      var wc = (WebClient)(sender);
      wc.DownloadStringCompleted -= IcdRecords_wc_DownloadStringCompleted;

      if (e.Cancelled)
      {
        wc.Dispose();
        return;
      }
      if (e.Error == null)
      {
        // Replaces the whole list, so any earlier add or remove edits to the old collection are
        // dropped.
        ICDRecords = JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);
        // A non-empty result selects its first record and hides the overlay; an empty one clears
        // the selection and shows "No Matches Found".
        if (ICDRecords.Any()) {
          SelectedICDRecord = ICDRecords.First();
          ShowMessageOverlay = false;
        } else {
          SelectedICDRecord = null;
          Message = "No Matches Found";
          ShowMessageOverlay = true;
        }
      }
      else
      {
        WebErrorHelper.ProcessWebError(e.Error);
      }
      wc.Dispose();
    }

    /// <summary>
    /// Not cancelled or tracked, since it runs only once, from the constructor.
    /// </summary>
    private void LoadRepICDRecords() {
      var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
      wc.DownloadStringCompleted += RepICDRecords_wc_DownloadStringCompleted;

      wc.DownloadStringAsync(
          RalreTra.Shared.WebFactory.BuildUri(
              "api/ICD/ICDRecordsLinkedByRepId/?RepId=" + RepId.ToString()));
    }

    private void RepICDRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
    {
      var wc = (WebClient)(sender);
      wc.DownloadStringCompleted -= RepICDRecords_wc_DownloadStringCompleted;

      if (e.Error == null)
      {
        RepICDRecords = JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);
      }
      else
      {
        WebErrorHelper.ProcessWebError(e.Error);
      }
      wc.Dispose();
    }

    #endregion

    #region FilterOptions

    private bool _ShowSubAgents;

    public bool ShowSubAgents {
      get {
        return _ShowSubAgents;
      }
      set {
        // A real change triggers the same debounced reload as a change to the search text.
        if (!Equals(value, ShowSubAgents) && value != ShowSubAgents) {
          _ShowSubAgents = value;
          RaisePropertyChanged(() => ShowSubAgents);

          StartSearchWait();
        }
      }
    }

    #region SearchString
    private BackgroundWorker searchBw = null;

    /// <summary>
    /// Computed from SearchString and SearchFocused, so both setters raise a change for it as well.
    /// </summary>
    public bool ShowSearchWatermark {
      get {
        return string.IsNullOrWhiteSpace(SearchString) && !SearchFocused;
      }
    }

    private bool _SearchFocused;

    public bool SearchFocused {
      get {
        return _SearchFocused;
      }
      set {
        if (!Equals(value, SearchFocused)) {
          _SearchFocused = value;
          RaisePropertyChanged(() => SearchFocused);
          RaisePropertyChanged(() => ShowSearchWatermark);
        }
      }
    }

    private string _searchString;

    public string SearchString {
      get {
        return _searchString;
      }
      set {
        if (!string.Equals(value, SearchString)) {
          _searchString = value;
          RaisePropertyChanged(() => SearchString);
          RaisePropertyChanged(() => ShowSearchWatermark);

          // Each keystroke restarts the wait, so a reload runs only after typing pauses.
          StartSearchWait();
        }
      }
    }

    #endregion

    /// <summary>
    /// The overlay starts visible with the "Search for ICD" message until the first load completes.
    /// </summary>
    private bool _ShowMessageOverlay = true;

    public bool ShowMessageOverlay {
      get {
        return _ShowMessageOverlay;
      }
      set {
        if (!Equals(value, ShowMessageOverlay)) {
          _ShowMessageOverlay = value;
          RaisePropertyChanged(() => ShowMessageOverlay);
        }
      }
    }

    private string _Message = "Search for ICD";

    public string Message {
      get {
        return _Message;
      }
      set {
        if (!string.Equals(value, Message)) {
          _Message = value;
          RaisePropertyChanged(() => Message);
        }
      }
    }

    #region Wait

    /// <summary>
    /// Debounce: each call cancels the pending worker and starts a new one that sleeps 125 ms and
    /// then checks for cancellation. Example: typing "a" and then "ab" 50 ms apart cancels the
    /// first worker during its sleep, so only the second reloads, 125 ms after the last keystroke.
    /// </summary>
    private void StartSearchWait() {
      if (searchBw != null && searchBw.IsBusy) {
        searchBw.CancelAsync();
      }

      searchBw = new BackgroundWorker { WorkerSupportsCancellation = true };

      searchBw.DoWork += (s, e) => {
        Thread.Sleep(125);
        if (((BackgroundWorker)s).CancellationPending) {
          e.Cancel = true;
        }
      };

      // BackgroundWorker raises RunWorkerCompleted on the synchronization context captured by
      // RunWorkerAsync, so when a binding set the property, the reload and its property changes
      // run on the UI thread.
      searchBw.RunWorkerCompleted += (s, e) => {
        if (e.Cancelled) {
          return;
        }

        LoadICDRecordsNotLinked();
      };

      searchBw.RunWorkerAsync();
    }

    #endregion

    #endregion

    #region Disposable

    /// <summary>
    /// Disposes the four commands, each only when it is non-null.
    /// </summary>
    protected override void DoDispose(bool disposing) {
      if (disposing) {
        if (AddCommand != null) {
          AddCommand.Dispose();
        }
        if (RemoveCommand != null)
        {
          RemoveCommand.Dispose();
        }
        if (PreviousCommand != null) {
          PreviousCommand.Dispose();
        }
        if (NextCommand != null) {
          NextCommand.Dispose();
        }
      }
    }

    #endregion

  }
}
