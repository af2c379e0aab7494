using System;
using System.Runtime.InteropServices;

namespace ImageProcessing
{
    public class Win32
    {
        /// <summary>
        /// memcpy and memset exported by ntdll use the C calling convention, hence Cdecl.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr dst, IntPtr src, int count);

        [DllImport("ntdll.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern byte* memcpy(byte* dst, byte* src, int count);

        [DllImport("ntdll.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memset(IntPtr dst, Int32 filler, Int32 count);

    }
}
