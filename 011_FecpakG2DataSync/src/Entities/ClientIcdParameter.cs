using System.Collections.Generic;

namespace FecpakG2DataSync.Entities
{
    using System.ComponentModel.DataAnnotations;
    using FecpakG2DataSync.Helpers;

    /// <summary>
    /// Parameters to be downloaded for ICD if for a Client
    /// </summary>
    public class ClientIcdParameter
    {
        /// <summary>
        /// Per-client ICD parameters. Unlike the override types, most fields are not nullable and
        /// default to zero or false.
        /// </summary>
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int Id { get; set; }

        public virtual int? AnimalTypeId { get; set; }

        /// <summary>
        /// The number of seconds to wait before starting microI test
        /// This first test will purge the excess liquid from the sample duct before test. 
        /// Simultaneously, it may deliver some sample on to the cassette, depending on volume of sample used relative to length of sample presentation duct.
        /// </summary>
        public virtual int WaitBeforeInitialSec { get; set; }

        /// <summary>
        /// The number of seconds to wait after entering each manual step
        /// This second test will refine the volume of sample delivered to the cassette, after wicking occurs in the cassette. 
        /// </summary>
        public virtual int WaitAfterMoveSec { get; set; }


        /// <summary>
        /// The times in seconds to set manual steps. These tell the manual cassette tray how long to wait in absolute seconds for each step. 
        /// If none are set the auto focus is performed.
        /// Max for all the steps should be 120 seconds.
        /// </summary>
        public virtual string ManualFocusHeights { get; set; }

        /// <summary>
        /// The illumination lights intensity value (0 - 255)
        /// </summary>
        public virtual int IlluminationValue { get; set; }

        /// <summary>
        /// Whether to have the camera exposure set to Auto or not
        /// true = automatic camera exposure adjustment (uses IIlluminationValue as a starting point). If wizard was run before (and settings saved) then there is a new property that takes precedence and uses the a setting adjusted during wizard or so as to avoid saturating the camera.
        /// false = a user set fixed camera exposure (use CameraExposureValue).
        /// </summary>
        public virtual bool CameraExposureAuto { get; set; }

        /// <summary>
        /// The camera exposure value (hundreds of microseconds)
        /// use this if CameraExposureAuto is false
        /// </summary>
        public virtual int? CameraExposureValue { get; set; }

        /// <summary>
        /// Gets or Sets whether to use some new parameters for ueye controlled Meldatro units.
        /// Here so that the default settings can be modified in the DB if needed
        /// </summary>
        public virtual bool uEyeParameters { get; set; }
        /// <summary>
        /// The initial exposure value applied to look for wells that may not be up to the mark/filled/on cassette.
        /// </summary>
        public virtual int UEyeWellSearchExposure { get; set; }

         /// <summary>
         /// Never returns null. Blank text gives an empty list, unlike the override types, which
         /// return null.
         /// </summary>
         public virtual List<int> ManualFocusHeightsList()
        {
                List<int> f = null;
                if (string.IsNullOrWhiteSpace(this.ManualFocusHeights)) f = new List<int>();
                else f = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(this.ManualFocusHeights);

                return f;
         }

        public virtual bool? SaveImages { get; set; }
    }
}
