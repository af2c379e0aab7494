/*
 * Converts 8-bit RGB colors to hue, saturation, value, HSV, HSL and XYZ. It also precomputes three
 * tables with one entry for each of the 16,777,216 RGB colors, indexed as red + green*256 +
 * blue*65536. A single shared instance is built lazily by GetColorConverter; its constructor fills
 * the float hue table, derives the byte hue table from it, then fills the saturation table, about
 * 144 MiB in all. The RGB2Hfast, RGB2HfastByte and RGB2Sfast lookups return what the static RGB2H
 * and RGB2S formulas gave when the tables were built. ClearMemory drops the shared instance so the
 * next GetColorConverter call builds fresh tables, and HSL2RGB maps RGB2HSL results back through
 * Hue_2_RGB.
 */
using System;

namespace ElbeRen.ColorSpace
{
    public class ColorConverter
    {
        /// <summary>
        /// Hue in degrees, from 0 up to but below 360, or -1 for grays; one float per RGB color in
        /// the red + green*256 + blue*65536 layout.
        /// </summary>
        private float[] hueLookupF;
        /// <summary>
        /// Saturation as chroma divided by the largest channel, from 0 to 1, in the same layout;
        /// grays, including black, hold 0.
        /// </summary>
        private float[] satLookupF;
        /// <summary>
        /// Hue scaled by 255/360 and truncated, so it runs 0 to 254. Grays land on 0 because -1
        /// times 255/360 truncates toward zero, giving the same byte as a pure red.
        /// </summary>
        private byte[] hueLookupByteF;

        /// <summary>
        /// Shared instance handed out by GetColorConverter and reset to null by ClearMemory.
        /// </summary>
        private static ColorConverter thisColorConverterh;

        private bool busy = false;

        /// <summary>
        /// Creates the instance on the first call only. That call runs three passes over all
        /// 16,777,216 colors, so it is slow; later calls return the same object and tables.
        /// </summary>
        public static ColorConverter GetColorConverter()
        {
            if (thisColorConverterh == null)
            {
                thisColorConverterh = new ColorConverter();
            }
            return thisColorConverterh;
        }

        private ColorConverter()
        {
            if (busy)
            {
                while (busy)
                {
                    System.Threading.Thread.Sleep(100);
                }
                return;
            }
            busy = true;
            // The float hue table must be built before the byte hue table, which reads it through
            // a pointer; the saturation table does not depend on either.
            makeRgbToHueLookupTable();
            makeRgbToHueLookupTableByte();
            makeRgbToSatLookupTable();
            busy = false;
        }

        /// <summary>
        /// Replaces the tables with one-element arrays and forgets the shared instance. A caller
        /// still holding this instance can then only look up index 0, black, and any other color
        /// index throws IndexOutOfRangeException. The next GetColorConverter call builds a new full
        /// instance, and arrays already handed out through the properties keep their contents.
        /// </summary>
        public void ClearMemory()
        {
            hueLookupF = new float[1];
            satLookupF = new float[1];
            hueLookupByteF = new byte[1];
            thisColorConverterh = null;
        }

        public float[] HueLookupF
        {
            get
            {
                return hueLookupF;
            }
            set
            {
                hueLookupF = value;
            }
        }

        public float[] SatLookupF
        {
            get
            {
                return satLookupF;
            }
            set
            {
                satLookupF = value;
            }
        }

        public byte[] HueLookupByteF
        {
            get
            {
                return hueLookupByteF;
            }
            set
            {
                hueLookupByteF = value;
            }
        }

        /// <summary>
        /// Returns the stored float widened to double. For example, (10, 20, 30) reads index 10 +
        /// 5120 + 1966080 = 1971210, and any gray returns -1.
        /// </summary>
        public double RGB2Hfast(byte red, byte green, byte blue)
        {
            return hueLookupF[red + (green << 8) + (blue << 16)];
        }

        /// <summary>
        /// Same index as RGB2Hfast, returning the 0..254 byte hue.
        /// </summary>
        public byte RGB2HfastByte(byte red, byte green, byte blue)
        {
            return hueLookupByteF[red + (green << 8) + (blue << 16)];
        }

