using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Sheep genders lookup
    /// </summary>
    public class Gender
    {
        /// <summary>
        /// Local key only. Id is the identifier that sync matches on.
        /// </summary>
        [Key]
        public int KeyId { get; set; }

        /// <summary>
        /// Gender identifier shared with the web side, separate from the local KeyId.
        /// </summary>
        [CysavelIdentifier]
        public virtual int Id { get; set; }

        /// <summary>
        /// Gender name like "Ram", "Wether" etc.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Short version of gender name (like "R", "W")
        /// </summary>
        public virtual string ShortName { get; set; }
    }
}
