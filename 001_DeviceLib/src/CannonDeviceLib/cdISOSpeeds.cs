/*
 * Maps camera ISO speed codes to display names. Each ushort constant is a device code, and the
 * constructor loads every code with its label into a Hashtable. The static cdISOSpeedNames field
 * builds one throwaway instance during type initialization and passes its filled table to
 * ElbeRen.BidirHashtable, so callers use that shared static and never need an instance of their
 * own.
 */
using System.Collections;

namespace CannonDeviceLib {
  public class cdISOSpeeds {
    /// <summary>
    /// Constants are listed in alphabetical order of their suffix, not by value; the values
    /// themselves rise with the ISO speed, from 40 for ISO 6 to 120 for ISO 6400.
    /// </summary>
    public const ushort cdREL_VAL_ISO_10 = 45;
    public const ushort cdREL_VAL_ISO_100 = 72;
    public const ushort cdREL_VAL_ISO_1000 = 99;
    public const ushort cdREL_VAL_ISO_12 = 48;
    public const ushort cdREL_VAL_ISO_125 = 75;
    public const ushort cdREL_VAL_ISO_1250 = 101;
    public const ushort cdREL_VAL_ISO_16 = 51;
    public const ushort cdREL_VAL_ISO_160 = 77;
    public const ushort cdREL_VAL_ISO_1600 = 104;
    public const ushort cdREL_VAL_ISO_20 = 53;
    public const ushort cdREL_VAL_ISO_200 = 80;
    public const ushort cdREL_VAL_ISO_2000 = 107;
    public const ushort cdREL_VAL_ISO_25 = 56;
    public const ushort cdREL_VAL_ISO_250 = 83;
    public const ushort cdREL_VAL_ISO_2500 = 109;
    public const ushort cdREL_VAL_ISO_32 = 59;
    public const ushort cdREL_VAL_ISO_320 = 85;
    public const ushort cdREL_VAL_ISO_3200 = 112;
    public const ushort cdREL_VAL_ISO_40 = 61;
    public const ushort cdREL_VAL_ISO_400 = 88;
    public const ushort cdREL_VAL_ISO_4000 = 115;
    public const ushort cdREL_VAL_ISO_50 = 64;
    public const ushort cdREL_VAL_ISO_500 = 91;
    public const ushort cdREL_VAL_ISO_5000 = 117;
    public const ushort cdREL_VAL_ISO_6 = 40;
    public const ushort cdREL_VAL_ISO_64 = 67;
    public const ushort cdREL_VAL_ISO_640 = 93;
    public const ushort cdREL_VAL_ISO_6400 = 120;
    public const ushort cdREL_VAL_ISO_8 = 43;
    public const ushort cdREL_VAL_ISO_80 = 69;
    public const ushort cdREL_VAL_ISO_800 = 96;
    /// <summary>
    /// Auto and Invalid lie outside the 40 to 120 range of the numbered speeds, so they cannot
    /// collide with a real speed code.
    /// </summary>
    public const ushort cdREL_VAL_ISO_AUTO = 0;
    public const ushort cdREL_VAL_ISO_NA = 0xFFFF;

    /// <summary>
    /// Runs during type initialization. The field initializer on cdISOSpeedNamesTemp runs before
    /// the constructor body, so the table exists when the constructor fills it. A duplicate key
    /// passed to Add would throw here and surface as a TypeInitializationException on the access
    /// that initializes the type.
    /// </summary>
    public static ElbeRen.BidirHashtable cdISOSpeedNames = new ElbeRen.BidirHashtable(new cdISOSpeeds().cdISOSpeedNamesTemp);

    /// <summary>
    /// Keys are stored as boxed ushort values, and a Hashtable treats a boxed int of the same
    /// number as a different key, so lookups against this table must use ushort.
    /// </summary>
    private Hashtable cdISOSpeedNamesTemp = new Hashtable();
    public cdISOSpeeds() {
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_AUTO,  "Auto");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_6,     "ISO 6");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_8,     "ISO 8");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_10,    "ISO 10");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_12,    "ISO 12");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_16,    "ISO 16");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_20,    "ISO 20");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_25,    "ISO 25");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_32,    "ISO 32");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_40,    "ISO 40");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_50,    "ISO 50");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_64,    "ISO 64");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_80,    "ISO 80");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_100,   "ISO 100");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_125,   "ISO 125");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_160,   "ISO 160");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_200,   "ISO 200");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_250,   "ISO 250");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_320,   "ISO 320");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_400,   "ISO 400");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_500,   "ISO 500");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_640,   "ISO 640");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_800,   "ISO 800");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_1000,  "ISO 1000");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_1250,  "ISO 1250");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_1600,  "ISO 1600");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_2000,  "ISO 2000");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_2500,  "ISO 2500");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_3200,  "ISO 3200");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_4000,  "ISO 4000");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_5000,  "ISO 5000");
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_6400,  "ISO 6400");
      // Every code and every label in this list is distinct, so none of these Add calls throws.
      cdISOSpeedNamesTemp.Add(cdREL_VAL_ISO_NA,    "Invalid");
    }
  }
}
