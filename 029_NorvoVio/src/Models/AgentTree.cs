/*
 * A node in a bindable tree of agents. Each node holds its child nodes, display values and
 * location values, and reports changes through PropertyChangedBase so that a bound view can
 * refresh. Nodes nest by adding AgentTree instances to Children. The expand and select flags
 * notify only when their value actually changes.
 */
using FecpakG2DataSync.Helpers;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{
    public class AgentTree : PropertyChangedBase
    {
        private ObservableCollection<AgentTree> _Children;
        public ObservableCollection<AgentTree> Children
        {
            get
            {
                // The list is created on first read, so callers can add children without checking
                // for null. Setting Children to null makes the next read return a fresh empty list
                // rather than null.
                if (_Children == null)
                {
                    _Children = new ObservableCollection<AgentTree>();
                }
                return _Children;
            }
            set
            {
                // No change notification is raised here, so a bound view sees the new list only if
                // it reads Children again.
                _Children = value;
            }
        }

        /// <summary>
        /// A plain property: unlike the properties below, it raises no change notification.
        /// </summary>
        public int AgentID { get; set; }


        private string _TreeKey;
        public string TreeKey
        {
            get
            {
                return _TreeKey;
            }
            set
            {
                _TreeKey = value;
                RaisePropertyChanged(() => TreeKey);
            }
        }

        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private bool _IsExpanded;

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set 
            {
                // Notifies only on a real change; for example, setting true twice raises one
                // event.
                if (value != IsExpanded)
                {
                    _IsExpanded = value;
                    RaisePropertyChanged(() => IsExpanded); 
                }
            }
        }

        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set 
            {
                if (value != IsSelected)
                {
                    this._IsSelected = value;
                    RaisePropertyChanged(() => IsSelected); 
                } 
            }
        }

        private int _Count;
        public int Count
        {
            get { return _Count; }
            set
            {
                // Raises on every set, even when the value is unchanged; Country and PostalCode
                // work the same way.
                _Count = value;
                RaisePropertyChanged(() => Count);
            }
        }

        private string _country;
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

        private string _postalCode;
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
