/*
 * Edits the links between service types and animal types for one agent ID, which is fixed at
 * construction. Construction fetches the active service types. Choosing one of them starts two
 * requests: one for the animal types not yet linked to it and one for those already linked. Add
 * and Remove each send one request naming the selected service type, the animal type and the
 * agent. On success, the returned animal type is moved locally from one list to the other instead
 * of reloading both lists. Each load has its own busy flag that drops overlapping calls with a
 * message, and Add and Remove share IsUpdating, so only one change is in flight at a time. Web
 * failures are passed to WebErrorHelper.ProcessWebError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Misc;
using RalreTra.ViewModels;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class ServiceTypeAnimalTypeViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// The ID is copied into a private field and appended to every request after this, so it
        /// cannot change for the life of the view model.
        /// </summary>
        public ServiceTypeAnimalTypeViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }

        private void LoadLookups()
        {
            // Only service types are fetched at start. Both animal type lists stay empty until a
            // service type is selected.
            LoadServiceTypes();
        }

        #endregion

        #region Commands

        private void SetupCommands()
        {
            // Only execute delegates are given, so the preconditions are checked inside the
            // execute methods, which return silently when they fail.
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);


        }


        /// <summary>
        /// Appended to each query string. For example, ServiceTypeID 3 and AgentID 7 give
        /// "?ServiceTypeID=3&amp;AgentID=7".
        /// </summary>
        private int AgentID;

        /// <summary>
        /// Shared by Add and Remove, so a remove cannot start while an add is pending, and the
        /// reverse. It is cleared in each completion handler whether the request succeeded or not.
        /// </summary>
        private bool _IsUpdating;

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
        ///     Gets or sets the add command.
        ///     The add command.
        /// </summary>
        /// <value>The add command.</value>
        private RelayCommand _AddCommand;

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
        /// Adding needs the service type being edited and an animal type picked from the unlinked
        /// list.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            if (SelectedAnimalType == null || SelectedServiceType == null)
                return false;
            return true;
        }

        private void AddCommandExecute()
        {
            if(!AddCommandCanExecute())
                return;

            AddServiceTypeAnimalType();

        }


        /// <summary>
        ///     Gets or sets the remove command.
        ///     The remove command.
        /// </summary>
        /// <value>The remove command.</value>
        private RelayCommand _RemoveCommand;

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
        /// Removing needs an animal type picked from the linked list.
        /// </summary>
        private bool RemoveCommandCanExecute()
        {
            if (SelectedServiceTypeAnimalType == null)
                return false;
            return true;
        }

        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute())
                return;

           
            RemoveServiceTypeAnimalType();
        }

    

        #endregion

        #region Properties

        /// <summary>
        /// LoadingAnimalTypes property.
        /// 
        /// </summary>
        private bool _LoadingAnimalTypes;
        public bool LoadingAnimalTypes
        {
            get { return _LoadingAnimalTypes; }
            set
            {
                if (value != LoadingAnimalTypes)
                {
                    _LoadingAnimalTypes = value;
                    RaisePropertyChanged(() => LoadingAnimalTypes);
                }
            }
        }

        /// <summary>
        /// Fetches the unlinked animal types for SelectedServiceType; with none selected the list
        /// is cleared and no request is sent. A call while a load is pending shows a message and
        /// is dropped, not queued.
        /// </summary>
        private void LoadAnimalTypes()
        {
            // This guard is checked before the null test, so a pending load blocks even the
            // clearing of the list.
            if (LoadingAnimalTypes)
            {
                MessageBox.Show("Loading AnimalTypes. " + Environment.NewLine + "Please wait.");
                return;
            }
            if (SelectedServiceType == null)
            {
                AnimalTypes = null;
                return;
            }
            LoadingAnimalTypes = true;


            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += AnimalTypes_wc_DownloadStringCompleted;
            // The IDs are joined into the URL with ToString, and the server reply replaces
            // AnimalTypes as a whole.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnAnimalTypesNotLinkedByServiceTypeID/?ServiceTypeID=" + SelectedServiceType.ServiceTypeID.ToString() + "&AgentID=" + AgentID.ToString()));
        }

        /// <summary>
        /// These clients are local to one call and nothing cancels them, so only Error is checked
        /// before reading Result.
        /// </summary>
        private void AnimalTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            LoadingAnimalTypes = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= AnimalTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }



        /// <summary>
        /// LoadingServiceTypesAnimalTypes property.
        /// 
        /// </summary>
        private bool _LoadingServiceTypesAnimalTypes;
        public bool LoadingServiceTypesAnimalTypes
        {
            get { return _LoadingServiceTypesAnimalTypes; }
            set
            {
                if (value != LoadingServiceTypesAnimalTypes)
                {
                    _LoadingServiceTypesAnimalTypes = value;
                    RaisePropertyChanged(() => LoadingServiceTypesAnimalTypes);
                }
            }
        }

        /// <summary>
        /// Mirrors LoadAnimalTypes but fetches the animal types already linked to the selected
        /// service type, under its own busy flag, so the two requests can run at the same time.
        /// </summary>
        private void LoadServiceTypeAnimalTypes()
        {
            if (LoadingServiceTypesAnimalTypes)
            {
                MessageBox.Show("Loading ServiceType AnimalTypes. " + Environment.NewLine + "Please wait.");
                return;
            }
            // Clearing the selection empties the linked list without a request.
            if (SelectedServiceType == null)
            {
                ServiceTypeAnimalTypes = null;
                return;
            }
            LoadingServiceTypesAnimalTypes = true;

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += ServiceTypeAnimalTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveAnimalTypesByServiceTypeID/?ServiceTypeID=" + SelectedServiceType.ServiceTypeID.ToString() + "&AgentID=" + AgentID.ToString()));
        }

        private void ServiceTypeAnimalTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            LoadingServiceTypesAnimalTypes = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ServiceTypeAnimalTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The whole collection is replaced, which notifies the view once instead of once
                // for each item.
                ServiceTypeAnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        /// <summary>
        ///     Gets or sets the animal types not yet linked.
        ///     The animal types not yet linked.
        /// </summary>
        /// <value>The animal types not yet linked.</value>
        private AnimalTypeCollection _AnimalTypes;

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
        ///     Gets or sets the animal types linked to the service type.
        ///     The linked animal types.
        /// </summary>
        /// <value>The linked animal types.</value>
        private AnimalTypeCollection _ServiceTypeAnimalTypes;

        public AnimalTypeCollection ServiceTypeAnimalTypes
        {
            get { return _ServiceTypeAnimalTypes; }
            set
            {
                if (!Equals(value, ServiceTypeAnimalTypes))
                {
                    _ServiceTypeAnimalTypes = value;
                    RaisePropertyChanged(() => ServiceTypeAnimalTypes);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the animal type.
        ///     The animal type.
        /// </summary>
        /// <value>The animal type.</value>
        private AnimalType _AnimalType;

        public AnimalType AnimalType
        {
            get { return _AnimalType; }
            set
            {
                if (!Equals(value, AnimalType))
                {
                    _AnimalType = value;
                    RaisePropertyChanged(() => AnimalType);

                }
            }
        }

        /// <summary>
        ///     Gets or sets the selected animal type.
        ///     The selected animal type.
        /// </summary>
        /// <value>The selected animal type.</value>
        private AnimalType _SelectedAnimalType;

        public AnimalType SelectedAnimalType
        {
            get { return _SelectedAnimalType; }
            set
            {
                if (!Equals(value, SelectedAnimalType))
                {
                    _SelectedAnimalType = value;
                    RaisePropertyChanged(() => SelectedAnimalType);
                }
            }
        }
        /// <summary>
        ///     Gets or sets the animal type name.
        ///     The animal type name.
        /// </summary>
        /// <value>The animal type name.</value>
        private string _AnimalTypeName;

        public string AnimalTypeName
        {
            get { return _AnimalTypeName; }
            set
            {
                if (!Equals(value, AnimalTypeName))
                {
                    _AnimalTypeName = value;
                    RaisePropertyChanged(() => AnimalTypeName);
                }
            }
        }

        /// <summary>
        /// LoadingServiceTypes property.
        /// 
        /// </summary>
        private bool _LoadingServiceTypes;

        public bool LoadingServiceTypes
        {
            get { return _LoadingServiceTypes; }
            set
            {
                if (value != LoadingServiceTypes)
                {
                    _LoadingServiceTypes = value;
                    RaisePropertyChanged(() => LoadingServiceTypes);
                }
            }
        }

        private void LoadServiceTypes()
        {
            if (LoadingServiceTypes)
            {
                MessageBox.Show("Loading Service Types. " + Environment.NewLine + "Please wait.");
                return;
            }
            LoadingServiceTypes = true;


            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_ServiceTypes_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveServiceTypes/"));
        }

        private void wc_ServiceTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            LoadingServiceTypes = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_ServiceTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                ServiceTypes = JsonConvert.DeserializeObject<ServiceTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        ///     Gets or sets the service types.
        ///     The service types.
        /// </summary>
        /// <value>The service types.</value>
        private ServiceTypeCollection _ServiceTypes;

        public ServiceTypeCollection ServiceTypes
        {
            get { return _ServiceTypes; }
            set
            {
                if (!Equals(value, ServiceTypes))
                {
                    _ServiceTypes = value;
                    RaisePropertyChanged(() => ServiceTypes);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the service type.
        ///     The service type.
        /// </summary>
        /// <value>The service type.</value>
        private ServiceType _ServiceType;

        public ServiceType ServiceType
        {
            get { return _ServiceType; }
            set
            {
                if (!Equals(value, ServiceType))
                {
                    _ServiceType = value;
                    RaisePropertyChanged(() => ServiceType);

                }
            }
        }

        /// <summary>
        ///     Gets or sets the selected linked animal type.
        ///     The selected linked animal type.
        /// </summary>
        /// <value>The selected linked animal type.</value>
        private AnimalType _selectedServiceTypeAnimalType;

        public AnimalType SelectedServiceTypeAnimalType
        {
            get { return _selectedServiceTypeAnimalType; }
            set
            {
                if (!Equals(value, SelectedServiceTypeAnimalType))
                {
                    _selectedServiceTypeAnimalType = value;
                    RaisePropertyChanged(() => SelectedServiceTypeAnimalType);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the selected service type.
        ///     The selected service type.
        /// </summary>
        /// <value>The selected service type.</value>
        private ServiceType _SelectedServiceType;

        /// <summary>
        /// Changing the selection starts both list loads. If a load of either list is still
        /// pending, that load shows its message and keeps its old request, so the list may show
        /// data for the previous service type. Setting null clears both lists.
        /// </summary>
        public ServiceType SelectedServiceType
        {
            get { return _SelectedServiceType; }
            set
            {
                if (!Equals(value, SelectedServiceType))
                {
                    _SelectedServiceType = value;
                    RaisePropertyChanged(() => SelectedServiceType);
                    LoadAnimalTypes();
                    LoadServiceTypeAnimalTypes();

                }
            }
        }
        /// <summary>
        ///     Gets or sets the service name.
        ///     The service name.
        /// </summary>
        /// <value>The service name.</value>
        private string _ServiceName;

        public string ServiceName
        {
            get { return _ServiceName; }
            set
            {
                if (!Equals(value, ServiceName))
                {
                    _ServiceName = value;
                    RaisePropertyChanged(() => ServiceName);
                }
            }
        }


        #endregion
        #region Web

        /// <summary>
        /// The flag is raised before the request and cleared in the handler. A second Add or Remove
        /// in between is refused with a message.
        /// </summary>
        private void RemoveServiceTypeAnimalType()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Lists Updating. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsUpdating = true;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RemoveServiceTypeAnimalType_wc_DownloadStringCompleted;
            // The service type comes from SelectedServiceType and the animal type from the linked
            // list's selection.
            wc.DownloadStringAsync(
                WebFactory.BuildUri(
                    "api/lookupmaintenance/RemoveServiceTypeAnimalType/?ServiceTypeID=" + SelectedServiceType.ServiceTypeID.ToString()
                    + "&AnimalTypeID=" + SelectedServiceTypeAnimalType.AnimalTypeID.ToString() + "&AgentID=" + AgentID.ToString()));
        }

        /// <summary>
        /// The server replies with the animal type that was unlinked. It is added to the unlinked
        /// list and then removed from the linked list by matching AnimalTypeID, because the
        /// deserialised object is a new instance and would not match by reference.
        /// </summary>
        private void RemoveServiceTypeAnimalType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;
            var wc = (WebClient) sender;
            wc.DownloadStringCompleted -= RemoveServiceTypeAnimalType_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // A null reply leaves both lists as they are.
                var ServiceTypeAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                if (ServiceTypeAnimalType != null)
                {
                    AnimalTypes.Add(ServiceTypeAnimalType);
                    // The query is deferred. Any and First each enumerate it, and Remove runs only
                    // after First has finished, so the collection is not changed while it is being
                    // enumerated.
                    var Results = from v in ServiceTypeAnimalTypes
                                  where v.AnimalTypeID == ServiceTypeAnimalType.AnimalTypeID
                                  select v;
                    // Only the first item with the same ID is removed. If none is found, nothing
                    // is removed, but the item has still been added to AnimalTypes.
                    if (Results.Any())
                        ServiceTypeAnimalTypes
                            .Remove(Results.First());

                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Same flow as RemoveServiceTypeAnimalType, but the animal type comes from the unlinked
        /// list's selection.
        /// </summary>
        private void AddServiceTypeAnimalType()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Lists Updating. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsUpdating = true;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addServiceTypeAnimalType_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri(
                    "api/lookupmaintenance/addServiceTypeAnimalType/?ServiceTypeID=" + SelectedServiceType.ServiceTypeID.ToString()
                    + "&AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() + "&AgentID=" + AgentID.ToString()));
        }

        /// <summary>
        /// The returned animal type goes into the linked list first, then the first unlinked entry
        /// with the same AnimalTypeID is removed. With no match, only the add happens.
        /// </summary>
        private void addServiceTypeAnimalType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addServiceTypeAnimalType_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // A null reply changes neither list.
                var ServiceTypeAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                if (ServiceTypeAnimalType != null)
                {
                    ServiceTypeAnimalTypes.Add(ServiceTypeAnimalType);

                    var Results = from v in AnimalTypes
                                  where v.AnimalTypeID == ServiceTypeAnimalType.AnimalTypeID
                                  select v;
                    if (Results.Any())
                        AnimalTypes
                            .Remove(Results.First());

                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion


        #region Disposable Support

        /// <summary>
        /// Both commands built in SetupCommands are disposed together.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose();
                RemoveCommand.Dispose();
            }
        }

        #endregion Disposable Support
    }
}
