using System;

namespace DirectShowDeviceLib
{
	/// <summary>
	/// unchecked is required because 0x80070490 exceeds int.MaxValue, so the stored value is
	/// negative.
	/// </summary>
	public class DsResults2
	{
		/// DS_E_PROP_ID_UNSUPPORTED->MIL_EMU0001: The specified property is not supported (unable to emulate because the requested property set, ID, or flags are not valid for this emulator).
		public const int E_PropIDUnsupported = (unchecked((int)0X80070490));

		/// S_OK->((HRESULT)0x00000000L)
		public const System.Int32 S_OK = (0);
	}
}
