/*
 * Proxy connection settings held as one [Key]-keyed row with credentials, server address and port.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Internet proxy setting in lookup entity for sync
    /// </summary>
    public class InternetProxySetting
    {
        [Key]
        public int KeyId { get; set; }
        public virtual string Username { get; set; }
        public virtual string Password { get; set; }
        public virtual string ServerIP { get; set; }

        /// <summary>
        /// Port and UseProxy are nullable, so either may be left unset on a stored row.
        /// </summary>
        public virtual int? Port { get; set; }
        public virtual bool? UseProxy { get; set; }
    }
}
