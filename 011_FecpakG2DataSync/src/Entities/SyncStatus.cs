using System;

namespace FecpakG2DataSync.Entities
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// When was the last successful sync
    /// </summary>
    public class SyncStatus
    {
        /// <summary>
        /// One local record of the last good sync time.
        /// </summary>
        [Key]
        public int KeyId { get; set; }

        /// <summary>
        /// Null means no sync has succeeded yet.
        /// </summary>
        public DateTime? LastSync { get; set; }
    }
}
