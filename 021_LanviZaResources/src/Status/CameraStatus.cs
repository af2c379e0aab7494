using System;
using System.Text;

namespace LanviZa.Resources.Status
{
	/// <summary>
	///     Helper class containing information about the camera.
	/// </summary>
	public class CameraStatus
	{
        /// <summary>
        ///     The camera's board type.
        /// </summary>
        public string BoardType { get; private set; }

		/// <summary>
		///     The final quality check date for the camera.
		/// </summary>
		public DateTime FinalQualityCheckDate { get; private set; }

		/// <summary>
		///     The camera manufacturer.
		/// </summary>
		public string Manufacturer { get; private set; }

		/// <summary>
		///     The camera's numeric ID.
		/// </summary>
		public int CameraId { get; private set; }

		/// <summary>
		///     The camera serial number.
		/// </summary>
		public string SerialNumber { get; private set; }

		/// <summary>
		///     The camera's board version.
		/// </summary>
		public string BoardVersion { get; private set; }

        /// <summary>
        ///     Constructor for creating a CameraStatus object.
        /// </summary>
        /// <param name="serialNumber">Camera serial number.</param>
        /// <param name="boardType">Camera board type.</param>
        /// <param name="boardVersion">Camera board version.</param>
        /// <param name="finalQualityCheckDate">Date of last camera inspection.</param>
        /// <param name="manufacturer">Manufacturer of camera.</param>
        /// <param name="cameraId">Numeric ID of camera.</param>
        public CameraStatus(string serialNumber, string boardType, string boardVersion, DateTime finalQualityCheckDate, string manufacturer, int cameraId)
		{
		    //  Removes any "NUL" characters from the string.
		    if (!string.IsNullOrWhiteSpace(serialNumber))
		        serialNumber = serialNumber.Replace(Convert.ToChar(0).ToString(), "");
            // Null, empty and whitespace-only values skip the NUL strip and are stored unchanged,
            // so SerialNumber can still be null or blank.
            SerialNumber = serialNumber;

            //  Removes any "NUL" characters from the string.
            if (!string.IsNullOrWhiteSpace(boardType))
                boardType = boardType.Replace(Convert.ToChar(0).ToString(), "");
            // The same strip runs on each text field separately, because any of them may arrive
            // padded with NUL characters, as a fixed-width buffer would be.
            BoardType = boardType;

            //  Removes any "NUL" characters from the string.
            if (!string.IsNullOrWhiteSpace(boardVersion))
                boardVersion = boardVersion.Replace(Convert.ToChar(0).ToString(), "");
            BoardVersion = boardVersion;

		    // The date is stored as given; only ToString trims it to a day.
		    FinalQualityCheckDate = finalQualityCheckDate;

            //  Removes any "NUL" characters from the string.
            if (!string.IsNullOrWhiteSpace(manufacturer))
                manufacturer = manufacturer.Replace(Convert.ToChar(0).ToString(), "");
            Manufacturer = manufacturer;

		    // CameraId is stored without any range check, so zero or negative values pass through.
		    CameraId = cameraId;
		}

        /// <summary>
        ///     Produces a string description of the Camera Status.
        /// </summary>
        public override string ToString()
		{
			// Each line ends with AppendLine, so the result ends in a newline; the enclosing
			// status summary adds one more, leaving a blank line between sections.
			var builder = new StringBuilder();

			builder.AppendLine($"Serial Number: {SerialNumber}");
			builder.AppendLine($"Board Type: {BoardType}");
			builder.AppendLine($"Board Version: {BoardVersion}");
            // The invariant culture and the fixed "yyyy-MM-dd" pattern keep the date text the same
            // on every machine locale, for example "2019-03-07" and never "07/03/2019".
            builder.AppendLine($"Final Quality Check Date: {FinalQualityCheckDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}");
			builder.AppendLine($"Manufacturer: {Manufacturer}");
			// The other string fields print as empty text when null, because interpolation turns
			// null into an empty string.
			builder.AppendLine($"Camera ID: {CameraId}");

			return builder.ToString();
		}
	}
}
