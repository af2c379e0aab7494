/*
 * Holds one node of a bindable agent tree, with nested child nodes and expand and select flags for
 * a tree view. It also carries a name, key, count and location fields. Every setter except
 * Children and AgentID raises a property-changed notification through the base class. IsExpanded
 * and IsSelected raise it only when the value actually differs.
 */
using FecpakG2DataSync.Helpers;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{ 
    public class AgentTree : PropertyChangedBase
    {
        private ObservableCollection<AgentTree> _Children;
        private string _TreeKey;
        private string _Name;
        private bool _IsExpanded;
        private bool _IsSelected;
        private int _Count;
        private string _country;
        private string _postalCode;

        public ObservableCollection<AgentTree> Children
        {
            get
            {
                // The collection is created on first read, so callers can add children without a
                // null check. After a null is assigned, the next read makes a fresh empty
                // collection.
                if (_Children == null)
                {
                    _Children = new ObservableCollection<AgentTree>();
                }
                return _Children;
            }
            // Assigning a new collection raises no notification, so a bound view is not told that
            // the children were replaced.
            set{ _Children = value; }
        }
        public int AgentID { get; set; }
        public string TreeKey
        {
            get { return _TreeKey; }
            set
            {
                _TreeKey = value;
                RaisePropertyChanged(() =>TreeKey);
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // The new value is compared first, so writing the same value back raises nothing.
                if (value != IsExpanded)
                {
                    _IsExpanded = value;
                    RaisePropertyChanged(() => IsExpanded);
                }
            }
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (value != IsSelected)
                {
                    _IsSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }
        public int Count
        {
            get { return _Count; }
            set
            {
                // Unlike the two flags, Count and the text properties notify on every set, even
                // when the value is unchanged.
                _Count = value;
                RaisePropertyChanged(() => Count);
            }
        }
        public string Country
        {
            get
            {
                return _country;
            }

            set
            {
                _country = value;
                RaisePropertyChanged(() => Country);
            }
        }

        public string PostalCode
        {
            get
            {
                return _postalCode;
            }

            set
            {
                _postalCode = value;
                RaisePropertyChanged(() => PostalCode);
            }
        }
    }
}
