using System;
using LanviZa.Resources.Status;
using LanviZa.Resources.Parameters;

namespace LanviZa.Resources.Events
{
	/// <summary>
	///     Handler for LanviZaRequestSettings event.
	/// </summary>
	public class LanviZaRequestSettingsEventArgs : EventArgs
	{
		/// <summary>
		///     Status object containing camera, and microcontroller information.
		/// </summary>
		public LanviZaStatus Status { get; private set; }

		/// <summary>
		///     Parameters object used for Image capture.
		/// </summary>
		public CaptureParameters CaptureParameters { get; set; }

        /// <summary>
        ///     Constructor for creating a LanviZaRequestSettingsEventArgs object.
        /// </summary>
        /// <param name="status">The status of considered camera and microcontroller.</param>
        public LanviZaRequestSettingsEventArgs(LanviZaStatus status)
		{
			// CaptureParameters is not set here. It stays null until a handler assigns it, so the
			// code that raises the event must check for null afterwards.
			Status = status;
		}
	}

    /// <summary>
    ///     Handler for CameraImageRecieved event.
    /// </summary>
    public class CameraImageEventArgs : EventArgs
	{
	    /// <summary>
        ///     Bytes of the current image.
        /// </summary>
		private byte[] _ImageBytes;
		/// <summary>
		/// ImageBytes is read-only but returns the stored array itself, so any handler can change
		/// the bytes that other handlers see.
		/// </summary>
		public byte[] ImageBytes
		{
			get { return _ImageBytes; }
		}

        /// <summary>
        ///     Constructor for creating a CameraImageEventArgs.
        /// </summary>
        /// <param name="imageBytes">Image in byte form.</param>
        public CameraImageEventArgs(byte[] imageBytes)
		{
			// The array is kept by reference and not copied; a null array is accepted.
			_ImageBytes = imageBytes;
		}
	}

	/// <summary>
	///     General handler for use with simple non-returning events with only requirement for an EventArgs argument.
	/// </summary>
	public class LanviZaEventArgs : EventArgs
	{
        /// <summary>
        ///     Blank instantiation of non-returning events.
        /// </summary>
        public LanviZaEventArgs() { }
	}
}
