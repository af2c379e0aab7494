using System.Text;

namespace LanviZa.Resources.Status
{
	/// <summary>
	///     Container object for camera/microcontroller status objects.
	/// </summary>
	public class LanviZaStatus
	{
		/// <summary>
		///     <see cref="MicroControllerStatus" /> object.
		/// </summary>
		public MicroControllerStatus MicroControllerStatus { get; private set; }

		/// <summary>
		///     <see cref="CameraStatus" /> obejct.
		/// </summary>
		public CameraStatus CameraStatus { get; private set; }

        /// <summary>
        ///     Constructor for creating an object to contain camera/microcontroller status objects.
        /// </summary>
        /// <param name="microControllerStatus">Microcontroller status.</param>
        /// <param name="cameraStatus">Camera status.</param>
        public LanviZaStatus(MicroControllerStatus microControllerStatus, CameraStatus cameraStatus)
		{
			// Either status may be null; the object is still built, and ToString reports the
			// missing part.
			MicroControllerStatus = microControllerStatus;
			CameraStatus = cameraStatus;
		}

        /// <summary>
        ///     Produces a string description of the Status.
        /// </summary>
        public override string ToString()
		{
			var builder = new StringBuilder();

			builder.AppendLine("Micro Controller:");
			// The explicit "NULL" line stands in for a missing section, because calling ToString
			// on a null child would throw.
			if (MicroControllerStatus == null) builder.AppendLine("NULL");
			else builder.AppendLine(MicroControllerStatus.ToString());
			
            builder.AppendLine("Camera:");
			if (CameraStatus == null) builder.AppendLine("NULL");
			else builder.AppendLine(CameraStatus.ToString());
			
            // Both sections always appear, in controller-then-camera order, whether or not they
            // are null.
            return builder.ToString();
		}
	}
}
