using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Years of Birth
    /// </summary>
    public class YearOfBirth
    {
        /// <summary>
        /// Year of birth lookup. The year is nullable for a blank row.
        /// </summary>
        [Key]
        public int KeyId { get; set; }
        public virtual int? Year { get; set; }       

        /// <summary>
        /// Convenience property, if not null could be used as display text for an object in the UI instead of Year
        /// </summary>
        public virtual string DisplayText
        {
            // Never returns null. A missing year gives an empty string, so bindings show a blank
            // cell.
            get
            {
                if (this.Year.HasValue)
                {
                    // Uses the current culture, so 2019 gives "2019".
                    return this.Year.Value.ToString();
                }
                return string.Empty;
            }
        }
    }
}
