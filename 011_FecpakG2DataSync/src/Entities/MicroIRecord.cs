/*
 * Device record holding serial, software, PCB, camera and firmware versions, a use time and its
 * time zone; MicroIRecordExtended copies these into a form that also carries a computer name.
 */
namespace FecpakG2DataSync.Entities
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using FecpakG2DataSync.Helpers;

    /// <summary>
    /// Micro record
    /// </summary>
    public class MicroIRecord
    {
        [Key]
        public int KeyId { get; set; }

        public string MeldatroSerial { get; set; }

        //New
        public string SoftwareVersion { get; set; }
        public string PcbVersion { get; set; }
        public DateTime UseTime { get; set; }
        public string TimeZone { get; set; }
        /// <summary>
        /// Not copied by MicroIRecordExtended, and neither is KeyId.
        /// </summary>
        public int Id { get; set; }

        public virtual string CameraType { get; set; }
        public virtual string MicroFirmware { get; set; }

    }
}
