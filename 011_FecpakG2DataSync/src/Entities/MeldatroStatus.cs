using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Not a sync entity. Used just for read from serial of the device
    /// </summary>
    public class MeldatroStatus         
    {
        /// <summary>
        /// Camera type string that IsUEyeCamera compares against.
        /// </summary>
        private const string uEyeCameraType = "UEyeUi149xLeC";

        [Key]
        public int KeyId { get; set; }

        /// <summary>
        /// Unused. Uselss for ToString
        /// This is normally zero, and CysavelIdentifier max must never be zero, so library would never attempt to set
        /// </summary>
        public virtual int Id { get; protected set; }

        public virtual string MeldatroSerial { get; set; }
      
        /// <summary>
        /// e.g. "2.3.4"
        /// </summary>
        public virtual string MicroFirmware { get; set; }

        /// <summary>
        /// CPU board temperature whenever status is called
        /// </summary>
        public virtual double Temperature { get; set; }

        /// <summary>
        /// e.g. "2.4.1.9"
        /// </summary>
        public virtual string SoftwareVerison { get; set; }

        /// <summary>
        /// e.g. 4.1
        /// </summary>
        public virtual string PcbVersion { get; set; }

        /// <summary>
        /// e.g. 151
        /// </summary>
        public virtual string CameraType { get; set; }

        /// <summary>
        /// The path of the log on the device as seen by the device.
        /// </summary>
        public virtual string LogPath { get; set; }

        /// <summary>
        /// Blank or null camera types count as not UEye. The match ignores case, so "ueyeui149xlec"
        /// still counts.
        /// </summary>
        public virtual bool IsUEyeCamera()
        {
            if (string.IsNullOrWhiteSpace(this.CameraType)) return false;
            // A whole-string match, so a type that only contains the name fails.
            return string.Equals(this.CameraType, MeldatroStatus.uEyeCameraType, StringComparison.OrdinalIgnoreCase);
        }
    }

}
