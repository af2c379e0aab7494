using FecpakG2DataSync.Helpers;
using System;

namespace NorvoVio.Models
{
    /// <summary>
    /// View that allows a client to use a generic Point To Consider, 
    /// or a customised version specific to the client. Also enables 
    /// labs to set up custom client specific Points to Consider.
    /// </summary>
    public class PointToConsiderItem : PropertyChangedBase
    {
        private int _pointToConsiderID;
        /// <summary>
        /// Gets or sets the Point To Consider Id
        /// </summary>
        public int PointToConsiderID
        {
            get
            {
                return _pointToConsiderID;
            }
            set
            {
                if (!Equals(value, PointToConsiderID))
                {
                    _pointToConsiderID = value;
                    RaisePropertyChanged(() => PointToConsiderID);
                }
            }
        }

        private string _genericPoint;
        /// <summary>
        /// Gets or sets the generic Point
        /// </summary>
        public string GenericPoint
        {
            get
            {
                return _genericPoint;
            }
            set
            {
                // Point is also notified, because Point falls back to the generic text while the
                // local text is blank.
                if (!Equals(value, GenericPoint))
                {
                    _genericPoint = value;
                    RaisePropertyChanged(() => GenericPoint);
                    RaisePropertyChanged(() => Point);
                }
            }
        }

        private string _point;
        /// <summary>
        /// Gets or sets the local Point
        /// </summary>
        public string Point
        {
            get
            {
                // Null, empty or whitespace local text shows the generic text. Example: generic
                // "Dip" with local " " reads "Dip".
                if (string.IsNullOrWhiteSpace(_point))
                    return _genericPoint;
                return _point;
            }
            set
            {
                if (value != null)
                {
                    value = value.Replace('–', '-');
                }

                // Compared against the shown value, so setting the generic text while the local
                // text is blank stores nothing and keeps following the generic. Setting blank over
                // local text brings the generic back.
                if (!Equals(value, Point))
                {
                    _point = value;
                    RaisePropertyChanged(() => Point);
                }
            }
        }

        private bool _usePoint;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PointToConsiderItem"/> should be used.
        /// </summary>
        public bool UsePoint
        {
            get
            {
                return _usePoint;
            }
            set
            {
                if (!Equals(value, UsePoint))
                {
                    _usePoint = value;
                    RaisePropertyChanged(() => UsePoint);
                }
            }
        }
    }
}
