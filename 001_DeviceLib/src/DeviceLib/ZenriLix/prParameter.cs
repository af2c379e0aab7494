/*
 * Four lookup tables turn raw ushort property codes into display labels for shutter time,
 * aperture, photo effect and ISO speed. Each class fills a private Hashtable in its instance
 * constructor, and a public static field builds one instance on first use of the class and hands
 * that filled table to BidirHashtable. Outside code reaches a table only through that static
 * field. Keys are boxed ushort values, and since a boxed int never equals a boxed ushort in a
 * Hashtable, every key added must keep its ushort cast.
 */
using System.Collections;

using ElbeRen;

namespace DeviceLib.ZenriLix
{
  /// <summary>
  /// Keys rise from 0x0004 "Bulb" through 0x0010 "30''" to 0x0098 "1/4000", so a larger key gives a
  /// shorter displayed time.
  /// </summary>
  public class prCameraPropTimeValue
  {
    /// <summary>
    /// Filled only by the constructor; field initializers run before the constructor body, so the
    /// table already exists when the Add calls run.
    /// </summary>
    private Hashtable prCAMERA_TIME_VALUE_TEMP = new Hashtable();

    /// <summary>
    /// Adds 70 entries; Hashtable.Add throws ArgumentException on a repeated key, so a duplicated
    /// code here would make the static initializer, and with it the first use of the class, fail
    /// with a TypeInitializationException.
    /// </summary>
    public prCameraPropTimeValue()
    {
      // Without the ushort cast the literal would be boxed as int, and that entry could not be
      // found with a ushort code.
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0004, "Bulb");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0010, "30''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0013, "25''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0014, "20''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0015, "20''(1/3)");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0018, "15''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x001B, "13''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x001C, "10''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x001D, "10''(1/3)");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0020, "8''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0023, "6''(1/3)");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0024, "6''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0025, "5''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0028, "4''");
      // Labels are literal text: "3''2" and "2''5" put digits after '', and the spacing before
      // "(1/3)" varies ("20''(1/3)" against "0''3 (1/3)"), so any code matching labels must use
      // them exactly as written.
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x002B, "3''2");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x002C, "3''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x002D, "2''5");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0030, "2''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0033, "1''6");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0034, "1''5");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0035, "1''3");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0038, "1''");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x003B, "0''8");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x003C, "0''7");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x003D, "0''6");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0040, "0''5");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0043, "0''4");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0044, "0''3");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0045, "0''3 (1/3)");
      // From 0x0048 the labels switch from the '' form to fractions, starting at "1/4".
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0048, "1/4");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x004B, "1/5");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x004C, "1/6");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x004D, "1/6 (1/3)");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0050, "1/8");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0053, "1/10 (1/3)");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0054, "1/10");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0055, "1/13");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0058, "1/15");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x005B, "1/20 (1/3)");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x005C, "1/20");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x005D, "1/25");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0060, "1/30");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0063, "1/40");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0064, "1/45");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0065, "1/50");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0068, "1/60");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x006B, "1/80");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x006C, "1/90");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x006D, "1/100");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0070, "1/125");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0073, "1/160");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0074, "1/180");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0075, "1/200");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0078, "1/250");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x007B, "1/320");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x007C, "1/350");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x007D, "1/400");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0080, "1/500");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0083, "1/640");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0084, "1/750");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0085, "1/800");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0088, "1/1000");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x008B, "1/1250");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x008C, "1/1500");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x008D, "1/1600");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0090, "1/2000");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0093, "1/2500");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0094, "1/3000");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0095, "1/3200");
      prCAMERA_TIME_VALUE_TEMP.Add((ushort)0x0098, "1/4000");
    }

    /// <summary>
    /// Built once when the class is first used: a throwaway instance runs the constructor and its
    /// filled table goes to BidirHashtable; other instances' tables stay private and are not
    /// reachable from here.
    /// </summary>
    public static BidirHashtable prCAMERA_TIME_VALUE = new BidirHashtable(new prCameraPropTimeValue().prCAMERA_TIME_VALUE_TEMP);
  }

  /// <summary>
  /// Aperture labels run from 0x0008 "1.0" to 0x0070 "91" across 53 entries.
  /// </summary>
  public class prCameraPropApertureValue
  {
      private Hashtable prCAMERA_APERTURE_VALUE_TEMP = new Hashtable();

      /// <summary>
      /// Same fill pattern as the time table, with the same ushort-key rule and the same failure on
      /// a duplicate key.
      /// </summary>
      public prCameraPropApertureValue()
      {
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0008, "1.0");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x000B, "1.1");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x000C, "1.2");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x000D, "1.2 (1/3)");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0010, "1.4");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0013, "1.6");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0014, "1.8");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0015, "1.8 (1/3)");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0018, "2.0");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x001B, "2.2");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x001C, "2.5");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x001D, "2.5 (1/3)");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0020, "2.8");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0023, "3.2");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0024, "3.5");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0025, "3.5 (1/3)");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0028, "4.0");
      // Keys stay ascending even where the labels do not: 0x002B is "4.5 (1/3)" and 0x002C is
      // "4.5", as with 0x0043 "13 (1/3)" before 0x0044 "13".
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x002B, "4.5 (1/3)");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x002C, "4.5");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x002D, "5.0");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0030, "5.6");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0033, "6.3");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0034, "6.7");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0035, "7.1");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0038, "8.0");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x003B, "9.0");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x003C, "9.5");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x003D, "10");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0040, "11");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0043, "13 (1/3)");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0044, "13");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0045, "14");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0048, "16");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x004B, "18");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x004C, "19");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x004D, "20");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0050, "22");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0053, "25");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0054, "27");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0055, "29");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0058, "32");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x005B, "36");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x005C, "38");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x005D, "40");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0060, "45");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0063, "51");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0064, "54");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0065, "57");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0068, "64");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x006B, "72");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x006C, "76");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x006D, "81");
      prCAMERA_APERTURE_VALUE_TEMP.Add((ushort)0x0070, "91");
      }

      /// <summary>
      /// Built once on first use of the class, like prCAMERA_TIME_VALUE.
      /// </summary>
      public static BidirHashtable prCAMERA_APERTURE_VALUE = new BidirHashtable(new prCameraPropApertureValue().prCAMERA_APERTURE_VALUE_TEMP);
  }

  /// <summary>
  /// Six effect codes, 0 to 5, each with its own label.
  /// </summary>
  public class prCameraPropPhotoEffect
  {
    private Hashtable prCAMERA_PHOTO_EFFECT_TEMP = new Hashtable();

    public prCameraPropPhotoEffect()
    {
      // Key 0 is a real entry labelled "off", so a zero code has a label here like any other.
      prCAMERA_PHOTO_EFFECT_TEMP.Add((ushort)0x00, "off");
      prCAMERA_PHOTO_EFFECT_TEMP.Add((ushort)0x01, "Vivid");
      prCAMERA_PHOTO_EFFECT_TEMP.Add((ushort)0x02, "Neutral");
      prCAMERA_PHOTO_EFFECT_TEMP.Add((ushort)0x03, "Soft");
      prCAMERA_PHOTO_EFFECT_TEMP.Add((ushort)0x04, "Sepia");
      prCAMERA_PHOTO_EFFECT_TEMP.Add((ushort)0x05, "Monochrome");
    }

    /// <summary>
    /// Built once on first use of the class from a throwaway instance's filled table.
    /// </summary>
    public static BidirHashtable prCAMERA_PHOTO_EFFECT = new BidirHashtable(new prCameraPropPhotoEffect().prCAMERA_PHOTO_EFFECT_TEMP);
  }

  /// <summary>
  /// ISO table with 32 entries, keyed the same way as the other three.
  /// </summary>
  public class prCameraPropISOSpeed
  {
    private Hashtable prCAMERA_ISO_SPEED_TEMP = new Hashtable();

    public prCameraPropISOSpeed()
    {
      // Key 0 maps to "Auto"; the numeric speeds start at 0x0028 "ISO 6" with uneven gaps (0x0028,
      // 0x002B, 0x002D), so a code between listed keys has no entry rather than rounding to a
      // neighbour.
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0000, "Auto");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0028, "ISO 6");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x002B, "ISO 8");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x002D, "ISO 10");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0030, "ISO 12");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0033, "ISO 16");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0035, "ISO 20");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0038, "ISO 25");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x003B, "ISO 32");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x003D, "ISO 40");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0040, "ISO 50");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0043, "ISO 64");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0045, "ISO 80");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0048, "ISO 100");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x004B, "ISO 125");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x004D, "ISO 160");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0050, "ISO 200");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0053, "ISO 250");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0055, "ISO 320");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0058, "ISO 400");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x005B, "ISO 500");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x005D, "ISO 640");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0060, "ISO 800");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0063, "ISO 1000");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0065, "ISO 1250");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0068, "ISO 1600");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x006B, "ISO 2000");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x006D, "ISO 2500");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0070, "ISO 3200");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0073, "ISO 4000");
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0075, "ISO 5000");
      // 0x0078 "ISO 6400" is the largest key in the table.
      prCAMERA_ISO_SPEED_TEMP.Add((ushort)0x0078, "ISO 6400");
    }

    /// <summary>
    /// Built once on first use of the class, in the same way as the other three static tables.
    /// </summary>
    public static BidirHashtable prCAMERA_ISO_SPEED = new BidirHashtable(new prCameraPropISOSpeed().prCAMERA_ISO_SPEED_TEMP);
  }
}
