using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace LanviZa.Resources.Parameters
{
	/// <summary>
	///     Container object for parameters used by the image capture.
	/// </summary>
	public class CaptureParameters
	{
		/// <summary>
		///     Exposure time for use during well search.
		/// </summary>
		public double WellSearchExposure { get; private set; }

		/// <summary>
		///     Illumination value for use during well search.
		/// </summary>
		public int WellSearchIllumination { get; private set; }

		/// <summary>
		///     Exposure time for use during capture.
		/// </summary>
		public double CaptureExposure { get; private set; }

		/// <summary>
		///     Illumination value for use during capture.
		/// </summary>
		public int CaptureIllumination { get; private set; }

		/// <summary>
		///     Automatically adjust the exposure.
		/// </summary>
		public bool EnableAutoExposure { get; private set; }

		/// <summary>
		///     Automatically adjust focus depth.
		/// </summary>
		public bool EnableAutoFocus { get; private set; }

		/// <summary>
		///     Hard offsets from edge of well at which to capture a video.
		/// </summary>
		public IReadOnlyCollection<int> CaptureOffsets { get; private set; }

		/// <summary>
		///     Stack together images from different well search positions.
		/// </summary>
		public bool StackImages { get; private set; }

		/// <summary>
		///     Delay in milliseconds to wait after moving to first well position before capturing image.
		/// </summary>
		public int WaitAtFirstWell { get; private set; }

		/// <summary>
		///     Delay in milliseconds to wait after moving to second well position before capturing image.
		/// </summary>
		public int WaitAtSecondWell { get; private set; }

		/// <summary>
		///     Number of cassettes to capture at one time
		/// </summary>
		public int CassettesToCapture { get; private set; }

        /// <summary>
		/// Create a CaptureParameters object.
		/// </summary>
		/// <param name="wellSearchExposure">Shutter speed in seconds during well search.</param>
		/// <param name="wellSearchIllumination">Illumination level (0-255%) during well search.</param>
		/// <param name="captureExposure">Shutter speed in seconds during capture.</param>
		/// <param name="captureIllumination">Illumination level (0-255%) during capture.</param>
		/// <param name="enableAutoExposure">Auto exposure true/false.</param>
		/// <param name="enableAutoFocus">Auto focus true/false.</param>
		/// <param name="captureOffsets">Offsets from wall of well at which to capture.</param>
		/// <param name="stackImages">Stack wall, leading, and trailing edge well searches together?</param>
		/// <param name="waitAtFirstWell">Wait time after reaching first well position.</param>
		/// <param name="waitAtSecondWell">Wait time after reaching second well position.</param>
		/// <param name="cassettesToCapture">Number of cassettes to capture at one time</param>
		public CaptureParameters(double wellSearchExposure, int wellSearchIllumination, double captureExposure, int captureIllumination,
            bool enableAutoExposure, bool enableAutoFocus, IList<int> captureOffsets, bool stackImages,
			int waitAtFirstWell, int waitAtSecondWell, int cassettesToCapture)
		{
			// Exposure values are in seconds and are stored as given, without validation.
			WellSearchExposure = wellSearchExposure;
			// The illumination scale is documented as 0 to 255, but nothing enforces that range
			// here.
			WellSearchIllumination = wellSearchIllumination;
			CaptureExposure = captureExposure;
			CaptureIllumination = captureIllumination;
			EnableAutoExposure = enableAutoExposure;
			EnableAutoFocus = enableAutoFocus;
			// ReadOnlyCollection wraps the caller's list instead of copying it. Later changes to
			// that list still show through CaptureOffsets, and a null list throws
			// ArgumentNullException.
			CaptureOffsets = new ReadOnlyCollection<int>(captureOffsets);
			StackImages = stackImages;
			// Both wait values are in milliseconds. Zero means no delay, and negative values are
			// not rejected.
			WaitAtFirstWell = waitAtFirstWell;
			WaitAtSecondWell = waitAtSecondWell;
			// CassettesToCapture is stored without any check, so zero or negative counts are
			// accepted.
			CassettesToCapture = cassettesToCapture;
		}
	}
}
