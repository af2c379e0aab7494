/*
 * Wraps a MicroIOverrideParameter record for binding. Reads and writes of its animal type, offset,
 * camera and exposure flags pass straight through to Data, and each write raises its own change
 * notice. The animal type's display name comes from the parent view model's AnimalTypes list, so
 * the item listens to the parent's PropertyChanged and re-announces the name when that list
 * changes. The client and staff manual focus heights are held as observable collections of
 * IntegerValue that DataUpdateComplete rebuilds from Data. Any change to either collection writes
 * it back into Data as a JSON integer array, or as null when it is empty, and DoDispose detaches
 * every handler the item attached.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using RalreTra.ViewModels;
using FecpakG2DataSync.Entities;
using RalreTra.ViewModels.Filters;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System.Windows;
using RalreTra.Models;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class MicroIOverrideParameterItemViewModel : ItemViewModelBase<MicroIOverrideParameter>
    {
        /// <summary>
        /// May be null, and every use checks for that first. It is kept so AnimalTypeName can read
        /// the parent's AnimalTypes and so the parent handler can be detached in DoDispose.
        /// </summary>
        private MicroIOverrideViewModel ParentViewModel;

        public MicroIOverrideParameterItemViewModel(MicroIOverrideParameter data, MicroIOverrideViewModel parentViewModel) : base(data)
        {
            SetParentViewModel(parentViewModel);
        }

        /// <summary>
        /// Called only from the constructor, so the handler is added once and matches the single
        /// removal in DoDispose. It subscribes before raising AnimalTypeName so that a binding
        /// reading the name already sees the parent in place.
        /// </summary>
        private void SetParentViewModel(MicroIOverrideViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;

            if (ParentViewModel != null)
                ParentViewModel.PropertyChanged += ParentViewModel_PropertyChanged;

            RaisePropertyChanged(() => AnimalTypeName);
        }

        private void ParentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares the property name case-insensitively. Only a change to the parent's
            // AnimalTypes list can alter the looked-up name, so all other parent changes are
            // ignored.
            if (string.Equals(e.PropertyName, "AnimalTypes", StringComparison.OrdinalIgnoreCase))
                RaisePropertyChanged(() => AnimalTypeName);
        }

        /// <summary>
        /// Re-raises every pass-through property so bindings pick up the new Data values. It then
        /// rebuilds both focus-height collections from Data's list methods, wrapping each integer
        /// in an IntegerValue. Building a collection from a sequence raises no CollectionChanged,
        /// and the handler is attached only afterwards, so this rebuild does not write back to
        /// Data. A null list reaches the setter as null, and the getter then swaps in a fresh empty
        /// collection.
        /// </summary>
        public override void DataUpdateComplete()
        {
            base.DataUpdateComplete();

            RaisePropertyChanged(() => AnimalTypeId);
            RaisePropertyChanged(() => OffsetIsFromHome);
            RaisePropertyChanged(() => UEyeParameters);
            RaisePropertyChanged(() => ClientMicroICameraExposureAuto);
            RaisePropertyChanged(() => StaffMicroICameraExposureAuto);

            if (Data.ClientMicroIManualFocusHeightsList() != null)
                ClientMicroIManualFocusHeights = new ObservableCollection<IntegerValue>(Data.ClientMicroIManualFocusHeightsList().Select(v => new IntegerValue(v)));
            else
                ClientMicroIManualFocusHeights = null;

            if (Data.StaffMicroIManualFocusHeightsList() != null)
                StaffMicroIManualFocusHeights = new ObservableCollection<IntegerValue>(Data.StaffMicroIManualFocusHeightsList().Select(v => new IntegerValue(v)));
            else
                StaffMicroIManualFocusHeights = null;
        }

        /// <summary>
        /// Setting the id also raises AnimalTypeName, because the name is derived from this id.
        /// </summary>
        public int? AnimalTypeId
        {
            get { return Data.AnimalTypeId; }
            set
            {
                Data.AnimalTypeId = value;

                RaisePropertyChanged(() => AnimalTypeId);
                RaisePropertyChanged(() => AnimalTypeName);
            }
        }

        /// <summary>
        /// Returns the AnimalName of the first entry in the parent's AnimalTypes whose AnimalTypeID
        /// equals AnimalTypeId. It returns null when there is no parent, no list, no id or no
        /// match. For example, id 3 against entries for ids 1 and 3 returns the name on the id 3
        /// entry. The property is refreshed by notices from the AnimalTypeId setter,
        /// SetParentViewModel and the parent handler.
        /// </summary>
        public string AnimalTypeName
        {
            get
            {
                if (ParentViewModel != null && ParentViewModel.AnimalTypes != null && AnimalTypeId != null)
                {
                    var result = from p in ParentViewModel.AnimalTypes
                                 where p.AnimalTypeID == AnimalTypeId.Value
                                 select p.AnimalName;

                    if (result.Any())
                        return result.First();
                }

                return null;
            }
        }
        /// <summary>
        /// The value lives only in Data, and the null state of the bool? is kept as it is.
        /// </summary>
        public bool? OffsetIsFromHome
        {
            get { return Data.OffsetIsFromHome; }
            set
            {
                Data.OffsetIsFromHome = value;

                RaisePropertyChanged(() => OffsetIsFromHome);
            }
        }

        public bool? UEyeParameters
        {
            get { return Data.UEyeParameters; }
            set
            {
                Data.UEyeParameters = value;

                RaisePropertyChanged(() => UEyeParameters);
            }
        }

        public bool? ClientMicroICameraExposureAuto
        {
            get { return Data.ClientMicroICameraExposureAuto; }
            set
            {
                Data.ClientMicroICameraExposureAuto = value;

                RaisePropertyChanged(() => ClientMicroICameraExposureAuto);
            }
        }

        public bool? StaffMicroICameraExposureAuto
        {
            get { return Data.StaffMicroICameraExposureAuto; }
            set
            {
                Data.StaffMicroICameraExposureAuto = value;

                RaisePropertyChanged(() => StaffMicroICameraExposureAuto);
            }
        }

        /// <summary>
        /// Backing field, created lazily by the getter so the view never receives a null
        /// collection.
        /// </summary>
        private ObservableCollection<IntegerValue> _ClientMicroIManualFocusHeights;
        public ObservableCollection<IntegerValue> ClientMicroIManualFocusHeights
        {
            get
            {
                // Lazily creates an empty collection and attaches the write-back handler, so a
                // binding always gets a live collection that updates Data.
                if (_ClientMicroIManualFocusHeights == null)
                {
                    _ClientMicroIManualFocusHeights = new ObservableCollection<IntegerValue>();
                    _ClientMicroIManualFocusHeights.CollectionChanged += ClientMicroIManualFocusHeights_CollectionChanged;
                }

                return _ClientMicroIManualFocusHeights;
            }
            // The first read can itself create and subscribe a collection just before detaching
            // it. Assigning null leaves the field null only until the second check, whose getter
            // call creates a new, empty, subscribed collection.
            set
            {
                if (ClientMicroIManualFocusHeights != null)
                    ClientMicroIManualFocusHeights.CollectionChanged -= ClientMicroIManualFocusHeights_CollectionChanged;

                _ClientMicroIManualFocusHeights = value;

                if (ClientMicroIManualFocusHeights != null)
                    ClientMicroIManualFocusHeights.CollectionChanged += ClientMicroIManualFocusHeights_CollectionChanged;
            }
        }

        /// <summary>
        /// Rewrites the whole Data string on every collection change. An empty collection stores
        /// null; otherwise the values are serialised in order, so heights 120 and 140 become
        /// [120,140]. Only adds, removes, moves, replacements and resets trigger this handler;
        /// changing Value on an existing IntegerValue does not.
        /// </summary>
        private void ClientMicroIManualFocusHeights_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!ClientMicroIManualFocusHeights.Any())
                Data.ClientMicroIManualFocusHeights = null;
            else
                Data.ClientMicroIManualFocusHeights = JsonConvert.SerializeObject(ClientMicroIManualFocusHeights.Select(v => v.Value).ToArray());
        }
        /// <summary>
        /// Staff counterpart of the client heights, with the same lazy creation, setter behaviour
        /// and write-back, stored in Data.StaffMicroIManualFocusHeights.
        /// </summary>
        private ObservableCollection<IntegerValue> _StaffMicroIManualFocusHeights;
        public ObservableCollection<IntegerValue> StaffMicroIManualFocusHeights
        {
            get
            {
                if (_StaffMicroIManualFocusHeights == null)
                {
                    _StaffMicroIManualFocusHeights = new ObservableCollection<IntegerValue>();
                    _StaffMicroIManualFocusHeights.CollectionChanged += StaffMicroIManualFocusHeights_CollectionChanged;
                }

                return _StaffMicroIManualFocusHeights;
            }
            set
            {
                if (StaffMicroIManualFocusHeights != null)
                    StaffMicroIManualFocusHeights.CollectionChanged -= StaffMicroIManualFocusHeights_CollectionChanged;

                _StaffMicroIManualFocusHeights = value;

                if (StaffMicroIManualFocusHeights != null)
                    StaffMicroIManualFocusHeights.CollectionChanged += StaffMicroIManualFocusHeights_CollectionChanged;
            }
        }

        private void StaffMicroIManualFocusHeights_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!StaffMicroIManualFocusHeights.Any())
                Data.StaffMicroIManualFocusHeights = null;
            else
                Data.StaffMicroIManualFocusHeights = JsonConvert.SerializeObject(StaffMicroIManualFocusHeights.Select(v => v.Value).ToArray());
        }

        /// <summary>
        /// Detaches both collection handlers and the parent handler, so the parent's event no
        /// longer holds a reference to this item. Reading the collection properties here may create
        /// an empty collection only to detach from it.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (ClientMicroIManualFocusHeights != null)
                    ClientMicroIManualFocusHeights.CollectionChanged -= ClientMicroIManualFocusHeights_CollectionChanged;

                if (StaffMicroIManualFocusHeights != null)
                    StaffMicroIManualFocusHeights.CollectionChanged -= StaffMicroIManualFocusHeights_CollectionChanged;

                if (ParentViewModel != null)
                    ParentViewModel.PropertyChanged -= ParentViewModel_PropertyChanged;
            }
        }
    }
}
