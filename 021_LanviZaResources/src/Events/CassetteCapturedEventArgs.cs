namespace LanviZa.Resources.Events
{
    /// <summary>
    ///     ImagePathEventArgs holds the location of a captured file along with its cassette number and well position.
    /// </summary>
    public class ImagePathEventArgs
	{
		/// <summary>
		///     The cassette number.
		/// </summary>
		public int CassetteNumber { get; private set; }

		/// <summary>
		///     The well position.
		/// </summary>
		public int WellPosition { get; private set; }

		/// <summary>
		///     ImagePath is the location of the captured video file on the current computer's hard drive.
		/// </summary>
		public string ImagePath { get; set;}

		/// <summary>
		///     Constructor for creating an ImagePathEventArgs object.
		/// </summary>
		/// <param name="imagePath">File path of the captured video.</param>
		/// <param name="cassetteNumber">The cassette number.</param>
		/// <param name="wellPosition">The well position.</param>
        public ImagePathEventArgs(string imagePath, int cassetteNumber, int wellPosition)
		{
			// ImagePath has a public setter, so a handler may replace the path after the event is
			// raised. Every other property is fixed at construction.
			ImagePath = imagePath;
			CassetteNumber = cassetteNumber;
			WellPosition = wellPosition;
        }
	}
}
namespace LanviZa.Resources.Events
{
	/// <summary>
	/// Carries one on/off value for events that report only a state change.
	/// </summary>
	public class BooleanEventArgs : System.EventArgs
	{
		/// <summary>
		/// The current state of a boolean event.
		/// </summary>
		public bool State { get; private set; }

		public BooleanEventArgs(bool state) { State = state; }
	}
}
