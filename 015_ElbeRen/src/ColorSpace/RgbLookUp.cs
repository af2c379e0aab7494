/*
 * Keeps one output byte for each of the 16,777,216 RGB colors in a table that starts as all zeros
 * and is read and written through the [red, green, blue] indexer. A lookup function or the set
 * methods overwrite either every entry or those whose value, channel range, hue or saturation
 * falls in a range. The add ramp methods add to whatever earlier calls left, so call order changes
 * the result, and these byte additions and subtractions wrap modulo 256 instead of clamping. The
 * hue and saturation methods read tables from the shared ColorConverter, so the first such call
 * pays for building it.
 */
namespace ElbeRen.ColorSpace
{
    public class RgbLookUp
    {
        /// <summary>
        /// Function last passed to setRgbLookupFunction; it is kept only to refill the table.
        /// </summary>
        private RgbLookupFunction rgbLookupFunction;
        private byte[] rgbLookupTable = new byte[16777216];

        /// <summary>
        /// References to the converter's hue tables, taken on first use. ClearMemory swaps in new
        /// arrays rather than emptying these ones, so the cached tables stay complete afterwards.
        /// </summary>
        private byte[] rgb2hueLookUpTableByte = null;
        private float[] rgb2hueLookUpTable = null;

        public RgbLookUp(RgbLookupFunction anRgbLookupFunction)
        {
            setRgbLookupFunction(anRgbLookupFunction);
        }

        public RgbLookUp()
        {
        }

        public byte[] RgbLookupTable
        {
            get => rgbLookupTable;
            set => rgbLookupTable = value;
        }

        /// <summary>
        /// Refilling the whole table discards every earlier edit; a null function leaves the table
        /// as it was.
        /// </summary>
        public void setRgbLookupFunction(RgbLookupFunction anRgbLookupFunction)
        {
            rgbLookupFunction = anRgbLookupFunction;
            calculateLookupTableFromFunction();
        }

