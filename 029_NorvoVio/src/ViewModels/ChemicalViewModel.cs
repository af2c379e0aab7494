/*
 * Maintains the chemical lookup table: it downloads all chemicals into a list, loads the chosen
 * one for editing and posts edits back to the server. Each selection fetches a fresh record and
 * deserializes the same response twice, giving Chemical for editing and OrigChemical as an
 * independent baseline for HasChanges. Leaving a record with unsaved edits, by picking another or
 * by closing, prompts Yes/No/Cancel. A Yes answer starts an asynchronous save and stores the
 * pending action (the new selection or the close) in a field, which the upload completion handler
 * finishes. IsSaving blocks overlapping saves and blocks closing while a save is in flight.
 */
namespace NorvoVio.ViewModels
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using Newtonsoft.Json;
    using RalreTra.Shared;
    using ObvoTia.Helpers;
    using RalreTra.ViewModels;
    using NorvoVio.Models;
    using NorvoVio.Helpers;
    #endregion

    #region Using Directives
    using System.Windows;
    using NorvoVio.TableMaintenanceWindows;
    using RalreTra.Controls;
    #endregion

    public class ChemicalViewModel : ViewModelBase
    {
        #region Fields
        #endregion

        #region Properties

        #region Property ==> IsSaving
        /// <summary>
        /// True from the start of UpdateChemical until its completion handler runs. Both CloseSave
        /// and UpdateChemical check it.
        /// </summary>
        private bool _IsSaving;

        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value == this.IsSaving) return;
                _IsSaving = value;
                RaisePropertyChanged(() => IsSaving);
            }
        }
        #endregion



        #endregion

        #region Constructor

        public ChemicalViewModel()
        {
            SetupCommands();
            // This only fills the list. Nothing is editable until SelectedChemical is set and
            // LoadChemical returns.
            LoadLookups();
        }

        #endregion

        #region Commands

        private void SetupCommands()
        {
            this.UpdateCommand = new RelayCommand(() => UpdateCommandExecute());
            this.AddNewWindowCommand = new RelayCommand(() => AddNewWindowCommandExecute());
        }

        #region Property ==> AddCommand

        private RelayCommand _AddNewWindowCommand;

        public RelayCommand AddNewWindowCommand
        {
            get { return _AddNewWindowCommand; }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        private void AddNewWindowCommandExecute()
        {
            AddChemicalWindow wnd = new AddChemicalWindow();
            wnd.ShowDialog();
            // The list is reloaded after the modal add window closes, so a new chemical appears.
            // This also clears the current Chemical and OrigChemical.
            LoadChemicals();
        }
        #endregion
        #region Public Method ==> CloseSave

        /// <summary>
        /// When this is true, the upload completion handler raises CloseView after a successful
        /// save. The flag is cleared at the end of every upload completion.
        /// </summary>
        private bool _closeSave = false;
        /// <summary>
        /// Returns true only when the view may close now: no save is running, and either nothing
        /// changed or the user answered No. Yes starts a save and returns false, leaving the close
        /// to the save's completion handler. Any other answer clears the flag and returns false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            // The flag is set before the prompt so that a save started by a Yes answer ends by
            // closing the view.
            _closeSave = true;

            if (!HasChanges())
            {
                return true;
            }

            var r = SavePromptWindow.Show("Save Changes?", "Yes", "No", caption: "Do you wish to save changes?", closePromptOnDecision: true, cancelEnabled: true);

            if (r == MessageBoxResult.No)
            {
                return true;
            }
            if (r == MessageBoxResult.Yes)
            {
                UpdateChemical();      
            }
            else
            {
                _closeSave = false;
            }

            return false;
        }

        #endregion

        #region Check for Changes

        public bool HasChanges()
        {
            // Compares the edited copy with a baseline deserialized from the same server reply.
            // LoadChemicals sets both to null.
            return ChangeTrackingHelper.HasChanges<Chemical>(this.OrigChemical, this.Chemical);
        }

        #endregion

        #region Property ==> Update
        private RelayCommand _UpdateCommand;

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
            return HasChanges();
        }

        /// <summary>
        /// Saves only when a change is detected; otherwise it tells the user no changes were found.
        /// </summary>
        private void UpdateCommandExecute()
        {            
            if (UpdateCommandCanExecute())
            {
                UpdateChemical(); 
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }

        #endregion



        #endregion

        #region Load Methods

 

        private void LoadLookups()
        {            
            LoadChemicals();
        }

        private void LoadChemicals()
        {
            // Clearing both copies makes ChemicalSelected false until a chemical is loaded again.
            this.OrigChemical = null;
            this.Chemical = null;

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_AllChemicals_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AllChemicals/"));
        }

        private void wc_AllChemicals_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_AllChemicals_DownloadStringCompleted;

            if (e.Error == null)
            {
                Chemicals = JsonConvert.DeserializeObject<List<Chemical>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadChemical()
        {
            // No request is made while nothing is selected, for example during the null step of
            // ReselectChemical.
            if (SelectedChemical == null)
            {
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Chemical_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/GetChemical/?id=" + SelectedChemical.ChemicalID.ToString()));
        }

        private void wc_Chemical_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Chemical_DownloadStringCompleted;

            if (e.Error == null)
            {
                var reloadedChemical = JsonConvert.DeserializeObject<Chemical>(e.Result);
                // Deserializing the same text a second time gives a separate object, so edits to
                // Chemical never alter the OrigChemical baseline.
                OrigChemical = JsonConvert.DeserializeObject<Chemical>(e.Result);
                Chemical = reloadedChemical;

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        #endregion




        #region Properties

        #region Property ==> Chemicals
        private List<Chemical> _Chemicals;

        public List<Chemical> Chemicals
        {
            get { return _Chemicals; }
            set
            {
                if (!object.Equals(value, Chemicals))
                {
                    _Chemicals = value;
                    RaisePropertyChanged(() => Chemicals);
                }
            }
        }
        #endregion



        #region Property ==> ChemicalSelected
        /// <summary>
        /// Derived from Chemical; the Chemical setter raises this notification alongside its own.
        /// </summary>
        public bool ChemicalSelected
        {
            get { return Chemical == null ? false : true; }
        }
        #endregion



        #region Property ==> Chemical
        private Chemical _Chemical;

        public Chemical Chemical
        {
            get { return _Chemical; }
            set
            {
                if (!object.Equals(value, Chemical))
                {
                    _Chemical = value;
                    RaisePropertyChanged(() => Chemical);
                    RaisePropertyChanged(() => ChemicalSelected);
                }
            }
        }
        #endregion



        #region Property ==> OrigChemical
        private Chemical _origChemical;

        public Chemical OrigChemical
        {
            get { return _origChemical; }
            set
            {
                if (!object.Equals(value, _origChemical))
                {
                    _origChemical = value;
                    RaisePropertyChanged(() => OrigChemical);
                }
            }
        }
        #endregion



        #region Property ==> SelectedChemical
        /// <summary>
        /// Holds the chemical the user picked before answering Yes to the save prompt. The upload
        /// completion handler applies it after a successful save and always clears it.
        /// </summary>
        private Chemical newChemicalselection;
        private Chemical _selectedChemical;

        public Chemical SelectedChemical
        {
            get { return _selectedChemical; }
            set
            {
                if (!object.Equals(value, SelectedChemical))
                {
                    // The switch is immediate when nothing was selected before or the current
                    // record is unchanged; otherwise the user is asked first.
                    if (SelectedChemical == null || !HasChanges())
                    {
                        _selectedChemical = value;
                        RaisePropertyChanged(() => SelectedChemical);
                        LoadChemical();
                    }
                    else
                    {
                        var r = SavePromptWindow.Show("Save Changes?", "Yes", "No", caption: "Do you wish to save changes?", closePromptOnDecision: true, cancelEnabled: true);
                        if (r == MessageBoxResult.No)
                        {
                            _selectedChemical = value;
                            RaisePropertyChanged(() => SelectedChemical);
                            LoadChemical();
                            return;
                        }
                        else if (r == MessageBoxResult.Yes)
                        {
                            // The backing field still holds the old selection while the save runs,
                            // so a save that returns errors leaves the old record in place.
                            this.newChemicalselection = value;

                            UpdateChemical();
                        }
                        else if (r == MessageBoxResult.Cancel)
                        {
                            // Cancel keeps the old record. ReselectChemical announces the old
                            // value again so the view returns to it.
                            ReselectChemical();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the field directly, bypassing the setter, so no prompt or LoadChemical runs. It
        /// announces null, then restores the original after a 125 ms sleep on a worker thread and
        /// announces it again, so bindings see two real value changes.
        /// </summary>
        private void ReselectChemical()
        {
            var currChemical = SelectedChemical;
            _selectedChemical = null;
            RaisePropertyChanged(() => SelectedChemical);

            var b = new BackgroundWorker();
            b.DoWork += delegate (object s, DoWorkEventArgs e)
            {
                System.Threading.Thread.Sleep(125);
            };
            b.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e)
            {
                // RunWorkerCompleted runs on the thread that called RunWorkerAsync when that
                // thread has a synchronization context, such as the UI thread.
                _selectedChemical = currChemical;
                RaisePropertyChanged(() => SelectedChemical);
            };
            b.RunWorkerAsync();
        }
        #endregion

    



        #endregion

        #region Update Chemical

        private void UpdateChemical()
        {
            // A second call while a save is in flight is ignored. The whole Chemical object is
            // serialized as the request body.
            if (IsSaving) return;
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Chemical_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateChemical/"), JsonConvert.SerializeObject(Chemical));

        }

        private void Chemical_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= Chemical_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                var returned = JsonConvert.DeserializeObject<Chemical>(e.Result);
                // The server's reply replaces Chemical even when it carries errors, and its
                // HasErrors flag decides what happens next.
                this.Chemical = returned;
                if (returned != null)
                {
                    if (!returned.HasErrors)
                    {
                        // The baseline is reset from the reply only on success, so HasChanges
                        // becomes false for the saved record.
                        OrigChemical = JsonConvert.DeserializeObject<Chemical>(e.Result);
                        ShowMessage("Chemical Updated");
                        if (this.newChemicalselection != null)
                        {
                            // The pending selection from a Yes answer is written to the field
                            // directly so the setter's prompt is skipped. The new record is then
                            // loaded.
                            _selectedChemical = this.newChemicalselection;
                            RaisePropertyChanged(() => SelectedChemical);
                            LoadChemical();
                        }
                        if (this._closeSave == true)
                        {
                            CloseView(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // When the server reports validation errors, the selection is announced
                        // again and any pending close is dropped.
                        ReselectChemical();
                        this._closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectChemical();
            }
            // Both pending actions are cleared on every outcome, so a later save neither closes
            // the view nor switches records unexpectedly.
            this._closeSave = false;
            this.newChemicalselection = null;
            wc.Dispose();
            // The list reloads after a successful upload, which clears Chemical and OrigChemical
            // again; a failed one keeps the edits and the errors on screen.
            if (e.Error == null && Chemical != null && !Chemical.HasErrors)
                LoadChemicals();
        }

        public event EventHandler CloseView;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        #endregion

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the two commands created in SetupCommands.
                UpdateCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }
    }
}
