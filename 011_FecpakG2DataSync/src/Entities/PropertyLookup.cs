/*
 * Property lookup row with a contact name, phone numbers, address and email, an Active flag and
 * the owning ClientID.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Entities
{
    public class PropertyLookup
    {
        [Key]
        public int KeyId { get; set; }
        /// <summary>
        /// PropertyID is nullable while ClientID and Active are not, so those two always hold a
        /// value, defaulting to 0 and false.
        /// </summary>
        [CysavelIdentifier]
        public virtual int? PropertyID { get; set; }
        public virtual string PropertyName { get; set; }
        public virtual string MainContact { get; set; }
        public virtual string PropertyPhone { get; set; }
        public virtual string PropertyMobilephone { get; set; }
        public virtual string PropertyAddress { get; set; }
        public virtual string PropertyEmail { get; set; }
        public virtual bool Active { get; set; }
        public virtual int ClientID { get; set; }
    }
}
