/*
 * Flat copy of a MicroIRecord plus the name of the computer it came from, without KeyId or Id.
 */
using System;

namespace FecpakG2DataSync.Entities
{
    public class MicroIRecordExtended
    {
        public string MeldatroSerial { get; set; }

        //New
        public string SoftwareVersion { get; set; }
        public string PcbVersion { get; set; }
        public DateTime UseTime { get; set; }
        public string TimeZone { get; set; }
        public string ComputerName { get; set; }
        public string CameraType { get; set; }
        public string MicroFirmware { get; set; }

        /// <summary>
        /// Leaves every property at its default, so UseTime is DateTime.MinValue and the strings
        /// are null.
        /// </summary>
        public MicroIRecordExtended()
        {

        }

        /// <summary>
        /// Copies seven fields from record and stores computerName; a null record throws
        /// NullReferenceException at the first read of record.
        /// </summary>
        public MicroIRecordExtended(MicroIRecord record, string computerName)
        {
            this.ComputerName = computerName;
            this.MeldatroSerial = record.MeldatroSerial;
            this.PcbVersion = record.PcbVersion;
            this.SoftwareVersion = record.SoftwareVersion;
            this.TimeZone = record.TimeZone;
            this.UseTime = record.UseTime;
            this.CameraType = record.CameraType;
            this.MicroFirmware = record.MicroFirmware;
        }
    }
}
