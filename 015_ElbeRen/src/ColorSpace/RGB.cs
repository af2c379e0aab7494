namespace ElbeRen.ColorSpace
{
    /// <summary>
    /// A colour as three bytes, 0 to 255 each.
    /// </summary>
    public class RGB
    {
        public byte Red;
        public byte Green;
        public byte Blue;

        public RGB()
        {
        }

        public RGB(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public override string ToString()
        {
            return Red + "," + Green + "," + Blue;
        }
    }

    /// <summary>
    /// Maps one colour to the byte stored for it in a lookup table.
    /// </summary>
    public delegate byte RgbLookupFunction(byte red, byte green, byte blue);
}
