using System;

namespace LanviZa.Resources.Events
{
    /// <summary>
    ///     CassetteMovementEventArgs is an EventArgs object that holds information relating to cassette movements inside the instrument.
    /// </summary>
    public class CassetteMovementEventArgs : EventArgs
	{
		/// <summary>
		/// True/False at the well position relating to this cassette movement.
		/// </summary>
		public bool AtWell { get; private set; }

		/// <summary>
		/// The number of the cassette associated with this movement event.
		/// </summary>
		public int CassetteNumber { get; private set; }

		/// <summary>
		/// The number of total cassettes.
		/// </summary>
		public int TotalCassettes { get; private set; }

		/// <summary>
		///     The well number at which the cassette is.
		/// </summary>
		public int WellNumber { get; private set; }

        /// <summary>
        /// Create a CassetteMovementEventArgs.
        /// </summary>
        /// <param name="cassetteNumber">Cassette number.</param>
        /// <param name="totalCassettes">Total number of cassettes.</param>
        /// <param name="wellNumber">Well number cassette is at.</param>
        /// <param name="atWell">True/False if cassette is at well.</param>
        public CassetteMovementEventArgs(int cassetteNumber, int totalCassettes, int wellNumber, bool atWell)
        {
            // All values are stored as given. Nothing ties CassetteNumber to TotalCassettes or
            // checks WellNumber, so a caller must keep them consistent.
            CassetteNumber = cassetteNumber;
            TotalCassettes = totalCassettes;
            WellNumber = wellNumber;
			// AtWell is carried independently of WellNumber, so a WellNumber may be reported even
			// while AtWell is false.
			AtWell = atWell;
		}
    }
}
