using FecpakG2DataSync.Entities;

namespace RalreTra.Models
{
	/// <summary>
	/// A device's status together with what the device setup adds before it is saved
	/// (api/ICD/SaveAquiredMicroIDetails): the id entered for the unit, the log file in use and
	/// whether the camera calibrated itself.
	/// </summary>
	public class MeldatroStatusExtended : MeldatroStatus
	{
		public int CysavelId { get; set; }
		public string CurrentLogPath { get; set; }
		public bool IsAutoCalibrated { get; set; }
	}
}
