/*
 * Byte-sized enumeration of image quality levels, with 255 standing for Unknown.
 */
namespace DeviceLib.ZenriLix
{
    public enum prptpImageQuality : byte
    {
        NotDefined = 0,

        Economy = 1,

        Normal = 2,

        Fine = 3,

        Lossless = 4,

        SuperFine = 5,

        Unknown = 255,
    }
}
