using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// A lookup to quickly view which samples are on/off the device
    /// </summary>
    public class SampleStatus
    {
        /// <summary>
        /// Local key only. SampleID can be null, for example for temporary rows.
        /// </summary>
        [Key]
        public int KeyId { get; set; }
        
        public virtual int? SampleID { get; set; }
        public virtual DateTime Date_Recieved { get; set; }
        public virtual string MobName { get; set; }
        public virtual string IndividualName { get; set; }
        /// <summary>
        /// How many times this sample has been imaged.
        /// And RequiresImages being checked in a GridView column converter
        /// </summary>
        public virtual int CaptureCount { get; set; }

        /// <summary>
        /// Marks a row created locally and not yet stored on the web side.
        /// </summary>
        public bool IsTemp { get; set; }

        /// <summary>
        /// Only exactly 2 captures count as complete. A count of 0, 1, or 3 or more still reports
        /// that images are required.
        /// </summary>
        public bool RequiresImages { get { return this.CaptureCount != 2;  } }

        /// <summary>
        /// Signals whether the data changed from the last time getting from the sync entity
        /// </summary>
        public virtual bool HasErrors { get; set; }
    }
}
