// Stand-in for the uEye camera .NET SDK: the driver's process-wide configuration
// (uEye.Configuration.Ipo, uEye.Configuration.CPUIdleState), held in memory.
using uEye.Defines;

namespace uEye
{
    public static class Configuration
    {
        public static class Ipo
        {
            private static bool enabled;

            public static bool Supported
            {
                // Fixed at true in this stub, whatever the machine; the real SDK reports what the
                // installed driver supports.
                get { return true; }
            }

            public static bool Enabled
            {
                get { return enabled; }
                set { enabled = value; }
            }

            public static Status GetEnable(out bool aEnabled)
            {
                aEnabled = enabled;
                return Status.Success;
            }

            public static Status SetEnable(bool aEnabled)
            {
                enabled = aEnabled;
                return Status.Success;
            }
        }

        public static class CPUIdleState
        {
            private static IdleState disableOnOpen;

            public static Status GetDisableOnOpen(out IdleState aState)
            {
                aState = disableOnOpen;
                return Status.Success;
            }

            public static Status SetDisableOnOpen(IdleState aState)
            {
                if ((aState & ~IdleState.BothDisabled) != 0)
                {
                    return Status.InvalidParameter;
                }
                disableOnOpen = aState;
                return Status.Success;
            }
        }
    }
}
