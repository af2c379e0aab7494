/*
 * Holds one record of imaging settings for two devices, MicroI and Icd, each in a client and a
 * staff variant, plus per-device sample exposures and a few flags. Each of the four variants
 * repeats the same seven nullable settings, so any of them can be left unset. Manual focus heights
 * are kept as JSON text, and four matching methods parse that text into integer lists when it is
 * read.
 */
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    public class BaseMicroIParameter
    {
        /// <summary>
        /// KeyId is the storage key; Id is a separate identifier marked by the CysavelIdentifier
        /// attribute. Changing either one changes how rows are matched.
        /// </summary>
        [Key]
        public int? KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int Id { get; set; }

        public virtual int? AnimalTypeId { get; set; }
        public virtual bool? UEyeParameters { get; set; }

        public virtual int? ClientMicroIWaitBeforeInitialSec { get; set; }
        public virtual int? ClientMicroIWaitAfterMoveSec { get; set; }
        /// <summary>
        /// JSON array text such as "[120,140]"; ClientMicroIManualFocusHeightsList turns it into a
        /// list of integers.
        /// </summary>
        public virtual string ClientMicroIManualFocusHeights { get; set; }
        public virtual int? ClientMicroIIlluminationValue { get; set; }
        public virtual bool? ClientMicroICameraExposureAuto { get; set; }
        public virtual int? ClientMicroICameraExposureValue { get; set; }
        public virtual int? ClientMicroIUEyeWellSearchExposure { get; set; }

        /// <summary>
        /// Returns null, not an empty list, for null, empty or whitespace text. Otherwise Json.NET
        /// parses the text, so "[120,140]" gives {120, 140}, and malformed text throws an
        /// exception.
        /// </summary>
        public virtual List<int> ClientMicroIManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(ClientMicroIManualFocusHeights))
                return null;
            return JsonConvert.DeserializeObject<List<int>>(ClientMicroIManualFocusHeights);
        }

        public virtual int? ClientIcdWaitBeforeInitialSec { get; set; }
        public virtual int? ClientIcdWaitAfterMoveSec { get; set; }
        public virtual string ClientIcdManualFocusHeights { get; set; }
        public virtual int? ClientIcdIlluminationValue { get; set; }
        public virtual bool? ClientIcdCameraExposureAuto { get; set; }
        public virtual int? ClientIcdCameraExposureValue { get; set; }
        public virtual int? ClientIcdUEyeWellSearchExposure { get; set; }

        /// <summary>
        /// Same parsing rule as ClientMicroIManualFocusHeightsList, applied to the client Icd text.
        /// </summary>
        public virtual List<int> ClientIcdManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(ClientIcdManualFocusHeights))
                return null;
            return JsonConvert.DeserializeObject<List<int>>(ClientIcdManualFocusHeights);
        }

        public virtual int? StaffMicroIWaitBeforeInitialSec { get; set; }
        public virtual int? StaffMicroIWaitAfterMoveSec { get; set; }
        public virtual string StaffMicroIManualFocusHeights { get; set; }
        public virtual int? StaffMicroIIlluminationValue { get; set; }
        public virtual bool? StaffMicroICameraExposureAuto { get; set; }
        public virtual int? StaffMicroICameraExposureValue { get; set; }
        public virtual int? StaffMicroIUEyeWellSearchExposure { get; set; }

        /// <summary>
        /// Same parsing rule, applied to the staff MicroI text; null for blank input.
        /// </summary>
        public virtual List<int> StaffMicroIManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(StaffMicroIManualFocusHeights))
                return null;
            return JsonConvert.DeserializeObject<List<int>>(StaffMicroIManualFocusHeights);
        }

        public virtual int? StaffIcdWaitBeforeInitialSec { get; set; }
        public virtual int? StaffIcdWaitAfterMoveSec { get; set; }
        public virtual string StaffIcdManualFocusHeights { get; set; }
        public virtual int? StaffIcdIlluminationValue { get; set; }
        public virtual bool? StaffIcdCameraExposureAuto { get; set; }
        public virtual int? StaffIcdCameraExposureValue { get; set; }
        public virtual int? StaffIcdUEyeWellSearchExposure { get; set; }

        public virtual bool? LiveOffsetIsFromHome { get; set; }
        public virtual bool? TestOffsetIsFromHome { get; set; }

        /// <summary>
        /// Same parsing rule, applied to the staff Icd text, even though it sits after the offset
        /// flags.
        /// </summary>
        public virtual List<int> StaffIcdManualFocusHeightsList()
        {
            if (string.IsNullOrWhiteSpace(StaffIcdManualFocusHeights))
                return null;
            return JsonConvert.DeserializeObject<List<int>>(StaffIcdManualFocusHeights);
        }

        /// <summary>
        /// These per-device sample exposures sit outside the client and staff variants, so one
        /// value covers both.
        /// </summary>
        public virtual int? MicroIBrightSampleExposure { get; set; }
        public virtual int? MicroIDarkSampleExposure { get; set; }
        public virtual int? IcdBrightSampleExposure { get; set; }
        public virtual int? IcdDarkSampleExposure { get; set; }
        public virtual bool? SaveImages { get; set; }
    }
}
