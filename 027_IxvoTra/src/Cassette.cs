/*
 * Tracks the cassette stepper. It holds constants for direction, homing and exit distances, a
 * state that is broadcast on every assignment, and a Moving flag kept up to date from core events.
 * The constructor subscribes to the core's event handler. The handler sets Moving when a cassette
 * go or go-home Arduino command starts, or when a manual cassette move starts. It clears Moving
 * when a cassette go, go-home or manual move finishes. Positions come from the core's cassette
 * stepper in micro steps.
 */
using LanviZa;
using IxvoTra.Commands;
using ElbeRen;

namespace IxvoTra
{
	public class Cassette
	{
		private readonly MeldatroCore theMeldatroCore;
		private MeldatroConstants.CassetteStates state;

		protected internal const StepperMotor.Directions CassetteForward = StepperMotor.Directions.Clockwise;
		protected internal const int CassetteHomeSteps = 1500;
		protected internal const int CassetteExitFromHomeSteps = 4494;
		/// <summary>
		/// Steps per millimetre for the cassette: 699 steps / 69.93 gives 10.00 mm in the position
		/// string.
		/// </summary>
		internal const double CassetteStepsPerMmFactor = 69.93;
		protected internal bool Moving;

		public Cassette(MeldatroCore theMeldatroCore)
		{
			this.theMeldatroCore = theMeldatroCore;
			theMeldatroCore.TheMeldatroCoreEventHandler += TheMeldatroCore_TheMeldatroCoreEventHandler;
		}

		/// <summary>
		/// Every assignment raises CassetteStateChanged with the new value, so listeners also hear
		/// repeated states.
		/// </summary>
		protected internal MeldatroConstants.CassetteStates State
		{
			get { return state; }
			set
			{
				state = value;
				theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes
				                                                                      .CassetteStateChanged)
				                                         	{CassetteState = value});
			}
		}

		protected internal bool IsPositionKnown()
		{
			// Unknown and PositionUnknown both mean not known; any other state counts as known.
			if (state == MeldatroConstants.CassetteStates.Unknown ||
			    state == MeldatroConstants.CassetteStates.PositionUnknown) {
				return false;
			}
			return true;
		}

		public long CurrentAbsoluteMicroPosition
		{
			get
			{
				if (theMeldatroCore != null && theMeldatroCore.CassetteStepper != null) {
					return theMeldatroCore.CassetteStepper.CurrentAbsoluteMicroPosition;
				} else {
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Interesting,
					                                     "Cassette.CurrentAbsoluteMicroPosition: (theMeldatroCore != null && theMeldatroCore.CassetteStepper != null) is false.");
				}
				// long.MinValue is returned when the core or its cassette stepper is absent, after
				// an informational message.
				return long.MinValue;
			}
		}

		public string GetCurrentPositionString()
		{
			string retVal = "";
			long curAbsMicroPos = CurrentAbsoluteMicroPosition;
			retVal += curAbsMicroPos + " steps [" + (curAbsMicroPos/CassetteStepsPerMmFactor).ToString("F2") + "mm]";
			return retVal;
		}

		private void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
		{
			// The command is inspected only for StartedArduinoCommand; other events set or clear
			// Moving by their type alone.
			CommandBase cmdBase = args.Command;
			switch (args.EventType) {
				case MeldatroCoreEventArgs.EventTypes.StartedArduinoCommand:
					// The is check also rejects null, so a missing or non-Arduino command leaves
					// Moving unchanged.
					if (cmdBase != null && cmdBase is ArduinoCommand) {
						switch (((ArduinoCommand)cmdBase).theCommand) {
							case ArduinoCommand.ArduinoCommandset.GoStepsCassette:
								Moving = true;
								break;
							case ArduinoCommand.ArduinoCommandset.GoHomeStepsCassette:
								Moving = true;
								break;
						}
					}
					break;
				// Camera, sleep, generic go and driver power events are listed here but leave the
				// cassette's Moving flag as it is.
				case MeldatroCoreEventArgs.EventTypes.StepperCameraReady:
					break;
				case MeldatroCoreEventArgs.EventTypes.StepperCassetteReady:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedGoCameraCommand:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedGoCassetteCommand:
					Moving = false;
					break;
				case MeldatroCoreEventArgs.EventTypes.IoReadingCamera:
					break;
				case MeldatroCoreEventArgs.EventTypes.IoReadingCassette:
					break;
				case MeldatroCoreEventArgs.EventTypes.StartedManualGoCassette:
					Moving = true;
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedManualGoCassette:
					Moving = false;
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedGoHomeCassetteCommand:
					Moving = false;
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedSleepAfterGoCassette:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedSleepAfterGoCamera:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedSleepCamera:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedSleepCassette:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedUnspecificGoCommand:
					break;
				case MeldatroCoreEventArgs.EventTypes.EasyDriverPowerChanged:
					break;
			}
		}
	}
}
