using System.Collections.Generic;

namespace FecpakG2DataSync.Entities
{
    using FecpakG2DataSync.Helpers;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Per-client override of the MicroI and ICD capture timings, lighting and exposure, with
    /// separate Client and Staff sets. Every setting is nullable, so an unset value can be told
    /// apart from zero or false.
    /// </summary>
    public class ClientMicroIOverrideParameter
    {
        public virtual int ClientId { get; set; }
        /// <summary>
        /// Local store key. It is separate from Id, which is the identifier that sync matches on.
        /// </summary>
        [Key]
        public int? KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int Id { get; set; }
        public virtual int? AnimalTypeId { get; set; }
        /// <summary>
        /// Gets or Sets whether to use some new parameters for ueye controlled Meldatro units.
        /// Here so that the default settings can be modified in the DB if needed
        /// </summary>
        public virtual bool? UEyeParameters { get; set; }
        /// <summary>
        /// The number of seconds to wait before starting microI test
        /// This first test will purge the excess liquid from the sample duct before test. 
        /// Simultaneously, it may deliver some sample on to the cassette, depending on volume of sample used relative to length of sample presentation duct.
        /// </summary>
        public virtual int? ClientMicroIWaitBeforeInitialSec { get; set; }
        /// <summary>
        /// The number of seconds to wait after entering each manual step
        /// This second test will refine the volume of sample delivered to the cassette, after wicking occurs in the cassette. 
        /// </summary>
        public virtual int? ClientMicroIWaitAfterMoveSec { get; set; }


        /// <summary>
        /// The times in seconds to set manual steps. These tell the manual cassette tray how long to wait in absolute seconds for each step. 
        /// If none are set the auto focus is performed.
        /// Max for all the steps should be 120 seconds.
        /// </summary>
        public virtual string ClientMicroIManualFocusHeights { get; set; }
        /// <summary>
        /// The illumination lights intensity value (0 - 255)
        /// </summary>
        public virtual int? ClientMicroIIlluminationValue { get; set; }
        /// <summary>
        /// Whether to have the camera exposure set to Auto or not
        /// true = automatic camera exposure adjustment (uses IIlluminationValue as a starting point). If wizard was run before (and settings saved) then there is a new property that takes precedence and uses the a setting adjusted during wizard or so as to avoid saturating the camera.
        /// false = a user set fixed camera exposure (use CameraExposureValue).
        /// </summary>
        public virtual bool? ClientMicroICameraExposureAuto { get; set; }
        /// <summary>
        /// The camera exposure value (hundreds of microseconds)
        /// use this if CameraExposureAuto is false
        /// </summary>
        public virtual int? ClientMicroICameraExposureValue { get; set; }
        /// <summary>
        /// If UEye camera. The initial exposure value applied to look for wells that may not be up to the mark/filled/on cassette.
        /// </summary>
        public virtual int? ClientMicroIUEyeWellSearchExposure { get; set; }

        /// <summary>
        /// Returns null, not an empty list, when nothing is stored. Callers must null-check, and
        /// null means no manual steps. Text that is not a JSON integer array, such as "10,20",
        /// makes DeserializeObject throw rather than return null.
        /// </summary>
        public virtual List<int> ClientMicroIManualFocusHeightsList()
        {
            // Whitespace-only text counts as unset, so "  " gives null and is never handed to the
            // JSON parser.
            if (string.IsNullOrWhiteSpace(this.ClientMicroIManualFocusHeights)) return null;
            // Expects a JSON array of integers. "[30,60,90]" becomes a list of three steps.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(this.ClientMicroIManualFocusHeights);
        }

        public virtual int? ClientIcdWaitBeforeInitialSec { get; set; }
        public virtual int? ClientIcdWaitAfterMoveSec { get; set; }
        public virtual string ClientIcdManualFocusHeights { get; set; }
        public virtual int? ClientIcdIlluminationValue { get; set; }
        public virtual bool? ClientIcdCameraExposureAuto { get; set; }
        public virtual int? ClientIcdCameraExposureValue { get; set; }
        public virtual int? ClientIcdUEyeWellSearchExposure { get; set; }

        /// <summary>
        /// Same contract as the MicroI list. Null when unset, and an exception on text that is not
        /// a JSON integer array.
        /// </summary>
        public virtual List<int> ClientIcdManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(this.ClientIcdManualFocusHeights)) return null;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(this.ClientIcdManualFocusHeights);
        }

        /// <summary>
        /// Staff set of the same settings as the Client set above, stored side by side in one row.
        /// </summary>
        public virtual int? StaffMicroIWaitBeforeInitialSec { get; set; }
        public virtual int? StaffMicroIWaitAfterMoveSec { get; set; }
        public virtual string StaffMicroIManualFocusHeights { get; set; }
        public virtual int? StaffMicroIIlluminationValue { get; set; }
        public virtual bool? StaffMicroICameraExposureAuto { get; set; }
        public virtual int? StaffMicroICameraExposureValue { get; set; }
        public virtual int? StaffMicroIUEyeWellSearchExposure { get; set; }

        /// <summary>
        /// Null when unset. Callers must not treat null as an empty list.
        /// </summary>
        public virtual List<int> StaffMicroIManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(this.StaffMicroIManualFocusHeights)) return null;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(this.StaffMicroIManualFocusHeights);
        }

        public virtual int? StaffIcdWaitBeforeInitialSec { get; set; }
        public virtual int? StaffIcdWaitAfterMoveSec { get; set; }
        public virtual string StaffIcdManualFocusHeights { get; set; }
        public virtual int? StaffIcdIlluminationValue { get; set; }
        public virtual bool? StaffIcdCameraExposureAuto { get; set; }
        public virtual int? StaffIcdCameraExposureValue { get; set; }
        public virtual int? StaffIcdUEyeWellSearchExposure { get; set; }
        // Offsets
        public virtual bool? OffsetIsFromHome { get; set; }

        /// <summary>
        /// Same null-when-unset rule as the other three list readers.
        /// </summary>
        public virtual List<int> StaffIcdManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(this.StaffIcdManualFocusHeights)) return null;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(this.StaffIcdManualFocusHeights);
        }

    }

}
