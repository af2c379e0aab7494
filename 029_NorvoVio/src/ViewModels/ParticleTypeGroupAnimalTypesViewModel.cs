/*
 * Backs a window that lists particle type groups and, for the selected group, the animal types
 * linked to it, using the lookup maintenance web API. The host calls LoadParticleTypeGroups, since
 * the constructor loads nothing. Choosing a group through SelectedParticleTypeGroup triggers
 * LoadLinkedAnimalTypes, whose replies are matched against _linkedAnimalTypesClient so only the
 * newest request fills the list. Add and Edit open ParticleTypeGroupAnimalTypeWindow as a modal
 * dialog, and when that window closes the linked list for the current group is fetched again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.TableMaintenanceWindows;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using System.Linq;
using System.Net;
using NorvoVio.Models;
using RalreTra.ViewModels;
using System.Runtime.CompilerServices;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class ParticleTypeGroupAnimalTypesViewModel : ViewModelBase
    {
        #region Local Data
        private RelayCommand _CloseCommand;
        private RelayCommand _AddCommand;
        private RelayCommand _EditCommand;
        // The client of the most recent linked animal types request; replies from older clients
        // are ignored.
        private WebClient _linkedAnimalTypesClient;
        #endregion Local Data

        #region Constructor
        public ParticleTypeGroupAnimalTypesViewModel()
        {
            SetupCommands();
        }

        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            EditCommand = new RelayCommand(EditCommandExecute);
        }
        #endregion Constructor

        #region CloseCommand
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(()=>CloseCommand);
            }
        }
        private bool CloseCommandCanExecute()
        {
            return true;
        }
        private void CloseCommandExecute()
        {
            if (!CloseCommandCanExecute())
            {
                return;
            }
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }

        }
        public event EventHandler CloseView;
        #endregion CloseCommand

        #region AddCommand
        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(()=>AddCommand);
            }
        }
        /// <summary>
        /// Add needs a selected group because the new link is created from that group's id and
        /// name; without one the command does nothing and shows no message.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return SelectedParticleTypeGroup != null;
        }
        private void AddCommandExecute()
        {
            if (!AddCommandCanExecute())
            {
                return;
            }
            // ShowDialog blocks until the window closes. The Closed handler wired just before it
            // then refreshes the linked list, whether or not anything was saved.
            var ptgatw = new ParticleTypeGroupAnimalTypeWindow();
            ptgatw.Closed += ptgatw_Closed;
            ptgatw.NewAnimalTypeParticleTypeGroup(SelectedParticleTypeGroup.Id,
                SelectedParticleTypeGroup.GroupName);
            ptgatw.ShowDialog();
        }

        /// <summary>
        /// Shared by Add and Edit. The handler is removed from the window so the window keeps no
        /// reference to this view model. The reload uses whatever group is selected at that moment
        /// and clears the list if none is.
        /// </summary>
        void ptgatw_Closed(object sender, EventArgs e)
        {
            var ptgatw = sender as ParticleTypeGroupAnimalTypeWindow;
            if (ptgatw != null)
            {
                ptgatw.Closed -= ptgatw_Closed;
            }

            LoadLinkedAnimalTypes();

        }
        #endregion AddCommand

        #region EditCommand
        public RelayCommand EditCommand
        {
            get
            {
                return _EditCommand;
            }
            set
            {
                _EditCommand = value;
                RaisePropertyChanged(()=>EditCommand);
            }
        }
        private bool EditCommandCanExecute()
        {
            return SelectedLinkedAnimalType != null;
        }
        /// <summary>
        /// Edit opens the dialog with the selected link's Id; unlike Add, a missing selection is
        /// reported with a message.
        /// </summary>
        private void EditCommandExecute()
        {
            if (EditCommandCanExecute())
            {
                var ptgatw = new ParticleTypeGroupAnimalTypeWindow();
                ptgatw.Closed += ptgatw_Closed;
                ptgatw.LoadAnimalTypeParticleTypeGroup(SelectedLinkedAnimalType.Id);
                ptgatw.ShowDialog();
                return;
            }
            MessageBox.Show("Please select Particle Type Group Animal Type to Edit");
        }
        #endregion EditCommand

        #region Particle Type Groups

        /// <summary>
        /// The linked list is emptied right away and is filled again only by a later
        /// LoadLinkedAnimalTypes, such as the one raised when the reselection below changes
        /// SelectedParticleTypeGroup.
        /// </summary>
        public void LoadParticleTypeGroups()
        {
            LinkedAnimalTypes = null;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroups_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ParticleTypeGroups/"));
        }

        void LoadParticleTypeGroups_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroups_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The selected id is read before ParticleTypeGroups is replaced, because the new
                // list is made of newly deserialized objects.
                int? particleTypeGroupId = null;
                if (SelectedParticleTypeGroup != null)
                {
                    particleTypeGroupId = SelectedParticleTypeGroup.Id;
                }

                ParticleTypeGroups = JsonConvert.DeserializeObject<IEnumerable<ParticleTypeGroup>>(e.Result);

                if (particleTypeGroupId != null)
                {
                    // Example: group 7 was selected and the new list still holds id 7, so that new
                    // instance becomes the selection; if the setter sees it as different, it
                    // fetches the linked animal types again. If id 7 is gone, the old selected
                    // object is left in place.
                    var ptg = from v in ParticleTypeGroups where v.Id == particleTypeGroupId.Value select v;
                    if (ptg.Any())
                    {
                        SelectedParticleTypeGroup = ptg.First();
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion Particle Type Groups

        #region Linked Animal Types
        public void LoadLinkedAnimalTypes()
        {
            // With no group selected, clearing _linkedAnimalTypesClient makes any pending reply
            // count as stale, so it is discarded when it arrives.
            if (SelectedParticleTypeGroup == null)
            {
                _linkedAnimalTypesClient = null;
                LinkedAnimalTypes = null;
                return;
            }
            var wc = WebFactory.ReturnWebClient();
            // Recording this client before starting makes every earlier request stale. Example:
            // choosing group A and then group B quickly starts two requests; if A's reply arrives
            // last, it no longer matches and is dropped, leaving B's links on screen.
            _linkedAnimalTypesClient = wc;
            wc.DownloadStringCompleted += LoadLinkedAnimalTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri("api/lookupmaintenance/LinkedAnimalTypeParticleTypeGroups/" +
                                    SelectedParticleTypeGroup.Id.ToString()));
        }

        void LoadLinkedAnimalTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadLinkedAnimalTypes_wc_DownloadStringCompleted;
            // A stale reply is disposed without touching the list and without reporting its error.
            if (!ReferenceEquals(wc, _linkedAnimalTypesClient))
            {
                wc.Dispose();
                return;
            }
            // Clearing the field marks that no request is pending; each request uses a new client,
            // so this one cannot match again anyway.
            _linkedAnimalTypesClient = null;
            if (e.Error == null)
            {
                LinkedAnimalTypes =
                    JsonConvert.DeserializeObject<ObservableCollection<ParticleTypeAnimalTypeInformation>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion Linked Animal Types

        #region Selected Particle Type Group

        private IEnumerable<ParticleTypeGroup> _particleTypeGroups;

        public IEnumerable<ParticleTypeGroup> ParticleTypeGroups
        {
            get { return _particleTypeGroups; }
            set
            {
                if (!Equals(value, ParticleTypeGroups))
                {
                    _particleTypeGroups = value;
                    RaisePropertyChanged(()=> ParticleTypeGroups);
                }
            }
        }

        private ParticleTypeGroup _selectedParticleTypeGroup;

        public ParticleTypeGroup SelectedParticleTypeGroup
        {
            get { return _selectedParticleTypeGroup; }
            set
            {
                // Each change of selection starts a new linked animal types request, and a null
                // selection clears the list instead.
                if (!Equals(value, SelectedParticleTypeGroup))
                {
                    _selectedParticleTypeGroup = value;
                    RaisePropertyChanged(()=>SelectedParticleTypeGroup);
                    LoadLinkedAnimalTypes();
                }
            }
        }

        #endregion Selected Particle Type Group


        #region Selected Particle Type Group Animal Types
        private ObservableCollection<ParticleTypeAnimalTypeInformation> _linkedAnimalTypes;

        public ObservableCollection<ParticleTypeAnimalTypeInformation> LinkedAnimalTypes
        {
            get { return _linkedAnimalTypes; }
            set
            {
                if (!Equals(value, LinkedAnimalTypes))
                {
                    _linkedAnimalTypes = value;
                    RaisePropertyChanged(()=>LinkedAnimalTypes);
                }
            }
        }

        private ParticleTypeAnimalTypeInformation _selectedLinkedAnimalType;

        public ParticleTypeAnimalTypeInformation SelectedLinkedAnimalType
        {
            get { return _selectedLinkedAnimalType; }
            set
            {
                if (!Equals(value, SelectedLinkedAnimalType))
                {
                    _selectedLinkedAnimalType = value;
                    RaisePropertyChanged(()=>SelectedLinkedAnimalType);
                }
            }
        }
        #endregion Selected Particle Type Group Animal Types

        /// <summary>
        /// Only the commands are disposed; a request still in flight disposes its own client when
        /// it completes.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                }

                if (AddCommand != null)
                {
                    AddCommand.Dispose();
                }

                if (EditCommand != null)
                {
                    EditCommand.Dispose();
                }
            }
        }
    }
}
