/*
 * Records whether an end switch was hit and the value at the hit, tagged with which switch.
 */
namespace IxvoTra
{
	public class EndSwitchStatus
	{
		public bool Hit;

		/// <summary>
		/// Stays int.MinValue until a hit value is assigned.
		/// </summary>
		public int HitValue = int.MinValue;

		private readonly EndSwitchTypes theEndSwitchType;

		public EndSwitchStatus(EndSwitchTypes anEndSwitchType)
		{
			theEndSwitchType = anEndSwitchType;
		}

		public override string ToString()
		{
			return "EndSwitch Hit: " + Hit + " HitValue: " + HitValue;
		}

		public enum EndSwitchTypes
		{
			Unknown = 0,
			CassetteHome,
			CameraLowerEnd
		}
	}
}
