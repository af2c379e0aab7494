namespace LanviZa.Resources.Log
{
	/// <summary>
	/// Only the names are meaningful. The underlying values follow declaration order, starting at
	/// zero with Error, so inserting or reordering members changes any stored or compared numeric
	/// value.
	/// </summary>
	public enum MessageType
	{
	    /// <summary>
	    /// Indicates a system error occurred internally.
	    /// </summary>
		Error,

	    /// <summary>
	    /// Indicates a minor system problem that will not stop program execution.
	    /// </summary>
		Warning,

	    /// <summary>
	    /// Indicates a normal task had been executed.
	    /// </summary>
		Event,

	    /// <summary>
	    /// Indicates a message used for debugging an error.
	    /// </summary>
		Debug,

	    /// <summary>
	    /// An info message indicating a system event.
	    /// </summary>
		SystemInfo,

	    /// <summary>
	    /// An informational message sent from the instrument.
	    /// </summary>
		Info,

        /// <summary>
        /// Indicates current system status.
        /// </summary>
		Status,

	    /// <summary>
	    /// Indicates a request to cancel was sent to the instrument.
	    /// </summary>
		Cancellation,

        /// <summary>
        /// An error occurred during image capture.
        /// </summary>
        ImageCaptureError,

        /// <summary>
        /// Message sent to instrument during comand/setting query and response.
        /// </summary>
        MessageToSerial,

        /// <summary>
        /// Message recieved from instrument during comand/setting query and response.
        /// </summary>
        MessageFromSerial,

        /// <summary>
        /// Detailed step-by-step message used when diagnosing device communication.
        /// </summary>
        Diagnostic,

        /// <summary>
        /// General information about a task in progress.
        /// </summary>
        Information,

        /// <summary>
        /// Fine-grained trace of a method's progress.
        /// </summary>
        Trace,

        /// <summary>
        /// An error the system cannot recover from.
        /// </summary>
        Fatal,

        /// <summary>
        /// A warning about a problem that does not stop execution.
        /// </summary>
        Warn,
	}
}
