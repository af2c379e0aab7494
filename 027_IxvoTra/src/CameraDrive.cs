/*
 * Tracks the camera stepper drive. It holds direction and home-step constants and a state, and
 * every state assignment is broadcast through the core's event handler. Position reads are
 * delegated to the core's camera stepper, and positions in micro steps are converted to
 * millimetres with the steps-per-mm factor.
 */
using ElbeRen;
using LanviZa;

namespace IxvoTra
{
	public class CameraDrive
	{
		private readonly MeldatroCore theMeldatroCore;

		/// <summary>
		/// Steps per millimetre: for example, 4878 steps / 487.805 gives 10.0000 mm in the position
		/// string.
		/// </summary>
		internal const double CameraStepsPerMmFactor = 487.805;
		protected internal bool Moving;

		protected internal const StepperMotor.Directions CameraDriveDown = StepperMotor.Directions.Clockwise;

		protected internal const StepperMotor.Directions CameraDriveUp =
			StepperMotor.Directions.CounterClockwise;

		protected internal const int CameraDriveHomeSteps = 5500;

		private MeldatroConstants.CameraDriveStates state;

		public CameraDrive(MeldatroCore theMeldatroCore)
		{
			this.theMeldatroCore = theMeldatroCore;
			theMeldatroCore.TheMeldatroCoreEventHandler += TheMeldatroCore_TheMeldatroCoreEventHandler;
		}

		/// <summary>
		/// Setting the state, even to the same value, raises a CameraDriveStateChanged event that
		/// carries the new state.
		/// </summary>
		protected internal MeldatroConstants.CameraDriveStates State
		{
			get { return state; }
			set
			{
				state = value;
				theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes
				                                                                      .CameraDriveStateChanged)
				                                         	{CameraDriveState = value});
			}
		}

		protected internal bool IsPositionKnown()
		{
			// Both Unknown and PositionUnknown count as not known; every other state is treated as
			// a known position.
			if (state == MeldatroConstants.CameraDriveStates.Unknown ||
			    state == MeldatroConstants.CameraDriveStates.PositionUnknown) {
				return false;
			}
			return true;
		}

		public long CurrentAbsoluteMicroPosition
		{
			get
			{
				if (theMeldatroCore != null && theMeldatroCore.CameraStepper != null) {
					return theMeldatroCore.CameraStepper.CurrentAbsoluteMicroPosition;
				} else {
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Interesting,
					                                     "CameraDrive.CurrentAbsoluteMicroPosition: (theMeldatroCore != null && theMeldatroCore.CameraStepper != null) is false.");
				}
				// long.MinValue signals that no camera stepper was available, and
				// GetCurrentPositionString formats it as is.
				return long.MinValue;
			}
		}

		public string GetCurrentPositionString()
		{
			string retVal = "";
			long curAbsMicroPos = CurrentAbsoluteMicroPosition;
			retVal += curAbsMicroPos + " steps [" + (curAbsMicroPos/CameraStepsPerMmFactor).ToString("F4") + "mm]";
			return retVal;
		}

		private void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
		{
			//nop
		}
	}
}
