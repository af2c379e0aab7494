/*
 * Maintains particle type groups and which particle types belong to each, against a
 * lookup-maintenance web API. LoadParticleTypeGroups fetches the group list. Choosing a group
 * through SelectedParticleTypeGroup starts two asynchronous downloads, one for linked and one for
 * unlinked particle types, and each reply is kept only if that group is still selected. The link
 * and unlink commands call the server with the selected group and particle type. When the server
 * answers true, that particle type object moves between the two observable collections without a
 * reload. Add and Edit open a modal group window whose Closed event reloads the group list and
 * tries to keep the selection. Each request gets a WebClient from WebFactory, which its completion
 * handler unsubscribes from and disposes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using Newtonsoft.Json;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// View model for the group maintenance screen. It raises CloseView and leaves the actual
    /// closing to the view.
    /// </summary>
    public class ParticleTypeGroupsViewModel : ViewModelBase
    {
        public ParticleTypeGroupsViewModel() : base()
        {
            SetupCommands();
        }

        private RelayCommand _LinkParticleTypeCommand;
        private RelayCommand _UnlinkParticleTypeCommand;
        private RelayCommand _CloseCommand;
        private RelayCommand _AddCommand;
        private RelayCommand _EditCommand;
        private RelayCommand _EditGroupAnimalTypesCommand;
        private RelayCommand _EditParticleTypeGroupGroupsCommand;

        /// <summary>
        /// Each RelayCommand gets only an execute action. The matching CanExecute methods are
        /// checked inside those actions instead.
        /// </summary>
        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            EditCommand = new RelayCommand(EditCommandExecute);
            LinkParticleTypeCommand = new RelayCommand(LinkParticleTypeCommandExecute);
            UnlinkParticleTypeCommand = new RelayCommand(UnlinkParticleTypeCommandExecute);
            EditGroupAnimalTypesCommand = new RelayCommand(EditGroupAnimalTypesCommandExecute);
            EditParticleTypeGroupGroupsCommand = new RelayCommand(EditParticleTypeGroupGroupsCommandExecute);
        }

        public RelayCommand LinkParticleTypeCommand
        {
            get { return _LinkParticleTypeCommand; }

            set
            {
                _LinkParticleTypeCommand = value;
                RaisePropertyChanged(() => LinkParticleTypeCommand);
            }
        }

        /// <summary>
        /// Requires both a selected group and a particle type picked from the unlinked list,
        /// because LinkParticleType reads both to build its query string.
        /// </summary>
        private bool LinkParticleTypeCommandCanExecute()
        {
            return SelectedParticleTypeGroup != null && SelectedUnlinkedParticleType != null;
        }

        private void LinkParticleTypeCommandExecute()
        {
            if (LinkParticleTypeCommandCanExecute())
                LinkParticleType();
        }

        /// <summary>
        /// The particle type is passed as the request's user state, so the completion handler moves
        /// that exact object rather than searching for it. Example: group Id 5 and ParticleTypeID
        /// 12 build
        /// "api/lookupmaintenance/LinkParticleTypeGroupParticleType/?groupid=5&amp;particleTypeId=12".
        /// </summary>
        private void LinkParticleType()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LinkParticleType_wc_downloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                "api/lookupmaintenance/LinkParticleTypeGroupParticleType/?groupid=" + SelectedParticleTypeGroup.Id +
                "&particleTypeId=" + SelectedUnlinkedParticleType.ParticleTypeID),
                SelectedUnlinkedParticleType);
        }

        /// <summary>
        /// Reads the reply as a JSON boolean. When it is false, or the user state is not a
        /// ParticleType, neither list changes. On true the object moves from UnlinkedParticleTypes
        /// to LinkedParticleTypes, and the observable collections notify bound views without
        /// another request.
        /// </summary>
        private void LinkParticleType_wc_downloadStringCompleted(object sender,
            System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient)sender;
            wc.DownloadStringCompleted -= LinkParticleType_wc_downloadStringCompleted;

            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<bool>(e.Result);

                if (result)
                {
                    var particleType = e.UserState as ParticleType;
                    if (particleType != null)
                    {
                        UnlinkedParticleTypes.Remove(particleType);
                        LinkedParticleTypes.Add(particleType);
                    }
                }

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public RelayCommand UnlinkParticleTypeCommand
        {
            get { return _UnlinkParticleTypeCommand; }

            set
            {
                _UnlinkParticleTypeCommand = value;
                RaisePropertyChanged(() => UnlinkParticleTypeCommand);
            }
        }

        private bool UnlinkParticleTypeCommandCanExecute()
        {
            return SelectedParticleTypeGroup != null && SelectedLinkedParticleType != null;
        }

        private void UnlinkParticleTypeCommandExecute()
        {
            if (UnlinkParticleTypeCommandCanExecute())
                UnlinkParticleType();
        }

        /// <summary>
        /// Mirrors LinkParticleType, using the linked selection and the unlink endpoint. The chosen
        /// particle type again travels as user state.
        /// </summary>
        private void UnlinkParticleType()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += UnlinkParticleType_wc_downloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                "api/lookupmaintenance/UnlinkParticleTypeGroupParticleType/?groupid=" + SelectedParticleTypeGroup.Id +
                "&particleTypeId=" + SelectedLinkedParticleType.ParticleTypeID), SelectedLinkedParticleType);
        }

        /// <summary>
        /// On a true reply the object moves from LinkedParticleTypes back to UnlinkedParticleTypes.
        /// A false reply leaves both lists unchanged.
        /// </summary>
        private void UnlinkParticleType_wc_downloadStringCompleted(object sender,
            System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient)sender;
            wc.DownloadStringCompleted -= UnlinkParticleType_wc_downloadStringCompleted;

            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<bool>(e.Result);

                if (result)
                {
                    var particleType = e.UserState as ParticleType;
                    if (particleType != null)
                    {
                        LinkedParticleTypes.Remove(particleType);
                        UnlinkedParticleTypes.Add(particleType);
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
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
            if (CloseCommandCanExecute()
                && CloseView != null)
                CloseView(this, EventArgs.Empty);
        }

        public event EventHandler CloseView;

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }

            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        private bool AddCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// ptgw_Closed is attached before NewParticleTypeGroup and ShowDialog. The group list
        /// therefore reloads whenever the dialog closes, whether or not anything was saved.
        /// </summary>
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                var ptgw = new ParticleTypeGroupWindow();
                ptgw.Closed += ptgw_Closed;
                ptgw.NewParticleTypeGroup();
                ptgw.ShowDialog();
            }
        }

        /// <summary>
        /// Detaches itself from the closed window, then reloads the groups. The reload keeps the
        /// current selection when its Id is still present.
        /// </summary>
        private void ptgw_Closed(object sender, EventArgs e)
        {
            ParticleTypeGroupWindow ptgw = sender as ParticleTypeGroupWindow;

            if (ptgw != null)
            {
                ptgw.Closed -= ptgw_Closed;
            }

            LoadParticleTypeGroups();
        }

        public RelayCommand EditCommand
        {
            get { return _EditCommand; }

            set
            {
                _EditCommand = value;
                RaisePropertyChanged(() => EditCommand);
            }
        }

        private bool EditCommandCanExecute()
        {
            return SelectedParticleTypeGroup != null;
        }

        /// <summary>
        /// Loads the selected group's Id into the dialog before showing it. Without a selection the
        /// user gets a message instead.
        /// </summary>
        private void EditCommandExecute()
        {
            if (EditCommandCanExecute())
            {
                var ptgw = new ParticleTypeGroupWindow();
                ptgw.Closed += ptgw_Closed;
                ptgw.LoadParticleTypeGroup(SelectedParticleTypeGroup.Id);
                ptgw.ShowDialog();
            }
            else
                System.Windows.MessageBox.Show("Please select Particle Type Group to Edit");
        }

        public RelayCommand EditGroupAnimalTypesCommand
        {
            get { return _EditGroupAnimalTypesCommand; }

            set
            {
                _EditGroupAnimalTypesCommand = value;
                RaisePropertyChanged(() => EditGroupAnimalTypesCommand);
            }
        }

        private bool EditGroupAnimalTypesCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the group animal types window modally. It passes nothing from the current
        /// selection and reloads nothing after the window closes.
        /// </summary>
        private void EditGroupAnimalTypesCommandExecute()
        {
            if (EditGroupAnimalTypesCommandCanExecute())
            {
                var ptgw = new ParticleTypeGroupAnimalTypesWindow();
                ptgw.ShowDialog();
            }
            else
                System.Windows.MessageBox.Show("Please select Particle Type Group to Edit Group Animal Types");
        }

        public RelayCommand EditParticleTypeGroupGroupsCommand
        {
            get { return _EditParticleTypeGroupGroupsCommand; }

            set
            {
                _EditParticleTypeGroupGroupsCommand = value;
                RaisePropertyChanged(() => EditParticleTypeGroupGroupsCommand);
            }
        }

        private bool EditParticleTypeGroupGroupsCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the group-groups window modally, with no selection passed in and no reload
        /// afterwards.
        /// </summary>
        private void EditParticleTypeGroupGroupsCommandExecute()
        {
            if (EditParticleTypeGroupGroupsCommandCanExecute())
            {
                var ptgw = new ParticleTypeGroupGroupsWindow();
                ptgw.ShowDialog();
            }
        }

        /// <summary>
        /// Clears both particle type lists before the request. They stay null until a change of
        /// SelectedParticleTypeGroup loads them again.
        /// </summary>
        public void LoadParticleTypeGroups()
        {
            LinkedParticleTypes = null;
            UnlinkedParticleTypes = null;

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroups_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ParticleTypeGroups/"));
        }

        /// <summary>
        /// Remembers the selected group's Id before the list is replaced, because the reply holds
        /// new objects. It then reselects the first group with that Id. Example: with Id 7 selected
        /// and 7 in the reply, the new object is assigned and, if the setter sees a change, both
        /// particle type lists reload. If Id 7 is gone, SelectedParticleTypeGroup keeps referring
        /// to the old object.
        /// </summary>
        private void LoadParticleTypeGroups_wc_DownloadStringCompleted(object sender,
            System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient) sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroups_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                int? particleTypeGroupId = null;

                if (SelectedParticleTypeGroup != null)
                {
                    particleTypeGroupId = SelectedParticleTypeGroup.Id;
                }

                ParticleTypeGroups = JsonConvert.DeserializeObject<IEnumerable<ParticleTypeGroup>>(e.Result);

                if (particleTypeGroupId != null)
                {
                    var ptgv = ParticleTypeGroups.Where(v => v.Id == particleTypeGroupId.Value);

                    if (ptgv.Any())
                        SelectedParticleTypeGroup = ptgv.First();
                }


            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Without a selection it clears the list and sends no request. The selected group goes
        /// along as user state so the completion handler can check that the reply still matches the
        /// current selection.
        /// </summary>
        public void LoadLinkedParticleTypes()
        {
            if (SelectedParticleTypeGroup == null)
            {
                LinkedParticleTypes = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadLinkedParticleTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/LinkedParticleTypeGroupParticleTypes/" +
                                                       SelectedParticleTypeGroup.Id), SelectedParticleTypeGroup);
        }

        /// <summary>
        /// Drops the reply when the selection changed while the request was in flight. A slow
        /// response for an earlier group then cannot overwrite the list for the current one.
        /// </summary>
        private void LoadLinkedParticleTypes_wc_DownloadStringCompleted(object sender,
            System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient)sender;
            wc.DownloadStringCompleted -= LoadLinkedParticleTypes_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                if (Equals(e.UserState, SelectedParticleTypeGroup))
                    LinkedParticleTypes =
                        JsonConvert.DeserializeObject<ObservableCollection<ParticleType>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Counterpart of LoadLinkedParticleTypes for the unlinked endpoint, with the same null
        /// handling and the same user-state tag.
        /// </summary>
        public void LoadUnlinkedParticleTypes()
        {
            if (SelectedParticleTypeGroup == null)
            {
                UnlinkedParticleTypes = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadUnlinkedParticleTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/UnlinkedParticleTypeGroupParticleTypes/" +
                                                       SelectedParticleTypeGroup.Id), SelectedParticleTypeGroup);
        }

        /// <summary>
        /// Applies the same stale-reply check as the linked handler, here to UnlinkedParticleTypes.
        /// </summary>
        private void LoadUnlinkedParticleTypes_wc_DownloadStringCompleted(object sender,
            System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient)sender;
            wc.DownloadStringCompleted -= LoadUnlinkedParticleTypes_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                if (Equals(e.UserState, SelectedParticleTypeGroup))
                    UnlinkedParticleTypes =
                        JsonConvert.DeserializeObject<ObservableCollection<ParticleType>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        private IEnumerable<ParticleTypeGroup> _particleTypeGroups;

        public IEnumerable<ParticleTypeGroup> ParticleTypeGroups
        {
            get { return _particleTypeGroups; }
            set
            {
                if (!Equals(value, ParticleTypeGroups))
                {
                    _particleTypeGroups = value;
                    RaisePropertyChanged(() => ParticleTypeGroups);
                }
            }
        }

        private ParticleTypeGroup _selectedParticleTypeGroup;

        /// <summary>
        /// Every real change triggers both loads. Setting null clears both lists without sending a
        /// request.
        /// </summary>
        public ParticleTypeGroup SelectedParticleTypeGroup
        {
            get { return _selectedParticleTypeGroup; }
            set
            {
                if (!Equals(value, SelectedParticleTypeGroup))
                {
                    _selectedParticleTypeGroup = value;
                    RaisePropertyChanged(() => SelectedParticleTypeGroup);
                    LoadLinkedParticleTypes();
                    LoadUnlinkedParticleTypes();
                }
            }
        }

        private ObservableCollection<ParticleType> _linkedParticleTypes;

        public ObservableCollection<ParticleType> LinkedParticleTypes
        {
            get { return _linkedParticleTypes; }
            set
            {
                if (!Equals(value, LinkedParticleTypes))
                {
                    _linkedParticleTypes = value;
                    RaisePropertyChanged(() => LinkedParticleTypes);
                }
            }
        }

        private ParticleType _selectedLinkedParticleType;

        public ParticleType SelectedLinkedParticleType
        {
            get { return _selectedLinkedParticleType; }
            set
            {
                if (!Equals(value, SelectedLinkedParticleType))
                {
                    _selectedLinkedParticleType = value;
                    RaisePropertyChanged(() => SelectedLinkedParticleType);
                }
            }
        }

        private ObservableCollection<ParticleType> _unlinkedParticleTypes;

        public ObservableCollection<ParticleType> UnlinkedParticleTypes
        {
            get { return _unlinkedParticleTypes; }
            set
            {
                if (!Equals(value, UnlinkedParticleTypes))
                {
                    _unlinkedParticleTypes = value;
                    RaisePropertyChanged(() => UnlinkedParticleTypes);
                }
            }
        }

        private ParticleType _selectedUnlinkedParticleType;

        public ParticleType SelectedUnlinkedParticleType
        {
            get { return _selectedUnlinkedParticleType; }
            set
            {
                if (!Equals(value, SelectedUnlinkedParticleType))
                {
                    _selectedUnlinkedParticleType = value;
                    RaisePropertyChanged(() => SelectedUnlinkedParticleType);
                }
            }
        }

        #region Disposable

        /// <summary>
        /// Disposes the close, add, edit, link and unlink commands.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                CloseCommand?.Dispose();
                AddCommand?.Dispose(); EditCommand?.Dispose(); LinkParticleTypeCommand?.Dispose(); UnlinkParticleTypeCommand?.Dispose();
            }
        }
        #endregion
    }
}
