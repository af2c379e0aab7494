/*
 * One captured image with the stepper positions and illumination intensity used for it, plus an
 * optional client, staff, capture time and size.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    public class MeldatroImage
    {
        [Key]
        public int KeyId { get; set; }

        /// <summary>
        /// Protected setter: only this class or a subclass can assign Id.
        /// </summary>
        public virtual int Id { get; protected set; }

        /// <summary>
        /// [MaxLength] with no length asks for the largest length the store allows.
        /// </summary>
        [MaxLength]
        public virtual byte[] ImageBytes { get; set; }

        public virtual int CameraStepperPosition { get; set; }

        public virtual int CassetteStepperPosition { get; set; }

        public virtual int IlluminationIntensity { get; set; }

        public virtual int? ClientId { get; set; }

        public virtual int? StaffId { get; set; }

        public virtual DateTime? CaptureTime { get; set; }

        public virtual int? Width { get; set; }

        public virtual int? Height { get; set; }
    }
}