        /// <summary>
        /// Same index, returning saturation 0..1 at the float precision it was stored in.
        /// </summary>
        public double RGB2Sfast(byte red, byte green, byte blue)
        {
            return satLookupF[red + (green << 8) + (blue << 16)];
        }

        /// <summary>
        /// Fills the same table as makeRgbToHueLookupTable but computes each index from the three
        /// channels. Red is the outer loop, so successive writes jump through memory by 65536
        /// entries.
        /// </summary>
        private unsafe void makeRgbToHueLookupTableSlow()
        {
            hueLookupF = new float[16777216];
            for (int red = 0; red < 256; red++)
            {
                for (int green = 0; green < 256; green++)
                {
                    for (int blue = 0; blue < 256; blue++)
                    {
                        hueLookupF[red + (green << 8) + (blue << 16)] = (float) RGB2H((byte) red, (byte) green, (byte) blue);
                    }
                }
            }
        }

        /// <summary>
        /// Blue is the outer loop and red the innermost, so successive colors have indices 0, 1, 2
        /// and so on, and a single pointer stepped by one writes the whole table in order. fixed
        /// pins the array so the garbage collector cannot move it while the pointer is in use.
        /// </summary>
        private unsafe void makeRgbToHueLookupTable()
        {
            hueLookupF = new float[16777216];
            fixed (float* hueLookupPointer = hueLookupF)
            {
                float* hueInd = hueLookupPointer;
                for (int blue = 0; blue < 256; blue++)
                {
                    for (int green = 0; green < 256; green++)
                    {
                        for (int red = 0; red < 256; red++)
                        {
                            *hueInd = (float)RGB2H((byte)red, (byte)green, (byte)blue);
                            hueInd++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same values as makeRgbToSatLookupTable, each entry indexed from its channels with red
        /// outermost.
        /// </summary>
        private void makeRgbToSatLookupTableSlow()
        {
            satLookupF = new float[16777216];
            for (int red = 0; red < 256; red++)
            {
                for (int green = 0; green < 256; green++)
                {
                    for (int blue = 0; blue < 256; blue++)
                    {
                        satLookupF[red + (green << 8) + (blue << 16)] = (float)RGB2S((byte)red, (byte)green, (byte)blue);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same blue-outer, red-inner pointer walk as makeRgbToHueLookupTable.
        /// </summary>
        private unsafe void makeRgbToSatLookupTable()
        {
            satLookupF = new float[16777216];
            fixed (float* satLookupPointer = satLookupF)
            {
                float* satInd = satLookupPointer;
                for (int blue = 0; blue < 256; blue++)
                {
                    for (int green = 0; green < 256; green++)
                    {
                        for (int red = 0; red < 256; red++)
                        {
                            *satInd = (float)RGB2S((byte)red, (byte)green, (byte)blue);
                            satInd++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds and returns a new 128 MiB double hue table, independent of the shared instance
        /// and its float table.
        /// </summary>
        public static double[] getRgbToHueLookupTable()
        {
            double[] retArray = new double[16777216];
            for (int red = 0; red < 256; red++)
            {
                for (int green = 0; green < 256; green++)
                {
                    for (int blue = 0; blue < 256; blue++)
                    {
                        retArray[red + (green << 8) + (blue << 16)] = RGB2H((byte)red, (byte)green, (byte)blue);
                    }
                }
            }
            return retArray;
        }

        /// <summary>
        /// Computes the byte hue directly from RGB2H in double precision with the same 255/360
        /// scale.
        /// </summary>
        private void makeRgbToHueLookupTableByteSlow()
        {
            hueLookupByteF = new byte[16777216];
            double scale = 255.0 / 360.0;
            for (int red = 0; red < 256; red++)
            {
                for (int green = 0; green < 256; green++)
                {
                    for (int blue = 0; blue < 256; blue++)
                    {
                        hueLookupByteF[red + (green << 8) + (blue << 16)] = (byte)(RGB2H((byte)red, (byte)green, (byte)blue) * scale);
                    }
                }
            }
        }

        /// <summary>
        /// Requires hueLookupF to be filled already. Both arrays use the same index order, so
        /// stepping two pointers together converts the table entry by entry.
        /// </summary>
        private unsafe void makeRgbToHueLookupTableByte()
        {
            hueLookupByteF = new byte[16777216];
            fixed (byte* hueBytePointer = hueLookupByteF)
            {
                fixed (float* hueLookupPointer = hueLookupF)
                {
                    float* hueInd = hueLookupPointer;
                    byte* hueBaseInd = hueBytePointer;
                    for (int b = 0; b < 16777216; b++)
                    {
                        *hueBaseInd = (byte)((*hueInd) * (255.0f / 360.0f));
                        hueInd++;
                        hueBaseInd++;
                    }
                }
            }
        }

        /// <summary>
        /// Static variant that returns a new byte hue table without touching the shared instance.
        /// </summary>
        public static byte[] getRgbToHueLookupTableByte()
        {
            byte[] retArray = new byte[16777216];
            double scale = 255.0 / 360.0;
            for (int red = 0; red < 256; red++)
            {
                for (int green = 0; green < 256; green++)
                {
                    for (int blue = 0; blue < 256; blue++)
                    {
                        retArray[red + (green << 8) + (blue << 16)] = (byte)(RGB2H((byte)red, (byte)green, (byte)blue) * scale);
                    }
                }
            }
            return retArray;
        }

        public static double RGB2H(RGB rgb)
        {
            return RGB2H(rgb.Red, rgb.Green, rgb.Blue);
        }

        /// <summary>
        /// The largest channel picks the sector. With red largest, (255, 128, 0) gives (128 - 0) /
        /// 255 * 60 = 30.1 degrees; with blue largest, (0, 0, 255) gives (4 + 0) * 60 = 240. Ties
        /// go to red first, so (255, 255, 0) takes the red branch and gives 60.
        /// </summary>
        public static double RGB2H(byte red, byte green, byte blue)
        {
            double min = red < green ? (red < blue ? red : blue) : (green < blue ? green : blue);
            double max = red > green ? (red > blue ? red : blue) : (green > blue ? green : blue);
            double chroma = max - min;
            // Equal channels have no hue; -1 marks grays and is what the hue tables store for
            // them.
            if (chroma == 0)
            {
                return -1;
            }
            double hue;
            if (red == max)
            {
                hue = (green - blue) / chroma;
            }
            else
            {
                if (green == max)
                {
                    hue = 2.0 + (blue - red) / chroma;
                }
                else
                {
                    hue = 4.0 + (red - green) / chroma;
                }
            }
            hue *= 60;
            // Red-largest colors with blue above green come out negative: (255, 0, 128) gives
            // -30.1, which becomes 329.9.
            if (hue < 0)
            {
                hue += 360;
            }
            return hue;
        }

        /// <summary>
        /// Returns the largest channel on its 0..255 scale, not divided by 255.
        /// </summary>
        public static double RGB2V(byte red, byte green, byte blue)
        {
            double max = Math.Max(Math.Max(red, green), blue);
            return max;
        }

        /// <summary>
        /// Same sector logic as RGB2H, written into the caller's Hsv. Value is the largest channel
        /// in whatever units the input uses, and Saturation is chroma divided by that maximum.
        /// </summary>
        public static void RGB2HSV(RGBdouble rgb, Hsv hsv)
        {
            double min = Math.Min(Math.Min(rgb.Red, rgb.Green), rgb.Blue);
            double max = Math.Max(Math.Max(rgb.Red, rgb.Green), rgb.Blue);
            double chroma = max - min;
            hsv.Value = max;

            // This check also covers black, where max is 0, so the saturation division never sees
            // a zero maximum; grays get hue -1 and saturation 0.
            if (chroma == 0)
            {
                hsv.Hue = -1;
                hsv.Saturation = 0;
                return;
            }

            hsv.Saturation = chroma / max;

            if (rgb.Red == max)
            {
                hsv.Hue = (rgb.Green - rgb.Blue) / chroma;
            }
            else
            {
                if (rgb.Green == max)
                {
                    hsv.Hue = 2.0 + (rgb.Blue - rgb.Red) / chroma;
                }
                else
                {
                    hsv.Hue = 4.0 + (rgb.Red - rgb.Green) / chroma;
                }
            }
            hsv.Hue *= 60;
            if (hsv.Hue < 0)
            {
                hsv.Hue += 360;
            }
        }

        /// <summary>
        /// Same steps as the RGBdouble overload, applied to the channels of an RGB.
        /// </summary>
        public static void RGB2HSV(RGB rgb, Hsv hsv)
        {
            double min = Math.Min(Math.Min(rgb.Red, rgb.Green), rgb.Blue);
            double max = Math.Max(Math.Max(rgb.Red, rgb.Green), rgb.Blue);
            double chroma = max - min;
            hsv.Value = max;

            if (chroma == 0)
            {
                hsv.Hue = -1;
                hsv.Saturation = 0;
                return;
            }

            hsv.Saturation = chroma / max;

            if (rgb.Red == max)
            {
                hsv.Hue = (rgb.Green - rgb.Blue) / chroma;
            }
            else
            {
                if (rgb.Green == max)
                {
                    hsv.Hue = 2.0 + (rgb.Blue - rgb.Red) / chroma;
                }
                else
                {
                    hsv.Hue = 4.0 + (rgb.Red - rgb.Green) / chroma;
                }
            }
            hsv.Hue *= 60;
            if (hsv.Hue < 0)
            {
                hsv.Hue += 360;
            }
        }

        /// <summary>
        /// For example, (200, 100, 100) gives chroma 100 and 100 / 200 = 0.5, while fully saturated
        /// colors such as (255, 128, 0) give 1.
        /// </summary>
        public static double RGB2S(byte red, byte green, byte blue)
        {
            double min = red < green ? (red < blue ? red : blue) : (green < blue ? green : blue);
            double max = red > green ? (red > blue ? red : blue) : (green > blue ? green : blue);
            double chroma = max - min;
            // This check also covers black, so chroma/max never divides by zero.
            if (chroma == 0)
            {
                return 0;
            }
            return chroma/max;
        }

        
        /// <summary>
        /// Works on channels scaled to 0..1 and writes into the caller's HSL. For (255, 128, 0):
        /// max 1, min 0, luminance 0.5, saturation 1 / (2 - 1 - 0) = 1. Then rc 0.5, gc 0.583 and
        /// bc 0.667; red is largest, so h = bc - gc = 0.0837, giving hue (int)30.1 = 30.
        /// </summary>
        public static void RGB2HSL(RGB rgb, HSL hsl)
        {
            double r = rgb.Red / 255.0;
            double g = rgb.Green / 255.0;
            double b = rgb.Blue / 255.0;
            double min = Math.Min(Math.Min(r, g), b);
            double max = Math.Max(Math.Max(r, g), b);
            double chroma = max - min;

            hsl.Luminance = (max + min) / 2;

            // Unlike RGB2H, grays here get hue 0, not -1.
            if (chroma == 0)
            {
                hsl.Hue = 0;
                hsl.Saturation = 0;
                return;
            }
            hsl.Saturation = hsl.Luminance < 0.5 ? (chroma / (max + min)) : (chroma / (2 - max - min));
            // Each value is that channel's distance below the maximum as a fraction of chroma,
            // shifted by one half, so the differences taken below fall into sixths of the hue
            // circle.
            double rc = ((max - r) / 6 + chroma / 2) / chroma;
            double gc = ((max - g) / 6 + chroma / 2) / chroma;
            double bc = ((max - b) / 6 + chroma / 2) / chroma;
            double h;
            if (r == max)
            {
                h = bc - gc;
            }
            else
            {
                if (g == max)
                {
                    h = (1.0 / 3) + rc - bc;
                }
                else
                {
                    h = (2.0 / 3) + gc - rc;
                }
            }
            // Brings h back into 0..1 before it becomes whole degrees; the int cast truncates.
            if (h < 0)
            {
                h += 1;
            }
            if (h > 1)
            {
                h -= 1;
            }
            hsl.Hue = (int)(h * 360.0);
        }

        /// <summary>
        /// Rebuilds bytes from an HSL. For hue 0, saturation 1 and luminance 0.5: var_2 = 1.5 - 0.5
        /// = 1 and var_1 = 0. Red samples Hue_2_RGB at 1/3 and gets 1 (255), green at 0 gets 0, and
        /// blue at -1/3, wrapped to 2/3, gets 0, giving (255, 0, 0).
        /// </summary>
        public static void HSL2RGB(HSL hsl, RGB rgb)
        {
            if (hsl.Saturation == 0)
            {
                // Zero saturation is gray; luminance 0.5 gives (byte)127.5 = 127.
                rgb.Red = rgb.Green = rgb.Blue = (byte)(hsl.Luminance * 255.0);
                return;
            }
            else
            {
                double var_1, var_2;
                double var_h = hsl.Hue / 360.0;

                var_2 = (hsl.Luminance < 0.5) ? (hsl.Luminance * (1 + hsl.Saturation)) : ((hsl.Luminance + hsl.Saturation) - (hsl.Luminance * hsl.Saturation));
                var_1 = 2.0 * hsl.Luminance - var_2;

                // Red and blue sample the hue a third of the circle ahead of and behind green; the
                // byte casts truncate rather than round.
                rgb.Red = (byte)(255.0 * Hue_2_RGB(var_1, var_2, var_h + (1.0 / 3.0)));
                rgb.Green = (byte)(255.0 * Hue_2_RGB(var_1, var_2, var_h));
                rgb.Blue = (byte)(255.0 * Hue_2_RGB(var_1, var_2, var_h - (1.0 / 3.0)));
            }
        }

        /// <summary>
        /// Linearizes each channel with the sRGB curve, scales it to 0..100 and applies the
        /// sRGB-to-XYZ matrix. White (255, 255, 255) gives X 95.05, Y 100 and Z 108.9; black gives
        /// zeros.
        /// </summary>
        public static XYZ RgbToXyz(RGB aRgb)
        {
            double var_R = (aRgb.Red/255.0); //R from 0 to 255
            double var_G = (aRgb.Green/255.0); //G from 0 to 255
            double var_B = (aRgb.Blue/255.0); //B from 0 to 255
            // Values at or below 0.04045 lie on the linear toe of the curve and are only divided
            // by 12.92.
            if (var_R > 0.04045)
            {
                var_R = (Math.Pow((var_R + 0.055)/1.055, 2.4));
            }
            else
            {
                var_R = var_R/12.92;
            }
            if (var_G > 0.04045)
            {
                var_G = (Math.Pow((var_G + 0.055)/1.055, 2.4));
            }
            else
            {
                var_G = var_G/12.92;
            }
            if (var_B > 0.04045)
            {
                var_B = (Math.Pow((var_B + 0.055)/1.055, 2.4));
            }
            else
            {
                var_B = var_B/12.92;
            }
            var_R = var_R*100;
            var_G = var_G*100;
            var_B = var_B*100;
            //Observer. = 2°, Illuminant = D65
            double X = var_R*0.4124 + var_G*0.3576 + var_B*0.1805;
            double Y = var_R*0.2126 + var_G*0.7152 + var_B*0.0722;
            double Z = var_R*0.0193 + var_G*0.1192 + var_B*0.9505;

            return new XYZ(X, Y, Z);
        }

        /// <summary>
        /// Piecewise hue-to-channel ramp. After one wrap into 0..1, the result rises linearly from
        /// v1 to v2 over the first sixth, holds v2 up to one half, falls back to v1 by two thirds
        /// and stays at v1 after that.
        /// </summary>
        private static double Hue_2_RGB(double v1, double v2, double vH)
        {
            // A single wrap suffices because callers shift a hue of 0..1 by at most one third.
            if (vH < 0)
            {
                vH += 1;
            }
            if (vH > 1)
            {
                vH -= 1;
            }
            if (6*vH < 1)
            {
                return v1 + (v2 - v1)*6*vH;
            }
            if (2*vH < 1)
            {
                return v2;
            }
            if (3*vH < 2)
            {
                return v1 + (v2 - v1)*(2.0/3 - vH)*6;
            }
            return v1;
        }

    }
}
