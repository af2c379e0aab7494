using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// One well's capture: its status, the image series and a focus-stacked result.
    /// </summary>
    public class MeldatroData
    {
        [Key]
        public int KeyId { get; set; }

        public virtual int Id { get; set; }

        public virtual int WellPosition { get; set; }

        /// <summary>
        /// Kept per well. MeldatroStatus is documented as read from the device's serial link.
        /// </summary>
        public virtual MeldatroStatus Status { get; set; }

        public virtual IList<MeldatroImage> Images { get; protected set; }

        public virtual MeldatroImage FocusStackedImage { get; set; }

        /// <summary>
        /// Just stored for internal tracking each time we Authorise with ItemIdentifier == Sample.
        /// We guess that sequence images should take within 3 minutes of 7 minutes 40 seconds for microI
        /// And for ICD 5 minutes of 18 minutes
        /// </summary>
        public virtual int? SampleId { get; set; }

        /// <summary>
        /// Starts with an empty list so AddImage works before any load. The setter is protected, so
        /// outside code can only add images.
        /// </summary>
        public MeldatroData()
        {
            this.Images = new List<MeldatroImage>();
        }

        public virtual void AddImage(MeldatroImage mi)
        {
            this.Images.Add(mi);
        }
    }
}
