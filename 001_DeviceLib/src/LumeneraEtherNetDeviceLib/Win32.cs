/*
 * Declares P/Invoke entry points for memcpy and memset in ntdll.dll, with one memcpy overload over
 * IntPtr and one over raw byte pointers for unsafe code.
 */
using System;
using System.Runtime.InteropServices;

namespace LumeneraEtherNetDeviceLib
{
    class Win32
    {
        [DllImport("ntdll.dll")]
        public static extern IntPtr memcpy(IntPtr dst, IntPtr src, int count);

        [DllImport("ntdll.dll")]
        public unsafe static extern byte* memcpy(byte* dst, byte* src, int count);
        
        [DllImport("ntdll.dll")]
        public static extern IntPtr memset(IntPtr dst, int filler, int count);
    }
}
