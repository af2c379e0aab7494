using System.Text;

namespace LanviZa.Resources.Status
{
	/// <summary>
	/// Holds a snapshot of the controller's motor, LED, sensor and illumination state; every value
	/// is set once in the constructor and never changes after that.
	/// </summary>
	public class MicroControllerStatus
	{
		/// <summary>
		///     The sleeping state of the camera accuator motor.
		/// </summary>
		public bool CameraAccuatorSleeping { get; private set; }

		/// <summary>
		///     Whether the camera accuator motor sleeps after a go command.
		/// </summary>
		public bool CameraAccuatorSleepAfterGo { get; private set; }

		/// <summary>
		///     The sleeping state of the cassette stepper motor.
		/// </summary>
		public bool CassetteStepperSleeping { get; private set; }

		/// <summary>
		///     Whether the cassette stepper motor sleeps after a go command.
		/// </summary>
		public bool CassetteStepperSleepAfterGo { get; private set; }

		/// <summary>
		///     The firmware version number.
		/// </summary>
		public int FirmwareVersion { get; private set; }

		/// <summary>
		///     The PCB Type/Version.
		/// </summary>
		public string PcbVersion { get; private set; }

		/// <summary>
		///     The Serial number.
		/// </summary>
		public string SerialNumber { get; private set; }

		/// <summary>
		///     The microcontroller temperature.
		/// </summary>
		public double Temperature { get; private set; }

		/// <summary>
		///     True/False the magnet sensor state.
		/// </summary>
		public bool CameraIsHome { get; private set; }

		/// <summary>
		///     True/False the green LED on state.
		/// </summary>
		public bool GreenLedOn { get; private set; }

		/// <summary>
		///     True/False the blue LED on state.
		/// </summary>
		public bool BlueLedOn { get; private set; }

		/// <summary>
		///     What value is the current illumination at?
		/// </summary>
		public int IlluminationValue { get; private set; }

        /// <summary>
		/// Creates a MicroControllerStatus object.
		/// </summary>
		/// <param name="serialNumber">Serial number.</param>
		/// <param name="firmwareVersion">Firmware version.</param>
		/// <param name="temperature">Temperature.</param>
		/// <param name="pcbVersion">PCB Version.</param>
		/// <param name="cameraIsHome">Magnet sensor state.</param>
		/// <param name="cameraAccuatorSleeping">Camera accuator motor sleeping state.</param>
		/// <param name="cameraAccuatorSleepAfterGo">Camera accuator motor sleeps after a go command.</param>
		/// <param name="cassetteStepperSleeping">Cassette stepper motor sleeping state.</param>
		/// <param name="cassetteStepperSleepAfterGo">Cassette stepper motor sleeps after a go command.</param>
		/// <param name="greenLedOn">Green LED state.</param>
		/// <param name="blueLedOn">Blue LED state.</param>
		/// <param name="illuminationValue">Illumination value.</param>
		public MicroControllerStatus(string serialNumber, int firmwareVersion, double temperature,
            string pcbVersion, bool cameraIsHome, bool cameraAccuatorSleeping, bool cameraAccuatorSleepAfterGo,
            bool cassetteStepperSleeping, bool cassetteStepperSleepAfterGo, bool greenLedOn, bool blueLedOn,
            int illuminationValue)
		{
			// All values are copied exactly as given, with no NUL stripping and no range checks,
			// unlike CameraStatus.
			SerialNumber = serialNumber;
			FirmwareVersion = firmwareVersion;
			// Temperature is stored as a raw double; no unit or conversion is applied here.
			Temperature = temperature;
			PcbVersion = pcbVersion;
			// CameraIsHome reflects the magnet sensor state, as the parameter documentation notes.
			CameraIsHome = cameraIsHome;
			CameraAccuatorSleeping = cameraAccuatorSleeping;
            CameraAccuatorSleepAfterGo = cameraAccuatorSleepAfterGo;
            CassetteStepperSleeping = cassetteStepperSleeping;
            CassetteStepperSleepAfterGo = cassetteStepperSleepAfterGo;
			GreenLedOn = greenLedOn;
			BlueLedOn = blueLedOn;
			// IlluminationValue uses the same int scale as the illumination settings in
			// CaptureParameters.
			IlluminationValue = illuminationValue;
		}

        /// <summary>
        ///     Produces a string description of the Microcontroller Status.
        /// </summary>
        public override string ToString()
		{
			var builder = new StringBuilder();

			builder.AppendLine($"Serial Number: {SerialNumber}");
			builder.AppendLine($"Firmware Version: {FirmwareVersion}");
			// Temperature formats with the current culture, so the decimal separator depends on
			// the machine, for example 36.5 or 36,5.
			builder.AppendLine($"Temperature: {Temperature}");
			builder.AppendLine($"PCB Version: {PcbVersion}");
			builder.AppendLine($"Camera is Home: {CameraIsHome}");
			builder.AppendLine($"Camera Accuator Sleeping: {CameraAccuatorSleeping}");
            builder.AppendLine($"Camera Accuator Sleep After Go: {CameraAccuatorSleepAfterGo}");
            builder.AppendLine($"Cassette Stepper Sleeping: {CassetteStepperSleeping}");
            builder.AppendLine($"Cassette Stepper Sleep After Go: {CassetteStepperSleepAfterGo}");
            // The summary prints the blue LED before the green one, the reverse of the property
            // and constructor order.
            builder.AppendLine($"Blue LED On: {BlueLedOn}");
			builder.AppendLine($"Green LED On: {GreenLedOn}");
			builder.AppendLine($"Illumination: {IlluminationValue}");

			// The text ends with a trailing newline from the last AppendLine.
			return builder.ToString();
		}
	}
}
