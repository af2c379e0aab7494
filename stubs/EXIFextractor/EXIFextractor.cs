// Stand-in for the EXIFextractor class (outside code, not served by NuGet). Holds only what
// 003_GuiTools (CommenMenus.ShowExifInfo) calls: the constructor over a bitmap and the
// Properties table of EXIF tag name -> readable value. The bitmap's own property items
// (Image.PropertyItems) are decoded here; tag names and value descriptions come from the
// served MetadataExtractor.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace GuiTools.ExifExtractor.EXIF
{
    public class EXIFextractor
    {
        private readonly Hashtable properties = new Hashtable();
        private readonly string separator;

        /// <summary>Reads every EXIF property item of the bitmap; sp separates multiple values.</summary>
        public EXIFextractor(ref Bitmap bmp, string sp)
        {
            separator = sp;
            if (bmp == null)
                return;
            var directory = new ExifSubIfdDirectory();
            foreach (PropertyItem item in bmp.PropertyItems)
            {
                object value = Decode(item);
                if (value == null)
                    continue;
                directory.Set(item.Id, value);
                string name = directory.HasTagName(item.Id) ? directory.GetTagName(item.Id) : "0x" + item.Id.ToString("X4");
                string description;
                try
                {
                    description = directory.GetDescription(item.Id);
                }
                catch (Exception)
                {
                    description = null;
                }
                properties[name] = description ?? ToText(value);
            }
        }

        /// <summary>EXIF tag name -> value as text.</summary>
        public Hashtable Properties
        {
            get { return properties; }
        }

        private string ToText(object value)
        {
            var array = value as Array;
            if (array == null || value is byte[] && array.Length > 64)
                return value is byte[] ? array.Length + " bytes" : Convert.ToString(value);
            var sb = new StringBuilder();
            foreach (object o in array)
            {
                if (sb.Length > 0)
                    sb.Append(separator);
                sb.Append(o);
            }
            return sb.ToString();
        }

        // PropertyItem.Type: 1 byte, 2 ascii, 3 short, 4 long, 5 rational, 7 undefined, 9 slong, 10 srational.
        private static object Decode(PropertyItem item)
        {
            byte[] v = item.Value ?? new byte[0];
            switch (item.Type)
            {
                case 2:
                    return Encoding.ASCII.GetString(v).TrimEnd('\0');
                case 3:
                {
                    var a = new ushort[v.Length / 2];
                    for (int i = 0; i < a.Length; i++) a[i] = BitConverter.ToUInt16(v, 2 * i);
                    return a.Length == 1 ? a[0] : a;
                }
                case 4:
                {
                    var a = new uint[v.Length / 4];
                    for (int i = 0; i < a.Length; i++) a[i] = BitConverter.ToUInt32(v, 4 * i);
                    return a.Length == 1 ? a[0] : a;
                }
                case 9:
                {
                    var a = new int[v.Length / 4];
                    for (int i = 0; i < a.Length; i++) a[i] = BitConverter.ToInt32(v, 4 * i);
                    return a.Length == 1 ? a[0] : a;
                }
                case 5:
                case 10:
                {
                    var a = new Rational[v.Length / 8];
                    for (int i = 0; i < a.Length; i++)
                        a[i] = item.Type == 5
                            ? new Rational(BitConverter.ToUInt32(v, 8 * i), BitConverter.ToUInt32(v, 8 * i + 4))
                            : new Rational(BitConverter.ToInt32(v, 8 * i), BitConverter.ToInt32(v, 8 * i + 4));
                    return a.Length == 1 ? a[0] : a;
                }
                default:
                    return v;
            }
        }
    }
}