        private void calculateLookupTableFromFunction()
        {
            if (rgbLookupFunction != null)
            {
                for (int red = 0; red <= 255; red++)
                {
                    for (int green = 0; green <= 255; green++)
                    {
                        for (int blue = 0; blue <= 255; blue++)
                        {
                            this[red, green, blue] = rgbLookupFunction((byte)red, (byte)green, (byte)blue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The index is red + green*256 + blue*65536 with no per-channel check, so out-of-range
        /// channels alias other colors: [256, 0, 0] reads the same entry as [0, 1, 0].
        /// </summary>
        public byte this[int red, int green, int blue]
        {
            get
            {
                return rgbLookupTable[red + (green << 8) + (blue << 16)];
            }
            set
            {
                rgbLookupTable[red + (green << 8) + (blue << 16)] = value;
            }
        }

        /// <summary>
        /// Compares the largest channel, 0..255, with both bounds inclusive; 200..255 sets every
        /// color that has any channel at 200 or above.
        /// </summary>
        public void setValueRange(double startValue, double endValue, byte aValue)
        {
            double val;
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        val = ColorConverter.RGB2V((byte)red, (byte)green, (byte)blue);
                        if (startValue <= val && val <= endValue)
                        {
                            this[red, green, blue] = aValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets only colors whose three channels all lie in the inclusive range, a cube within RGB
        /// space; 200..255 picks the near-white corner.
        /// </summary>
        public void setWhiteRange(byte startValue, byte endValue, byte aValue)
        {
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        if (startValue <= red && red<=endValue && startValue<=blue && blue<= endValue && startValue<=green && green<= endValue)
                        {
                            this[red, green, blue] = aValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each entry becomes the color's largest channel on 0..255.
        /// </summary>
        public void setToValue()
        {
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        this[red, green, blue] = (byte) ColorConverter.RGB2V((byte) red, (byte) green, (byte) blue);
                    }
                }
            }
        }

        /// <summary>
        /// Adds how far the largest channel exceeds the threshold. With threshold 200, (255, 0, 0)
        /// adds 55, so an entry of 220 wraps to 19.
        /// </summary>
        public void addBrightnessRamp(byte threshValue)
        {
            byte val;
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        val = (byte)ColorConverter.RGB2V((byte) red, (byte) green, (byte) blue);
                        if (val > threshValue)
                        {
                            this[red, green, blue] = (byte)(this[red, green, blue] + (byte) (val - threshValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only when every channel is at or above the threshold, and adds the summed excess
        /// of all three channels over it. That sum can reach three times (255 minus threshold) and
        /// is cast to byte first, so threshold 100 on white gives 465, which becomes 209.
        /// </summary>
        public void addWhitenessRamp(byte threshValue)
        {
            int val;
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        if (threshValue <= red && threshValue<=green && threshValue<=blue)
                        {
                            val = red - threshValue + (green-threshValue) + (blue - threshValue);
                            this[red, green, blue] = (byte)(this[red, green, blue] + (byte)(val));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to colors whose every channel is at or below the threshold, where val is
        /// zero or negative.
        /// </summary>
        public void addBlacknessRamp(byte threshValue)
        {
            int val;
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        if (threshValue >= red && threshValue >= green && threshValue >= blue)
                        {
                            val = red - threshValue + (green - threshValue) + (blue - threshValue);
                            this[red, green, blue] = (byte)(this[red, green, blue] - (byte)(val));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saturation is scaled to 0..255 and truncated before the comparison. With threshold 128,
        /// a fully saturated color adds 127 and grays add nothing.
        /// </summary>
        public void addSaturationRamp(byte threshValue)
        {
            byte sat;
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        sat = (byte) (ColorConverter.GetColorConverter().RGB2Sfast((byte) red, (byte) green, (byte) blue)*255);
                        if (sat > threshValue)
                        {
                            this[red, green, blue] = (byte)(this[red, green, blue] + (byte)(sat - threshValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both tables use the same index layout, so the byte hue is copied entry for entry; grays
        /// become 0, the same as pure red.
        /// </summary>
        public void setToHue()
        {
            if (rgb2hueLookUpTableByte == null)
            {
                rgb2hueLookUpTableByte = ColorConverter.GetColorConverter().HueLookupByteF;
            }
            for (int i = 0; i <16777216; i++)
            {
                rgbLookupTable[i] = rgb2hueLookUpTableByte[i];
            }
        }

        /// <summary>
        /// Writes saturation times 255, truncated, so 0.5 becomes 127.
        /// </summary>
        public void setToSat()
        {
            for (int red = 0; red < 256; red++)
            {
                for (int green = 0; green < 256; green++)
                {
                    for (int blue = 0; blue < 256; blue++)
                    {
                        this[red, green, blue] = (byte)(ColorConverter.GetColorConverter().RGB2Sfast((byte)red, (byte)green, (byte)blue)*255);
                    }
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive and in degrees. Grays hold -1 in the hue table, so only a start at
        /// or below -1 includes them.
        /// </summary>
        public void setHueRange(float startValue, float endValue, byte aValue)
        {
            if (rgb2hueLookUpTable == null)
            {
                rgb2hueLookUpTable = ColorConverter.GetColorConverter().HueLookupF;
            }
            for (int i = 0; i < 16777216; i++)
            {
                float hue = rgb2hueLookUpTable[i];
                if (startValue <= hue && hue <= endValue)
                {
                    rgbLookupTable[i] = aValue;
                }
            }
        }

        /// <summary>
        /// Unlike setToSat and addSaturationRamp, the bounds here are fractions from 0 to 1, not
        /// 0..255.
        /// </summary>
        public void setSatRange(double startValue, double endValue, byte aValue)
        {
            for (int red = 0; red <= 255; red++)
            {
                for (int green = 0; green <= 255; green++)
                {
                    for (int blue = 0; blue <= 255; blue++)
                    {
                        double sat = ColorConverter.GetColorConverter().RGB2Sfast((byte)red, (byte)green, (byte)blue);
                        if (startValue <= sat && sat <= endValue)
                        {
                            this[red, green, blue] = aValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the table's own length, so it also covers a table replaced through RgbLookupTable.
        /// </summary>
        public void setAllToValue(byte aValue)
        {
            for (int i = 0; i < rgbLookupTable.Length; i++)
            {
                rgbLookupTable[i] = aValue;
            }
        }
    }
}
