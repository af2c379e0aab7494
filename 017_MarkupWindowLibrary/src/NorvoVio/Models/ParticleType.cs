/*
 * Describes one particle type with fixed catalogue fields and a set of bindable values. Mark size,
 * count and the R, G and B colour parts each raise PropertyChanged with their own name when set.
 * The catalogue fields are auto-properties and raise nothing, so UI bound to them will not refresh
 * on change. The notifying setters raise even when the new value equals the old one.
 */
using System.ComponentModel;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ParticleType : BaseValidate, INotifyPropertyChanged
    {
        public int ParticleTypeID { get; set; }

        public string FullName { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }

        public bool Active { get; set; }

        public string PhotoURL { get; set; }
        public int? PhotoWidth { get; set; }
        public int? PhotoHeight { get; set; }
        public int? SortOrder { get; set; }

        /// <summary>
        /// _Count backs Count but is declared apart from it, and _MarkSize is declared further
        /// down.
        /// </summary>
        private int _Count;
        public int MarkSize
        {
            get { return _MarkSize; }
            set
            {
                _MarkSize = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("MarkSize"));
            }
        }
        public int Count
        {
            get { return _Count; }
            set
            {
                _Count = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Count"));
            }
        }
        private int _MarkSize;

        private int _R;
        /// <summary>
        /// R, G and B are plain ints with no range check, so values outside 0 to 255 are stored as
        /// given.
        /// </summary>
        public int R
        {
            get { return _R; }
            set
            {
                _R = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("R"));
            }
        }

        private int _G;
        public int G
        {
            get { return _G; }
            set
            {
                _G = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("G"));
            }
        }

        private int _B;
        public int B
        {
            get { return _B; }
            set
            {
                _B = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("B"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
