/*
 * Validatable point-to-consider text tied to a lab, with an active flag.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class PointToConsider : BaseValidate
    {
        public int PointToConsiderID { get; set; }

        public int LabID { get; set; }

        private string _point;
        public string Point
        {
            get
            {
                return _point;
            }
            set
            {
                if (value != null)
                {
                    // Each en dash becomes a hyphen before the text is stored, so "2–3" is kept as
                    // "2-3". Null passes through unchanged.
                    value = value.Replace('–', '-');
                }

                // Writes only when the cleaned text differs; this setter raises no change event.
                if (!Equals(value, Point))
                {
                    _point = value;
                }
            }
        }

        public bool Active { get; set; }
    }
}
