/*
 * Copies and fills raw memory blocks. Each public method calls the ntdll export when the process
 * runs on Win32NT, and otherwise does the same work in managed code. The IntPtr copy falls back
 * through the byte-pointer overload.
 */
using System;
using System.Runtime.InteropServices;

namespace ImageProcessing
{
    public class Win32
    {
        /// <summary>
        /// memcpy and memset exported by ntdll use the C calling convention, hence Cdecl.
        /// ntdll exists on Windows only; elsewhere (Mono on Linux) the same copy and fill are done
        /// in managed code.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ntdllMemcpy(IntPtr dst, IntPtr src, int count);

        [DllImport("ntdll.dll", EntryPoint = "memcpy", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static unsafe extern byte* ntdllMemcpy(byte* dst, byte* src, int count);

        [DllImport("ntdll.dll", EntryPoint = "memset", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ntdllMemset(IntPtr dst, Int32 filler, Int32 count);

        /// <summary>
        /// This is read once when the class initialises, so every later call takes the same branch.
        /// </summary>
        private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static unsafe IntPtr memcpy(IntPtr dst, IntPtr src, int count)
        {
            if (isWindows)
                return ntdllMemcpy(dst, src, count);
            // The fallback goes through the byte* overload, so the managed copy lives in one
            // place; it returns dst as C memcpy does.
            memcpy((byte*)dst.ToPointer(), (byte*)src.ToPointer(), count);
            return dst;
        }

        public static unsafe byte* memcpy(byte* dst, byte* src, int count)
        {
            if (isWindows)
                return ntdllMemcpy(dst, src, count);
            // count is also passed as the destination size, so the caller must guarantee that dst
            // holds count bytes.
            Buffer.MemoryCopy(src, dst, count, count);
            return dst;
        }

        public static unsafe IntPtr memset(IntPtr dst, Int32 filler, Int32 count)
        {
            if (isWindows)
                return ntdllMemset(dst, filler, count);
            byte* p = (byte*)dst.ToPointer();
            // Only the low byte of filler is written; for example, 0x1FF writes 0xFF. A count of
            // zero or less writes nothing.
            for (int i = 0; i < count; i++)
                p[i] = (byte)filler;
            return dst;
        }
    }
}
