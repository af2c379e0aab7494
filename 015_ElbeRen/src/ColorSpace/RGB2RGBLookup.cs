/*
 * Maps each 24-bit RGB color to new red, green and blue bytes through three 16,777,216-entry
 * tables. The tables share the red + green*256 + blue*65536 index and are allocated up front at 16
 * MiB each. SetToGamme fills them with a power curve applied to each channel separately.
 * calculateLookupTableFromFunction fills them from three per-channel delegates and does nothing
 * unless all three are set.
 */
using System;

namespace ElbeRen.ColorSpace
{
    public class RGB2RGBLookup
    {
        private byte[] rLookupTable = new byte[16777216];
        private byte[] gLookupTable = new byte[16777216];
        private byte[] bLookupTable = new byte[16777216];
        
        private RgbLookupFunction rLookupFunction = null;
        private RgbLookupFunction gLookupFunction = null;
        private RgbLookupFunction bLookupFunction = null;

        public byte[] RLookupTable
        {
            get => rLookupTable;
            set => rLookupTable = value;
        }

        public byte[] GLookupTable
        {
            get => gLookupTable;
            set => gLookupTable = value;
        }

        public byte[] BLookupTable
        {
            get => bLookupTable;
            set => bLookupTable = value;
        }

        /// <summary>
        /// For example, (1, 2, 3) gives 1 + 512 + 196608 = 197121.
        /// </summary>
        private static int rgb2Ind(byte red, byte green, byte blue)
        {
            return red + (green << 8) + (blue << 16);
        }

        private void calculateLookupTableFromFunction()
        {
            if (rLookupFunction != null && gLookupFunction != null && bLookupFunction != null)
            {
                for (int red = 0; red <= 255; red++)
                {
                    for (int green = 0; green <= 255; green++)
                    {
                        for (int blue = 0; blue <= 255; blue++)
                        {
                             rLookupTable[rgb2Ind((byte)red, (byte)green, (byte)blue)] = rLookupFunction((byte)red, (byte)green, (byte)blue);
                             gLookupTable[rgb2Ind((byte)red, (byte)green, (byte)blue)] = gLookupFunction((byte)red, (byte)green, (byte)blue);
                             bLookupTable[rgb2Ind((byte)red, (byte)green, (byte)blue)] = bLookupFunction((byte)red, (byte)green, (byte)blue); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// alpha scales the curve so that 255 stays 255 and 0 stays 0 for positive gamma. With
        /// gamma 2, 128 maps to 16384 * 255 / 65025 = 64.25, truncated to 64.
        /// </summary>
        public void SetToGamme(double gamma)
        {
            double alpha = 255/Math.Pow(255, gamma);
            for (int red = 0; red <= 255; red++)
            {
                // Each output depends only on its own channel, so it is computed once at that
                // channel's loop level rather than for every entry.
                byte newRed = (byte) (Math.Pow(red, gamma)*alpha);
                for (int green = 0; green <= 255; green++)
                {
                    byte newGreen = (byte)(Math.Pow(green, gamma) * alpha);
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        byte newBlue = (byte) (Math.Pow(blue, gamma)*alpha);
                        rLookupTable[rgb2Ind((byte)red, (byte)green, (byte)blue)] = newRed;
                        gLookupTable[rgb2Ind((byte)red, (byte)green, (byte)blue)] = newGreen;
                        bLookupTable[rgb2Ind((byte)red, (byte)green, (byte)blue)] = newBlue; 
                    }
                }
            }
        }

    }
}
