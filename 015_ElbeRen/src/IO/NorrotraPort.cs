/*
 * Abstract byte port. Subclasses supply opening and closing, reading into a buffer at an offset,
 * writing a byte array, and the count of bytes waiting to be read.
 */
using System;
using ElbeRen.Interfaces;

namespace ElbeRen.IO
{
    public abstract class NorrotraPort : INorrotraPort
    {

        protected NorrotraPort()
        {
        }

        public abstract void OpenPort();
        public abstract void ClosePort();
        public abstract void Read(Byte[] data, int offset, int count);
        public abstract void Write(Byte[] data);
        public abstract int BytesToRead { get; }
    }
}
