/*
 * Lets a user pick a sample type and move particle types between two lists: the ones linked to it
 * and the ones not linked. The constructor builds the commands and asks the server for the active
 * sample types. Setting SelectedSampleType starts two async WebClient downloads, one for each
 * particle type list. Each completion handler deserializes the JSON into its property, unhooks
 * itself and disposes the client. The Add and Remove commands send one link or unlink request at a
 * time, guarded by IsUpdating, and then move the returned item between the two local collections
 * instead of reloading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalreTra.ViewModels;
using NorvoVio.Models;
using RalreTra.Shared;
using Newtonsoft.Json;
using System.Net;
using ObvoTia.Helpers;
using System.Windows;

namespace NorvoVio.ViewModels
{
    public class SampleTypeParticleTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// True from the moment an add or remove request is sent until its completion handler runs,
        /// so a second request cannot start while one is pending.
        /// </summary>
        bool _IsUpdating;
        RelayCommand _AddCommand;
        RelayCommand _RemoveCommand;
        /// <summary>
        /// SetupCommands runs first so the bindings have commands at once. LoadSampleTypes only
        /// starts a download, so SampleTypes stays null until the response arrives.
        /// </summary>
        public SampleTypeParticleTypeViewModel()
        {
            SetupCommands();
            LoadLookups();
        }
        void LoadLookups()
        {
            LoadSampleTypes();
        }

        private void SetupCommands()
        {
            // No can-execute delegate is passed here, so the selection checks run inside the
            // execute methods instead. A click without the needed selection does nothing.
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }
        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set
            {
                // Change notification is raised only when the value actually changes.
                if (value != IsUpdating)
                {
                    _IsUpdating = value;
                    RaisePropertyChanged(() => IsUpdating);
                }
            }
        }

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);

            }
        }
        /// <summary>
        /// Both selections are needed because the add request URL is built from
        /// SelectedSampleType.SampleTypeID and SelectedParticleType.ParticleTypeID.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return SelectedParticleType != null && SelectedSampleType != null;
        }
        private void AddCommandExecute()
        {
            if (!AddCommandCanExecute())
                return;
            AddSampleTypeParticleType();
        }
        public RelayCommand RemoveCommand
        {
            get { return _RemoveCommand; }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);

            }
        }
        /// <summary>
        /// Requires a selected item in the linked list, whose ParticleTypeID goes into the remove
        /// request.
        /// </summary>
        private bool RemoveCommandCanExecute()
        {
            return SelectedSampleTypeParticleType != null;
        }
        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute())
                return;
            RemoveSampleTypeParticleType();
        }
        #region LoadParticleTypes
        /// <summary>
        /// With no sample type selected, the list is cleared at once and no request is made.
        /// Otherwise the result is applied later by the completion handler, not by this method.
        /// </summary>
        private void LoadParticleTypes()
        {
            if (SelectedSampleType == null)
            {
                ParticleTypes = null;
                return;
            }
            // Each request gets its own client, and the handler is attached before
            // DownloadStringAsync so the completion cannot be missed.
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(ParticleTypes_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnParticleTypesNotLinkedByAT/?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString()));
        }

        void ParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // The handler unsubscribes itself and the client is disposed at the end, so each
            // client serves exactly one request.
            wc.DownloadStringCompleted -= ParticleTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The whole collection is replaced through the property setter, which raises
                // change notification for the bound view.
                ParticleTypes = JsonConvert.DeserializeObject<ParticleTypeCollection>(e.Result);
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
        #endregion
        /// <summary>
        /// Same request pattern as LoadParticleTypes, filling the list of particle types already
        /// linked to the selected sample type.
        /// </summary>
        private void LoadSampleTypeParticleTypes()
        {
            if (SelectedSampleType == null)
            {
                SampleTypeParticleTypes = null;
                return;
            }
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(SampleTypeParticleTypes_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnParticleTypesByST/?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString()));
        }

        void SampleTypeParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SampleTypeParticleTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                SampleTypeParticleTypes = JsonConvert.DeserializeObject<ParticleTypeCollection>(e.Result);
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
       
        /// <summary>
        /// Change notification is raised only when the value differs; a new deserialized collection
        /// always counts as a new value.
        /// </summary>
        public ParticleTypeCollection ParticleTypes
        {
            get { return _ParticleTypes; }
            set
            {
                if (!Equals(value, ParticleTypes))
                {
                    _ParticleTypes = value;
                    RaisePropertyChanged(() => ParticleTypes);
                }
            }
        }
        public ParticleTypeCollection SampleTypeParticleTypes
        {
            get { return _SampleTypeParticleTypes; }
            set
            {
                if (!Equals(value, SampleTypeParticleTypes))
                {
                    _SampleTypeParticleTypes = value;
                    RaisePropertyChanged(() => SampleTypeParticleTypes);
                }
            }
        }
        public ParticleType ParticleType
        {
            get { return _ParticleType; }
            set
            {
                if (!Equals(value, ParticleType))
                {
                    _ParticleType = value;
                    RaisePropertyChanged(() => ParticleType);
                }
            }
        }
        public ParticleType SelectedParticleType
        {
            get { return _SelectedParticleType; }
            set
            {
                if (!Equals(value, SelectedParticleType))
                {
                    _SelectedParticleType = value;
                    RaisePropertyChanged(() => SelectedParticleType);
                }
            }
        }
        ParticleTypeCollection _ParticleTypes;
        ParticleTypeCollection _SampleTypeParticleTypes;
        ParticleType _ParticleType;
        ParticleType _SelectedParticleType;
        string _FullName;
        public string FullName
        {
            get { return _FullName; }
            set
            {
                if (!Equals(value, FullName))
                {
                    _FullName = value;
                    RaisePropertyChanged(() => FullName);
                }
            }
        }
        #region SampleTypes
        /// <summary>
        /// Requests the active sample types; it is called only from LoadLookups during
        /// construction.
        /// </summary>
        private void LoadSampleTypes()
        {
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_SampleTypes_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveSampleTypes/"));
        }

        void wc_SampleTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_SampleTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                SampleTypes = JsonConvert.DeserializeObject<SampleTypeCollection>(e.Result);
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
        private SampleTypeCollection _SampleTypes;
        public SampleTypeCollection SampleTypes
        {
            get { return _SampleTypes; }
            set
            {
                if (!Equals(value, SampleTypes))
                {
                    _SampleTypes = value;
                    RaisePropertyChanged(() => SampleTypes);
                }
            }
        }
        private SampleType _SampleType;
        public SampleType SampleType
        {
            get { return _SampleType; }
            set
            {
                if (!Equals(value, SampleType))
                {
                    _SampleType = value;
                    RaisePropertyChanged(() => SampleType);
                }
            }
        }
        #endregion
        private ParticleType _selectedSampleTypeParticleType;
        public ParticleType SelectedSampleTypeParticleType
        {
            get { return _selectedSampleTypeParticleType; }
            set
            {
                if (!Equals(value, SelectedSampleTypeParticleType))
                {
                    _selectedSampleTypeParticleType = value;
                    RaisePropertyChanged(() => SelectedSampleTypeParticleType);
                }
            }
        }
        private SampleType _SelectedSampleType;
        public SampleType SelectedSampleType
        {
            get { return _SelectedSampleType; }
            set
            {
                if (!Equals(value, SelectedSampleType))
                {
                    // The field is set before the loads run because both Load methods read
                    // SelectedSampleType to build their URLs. Setting it to null clears both
                    // particle type lists without a request.
                    _SelectedSampleType = value;
                    RaisePropertyChanged(() => SelectedSampleType);
                    LoadParticleTypes();
                    LoadSampleTypeParticleTypes();
                }
            }
        }
        private void RemoveSampleTypeParticleType()
        {
            // Rejects the call while another add or remove is still pending, so the local lists
            // are not changed twice at once.
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            // The flag is set before the request and cleared at the top of the completion handler,
            // on success and on error alike.
            IsUpdating = true;
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RemoveSampleTypeParticleType_wc_DownloadStringCompleted);
            // For example, SampleTypeID 3 and ParticleTypeID 7 give
            // "api/lookupmaintenance/RemoveSampleTypeParticleType/?SampleTypeID=3&ParticleTypeID=7",
            // which is passed to BuildUri.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/RemoveSampleTypeParticleType/"
                + "?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString()
                + "&ParticleTypeID=" + SelectedSampleTypeParticleType.ParticleTypeID.ToString()
                ));
        }

        void RemoveSampleTypeParticleType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared first so the guard is released even when the request failed or the response
            // holds no item.
            IsUpdating = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RemoveSampleTypeParticleType_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The server answers with a ParticleType. A null result leaves both local lists
                // unchanged.
                ParticleType SampleTypeParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                if (SampleTypeParticleType != null)
                {
                    // The removed item moves from the linked list back to the unlinked one. The
                    // match is made by ParticleTypeID because the deserialized object is a new
                    // instance, not the one held in the list. For example, a returned ID 7 turns a
                    // linked list [4, 7, 9] into [4, 9] and adds 7 to ParticleTypes.
                    ParticleTypes.Add(SampleTypeParticleType);
                    // Only the first match is removed; if no item has that ID, the linked list is
                    // left as it is.
                    IEnumerable<ParticleType> items = from v in SampleTypeParticleTypes where v.ParticleTypeID == SampleTypeParticleType.ParticleTypeID select v;
                    if (items.Any())
                    {
                        SampleTypeParticleTypes.Remove(items.First());
                    }
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
        private void AddSampleTypeParticleType()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsUpdating = true;
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(addSampleTypeParticleType_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addSampleTypeParticleType/"
                + "?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString()
                + "&ParticleTypeID=" + SelectedParticleType.ParticleTypeID.ToString()
                ));
        }

        void addSampleTypeParticleType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared first so a failed add still lets the user try again.
            IsUpdating = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addSampleTypeParticleType_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ParticleType SampleTypeParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                if (SampleTypeParticleType != null)
                {
                    // Mirror of the remove handler: the returned item is added to the linked list,
                    // and the first unlinked item with the same ParticleTypeID is removed. For
                    // example, adding ID 5 moves it from ParticleTypes [2, 5] to
                    // SampleTypeParticleTypes.
                    SampleTypeParticleTypes.Add(SampleTypeParticleType);
                    IEnumerable<ParticleType> items = from v in ParticleTypes where v.ParticleTypeID == SampleTypeParticleType.ParticleTypeID select v;
                    if (items.Any())
                    {
                        ParticleTypes.Remove(items.First());
                    }
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        /// <summary>
        /// When disposing is true, both commands created in SetupCommands are disposed; nothing
        /// else is released here.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose();
                RemoveCommand.Dispose();
            }
        }
    }
}
