using System;
using System.Runtime.InteropServices;

namespace IxvoTra.Helpers
{
    /// <summary>
    /// Keeps the computer from going to sleep while a long job (such as a sync) runs, and lets it
    /// sleep again afterwards. Only Windows has the power request; elsewhere both calls do nothing.
    /// </summary>
    public static class ComputerPower
    {
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void PreventSleep()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetThreadExecutionState(EsContinuous | EsSystemRequired);
            }
        }

        public static void AllowSleep()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetThreadExecutionState(EsContinuous);
            }
        }
    }
}
