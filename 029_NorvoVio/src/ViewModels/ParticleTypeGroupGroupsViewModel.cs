/*
 * Backs a window that lists particle type group groups from the lookup maintenance web API, with
 * commands to create, edit and close. The list is requested as soon as the object is built. New
 * and Edit open a ParticleTypeGroupGroupWindow modally and, once ShowDialog returns, request the
 * whole list again, so a change made in the dialog shows up when that reply arrives.
 * SelectedParticleTypeGroupGroup, set from the view, decides which record Edit opens.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class ParticleTypeGroupGroupsViewModel : ViewModelBase
    {
        #region Constructor
        public ParticleTypeGroupGroupsViewModel()
        {
            SetupCommands();
            LoadParticleTypeGroupGroups();
        }

        #region Setup Commands
        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            NewCommand = new RelayCommand(NewCommandExecute);
            EditCommand = new RelayCommand(EditCommandExecute);
        }
        #endregion Setup Commands

        #endregion Constructor

        #region NewCommand
        private RelayCommand _NewCommand;
        public RelayCommand NewCommand
        {
            get
            {
                return _NewCommand;
            }
            set
            {
                _NewCommand = value;
                RaisePropertyChanged(()=>NewCommand);
            }
        }
        /// <summary>
        /// Always true, so a new record can be started with nothing selected.
        /// </summary>
        private bool NewCommandCanExecute()
        {
            return true;
        }
        private void NewCommandExecute()
        {
            if (!NewCommandCanExecute())
            {
                return;
            }
            NewParticleTypeGroupGroup();
        }
        #endregion NewCommand

        #region EditCommand
        private RelayCommand _EditCommand;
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
            return SelectedParticleTypeGroupGroup != null;
        }
        /// <summary>
        /// With no selection the user gets a message instead of a dialog;
        /// EditParticleTypeGroupGroup repeats the null check for callers that reach it directly.
        /// </summary>
        private void EditCommandExecute()
        {
            if (EditCommandCanExecute())
            {
                EditParticleTypeGroupGroup();
                return;
            }
            MessageBox.Show("Please select a Particle Type Group Group to edit");
        }
        #endregion EditCommand

        #region CloseCommand
        private RelayCommand _CloseCommand;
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
            if(CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }

        }
        public event EventHandler CloseView;
        #endregion CloseCommand

        #region New View
        /// <summary>
        /// ShowDialog blocks until the dialog closes, so the reload runs only afterwards, and it
        /// runs even when the dialog was closed without saving.
        /// </summary>
        public void NewParticleTypeGroupGroup()
        {
            var ptgatw = new ParticleTypeGroupGroupWindow();
            ptgatw.NewParticleTypeGroupGroup();
            ptgatw.ShowDialog();
            LoadParticleTypeGroupGroups();
        }

        #endregion New View

        #region Edit View
        public void EditParticleTypeGroupGroup()
        {
            if (SelectedParticleTypeGroupGroup == null)
            {
                return;
            }
            var ptgatw = new ParticleTypeGroupGroupWindow();
            ptgatw.LoadParticleTypeGroupGroup(SelectedParticleTypeGroupGroup.Id);
            ptgatw.ShowDialog();
            // The reload replaces ParticleTypeGroupGroups with new objects;
            // SelectedParticleTypeGroupGroup still refers to the object from the previous list
            // until the view changes it.
            LoadParticleTypeGroupGroups();
        }
        #endregion Edit View

        #region SelectedParticleTypeGroup

        private ParticleTypeGroupGroup _SelectedParticleTypeGroupGroup;

        public ParticleTypeGroupGroup SelectedParticleTypeGroupGroup
        {
            get { return _SelectedParticleTypeGroupGroup; }
            set
            {
                if (!Equals(value, SelectedParticleTypeGroupGroup))
                {
                    _SelectedParticleTypeGroupGroup = value;
                    RaisePropertyChanged(()=>SelectedParticleTypeGroupGroup);
                }
            }
        }
        #endregion SelectedParticleTypeGroup

        #region Particle Type Group
        private void LoadParticleTypeGroupGroups()
        {
            // Each call uses its own client, which the completion handler unhooks and disposes.
            // Two loads started close together each assign the list when their reply arrives, so
            // the reply that arrives last sets the list.
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroupGroups_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ParticleTypeGroupGroups"));
        }

        void LoadParticleTypeGroupGroups_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroupGroups_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ParticleTypeGroupGroups =
                    JsonConvert.DeserializeObject<List<ParticleTypeGroupGroup>>(e.Result);
            }
            else
            {
                // On failure the list keeps its previous contents, which are null before the first
                // successful load.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private List<ParticleTypeGroupGroup> _ParticleTypeGroupGroups;
        public List<ParticleTypeGroupGroup> ParticleTypeGroupGroups
        {
            get { return _ParticleTypeGroupGroups; }
            set
            {
                if (!Equals(value, ParticleTypeGroupGroups))
                {
                    _ParticleTypeGroupGroups = value;
                    RaisePropertyChanged(()=>ParticleTypeGroupGroups);
                }
            }
        }
        #endregion Particle Type Group

        /// <summary>
        /// Only the three commands are disposed; a load still in flight disposes its own client
        /// when it completes.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (NewCommand != null)
                {
                    NewCommand.Dispose();
                }

                if (EditCommand != null)
                {
                    EditCommand.Dispose();
                }

                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                }
            }
        }

    }
}
