/*
 * Maps raw camera property bytes to display names for three properties: shooting mode, image size
 * and white balance. Each class fills a private Hashtable in its constructor, keyed by a boxed
 * byte with a name as the value. A static field then builds one instance and wraps that table in
 * an ElbeRen.BidirHashtable, and that static field is the only member used from outside. Static
 * field initializers run once per type, when the class is first used, so each shared table is
 * built once.
 */
namespace DeviceLib.ZenriLix
{
    public class prCameraPropShootingModes
    {
        /// <summary>
        /// Keys in this table are boxed bytes, so a direct lookup must use a byte: a boxed int 2
        /// does not equal a boxed byte 2 and finds nothing. Hashtable.Add throws ArgumentException
        /// on a repeated key, so a new entry needs a code not already listed.
        /// </summary>
        private System.Collections.Hashtable prCAMERA_SHOOTING_MODES_TEMP = new System.Collections.Hashtable();

        /// <summary>
        /// The constructor is public, so every new instance builds another copy of the table; the
        /// static field needs only the one it creates.
        /// </summary>
        public prCameraPropShootingModes()
        {
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x00, "Auto");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x01, "P");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x02, "Tv");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x03, "Av");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x04, "M");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x05, "A_DEP");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x06, "M_DEP");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x07, "Bulb");
            // The codes jump from 0x07 to 0x80, so values in between have no entry and get no
            // name.
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x80, "CAMERAM");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x81, "MYCOLOR");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x82, "PORTRAIT");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x83, "LANDSCAPE");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x84, "NIGHTSCENE");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x85, "FOREST");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x86, "SNOW");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x87, "BEACH");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x88, "FIREWORKS");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x89, "PARTY");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x8A, "NIGHTSNAP");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x8B, "STITCH");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x8C, "MOVIE");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x8D, "CUSTOM");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x8E, "INTERVAL");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x8F, "DIGITALMACRO");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x90, "LONGSHUTTER");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x91, "UNDERWATER");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x92, "KIDSANDPETS");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x93, "FASTSHUTTER");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x94, "SLOWSHUTTER");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x95, "CUSTOM1");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x96, "CUSTOM2");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x97, "NEUTRAL");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x98, "GRAY");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x99, "SEPIA");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x9a, "VIVID");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x9b, "SPORTS");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x9c, "MACRO");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x9d, "SUPERMACRO");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x9e, "PANFOCUS");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0x9f, "BW");
            this.prCAMERA_SHOOTING_MODES_TEMP.Add((byte)0xA0, "FLASHINHIBIT");

        }
        // in this hashtable values are now the keys and vice versa

        public static ElbeRen.BidirHashtable prCAMERA_SHOOTING_MODES =
            new ElbeRen.BidirHashtable(new prCameraPropShootingModes().prCAMERA_SHOOTING_MODES_TEMP);
    }
    public class prCameraPropImageSize
    {
        /// <summary>
        /// Same byte-to-name layout as the shooting modes, with the same rule that keys are boxed
        /// bytes.
        /// </summary>
        private System.Collections.Hashtable prCAMERA_IMAGE_SIZE_TEMP = new System.Collections.Hashtable();

        public prCameraPropImageSize()
        {
            this.prCAMERA_IMAGE_SIZE_TEMP.Add((byte)0x00, "Large");
            this.prCAMERA_IMAGE_SIZE_TEMP.Add((byte)0x01, "Medium 1");
            this.prCAMERA_IMAGE_SIZE_TEMP.Add((byte)0x02, "Small");
            this.prCAMERA_IMAGE_SIZE_TEMP.Add((byte)0x03, "Medium 2");
            // Codes 0x04 to 0x06 are absent, so those values find no name, while 0x07 maps to a
            // third medium size.
            this.prCAMERA_IMAGE_SIZE_TEMP.Add((byte)0x07, "Medium 3");
        }
        // in this hashtable values are now the keys and vice versa

        public static ElbeRen.BidirHashtable prCAMERA_IMAGE_SIZE =
            new ElbeRen.BidirHashtable(new prCameraPropImageSize().prCAMERA_IMAGE_SIZE_TEMP);
    }
    public class prCameraPropWhiteBalance
    {
        /// <summary>
        /// Codes 0x05 and 0x08 have no entry; 0xFF is listed, so the value for an invalid or
        /// unchanged setting still resolves to text.
        /// </summary>
        private System.Collections.Hashtable prCAMERA_WB_TEMP = new System.Collections.Hashtable();

        public prCameraPropWhiteBalance()
        {
            this.prCAMERA_WB_TEMP.Add((byte)0x00,"auto");
            this.prCAMERA_WB_TEMP.Add((byte)0x01,"Daylight");
            this.prCAMERA_WB_TEMP.Add((byte)0x02,"Cloudy");
            this.prCAMERA_WB_TEMP.Add((byte)0x03,"Tungsten");
            this.prCAMERA_WB_TEMP.Add((byte)0x04,"Fluorescent");
            this.prCAMERA_WB_TEMP.Add((byte)0x06,"Preset");
            this.prCAMERA_WB_TEMP.Add((byte)0x07,"Fluorescent H");
            this.prCAMERA_WB_TEMP.Add((byte)0x09,"Color Temperature");
            this.prCAMERA_WB_TEMP.Add((byte)0x0A,"Custom White Balance PC-1");
            this.prCAMERA_WB_TEMP.Add((byte)0x0B,"Custom White Balance PC-2");
            this.prCAMERA_WB_TEMP.Add((byte)0x0C,"Custom White Balance PC-3");
            this.prCAMERA_WB_TEMP.Add((byte)0x0D,"Missing number");
            this.prCAMERA_WB_TEMP.Add((byte)0x0E,"Fluorescent H (b)");
            this.prCAMERA_WB_TEMP.Add((byte)0xFF,"Invalid or the setting is not changed.");
        }
        // in this hashtable values are now the keys and vice versa

        public static ElbeRen.BidirHashtable prCAMERA_WB =
            new ElbeRen.BidirHashtable(new prCameraPropWhiteBalance().prCAMERA_WB_TEMP);
    }
}
