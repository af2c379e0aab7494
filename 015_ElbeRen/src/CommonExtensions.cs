/*
 * Extension helpers for reading an enum member's DescriptionAttribute text and matching a string
 * back to a member. They also turn ints into TimeSpans, render arrays and bitmaps as bracketed
 * text, and test whether a comparable value lies in an inclusive range. EnumValueOf relies on
 * DisplayString, so every member it checks goes through the same attribute lookup. The array
 * formatters share one pattern: "[null]" for a null array, "[]" for an empty one, and
 * comma-separated items otherwise.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElbeRen
{
    public static class CommonExtensions
    {
        /// <summary>
        /// This method returns the display string encapsulated by the 
        /// DescriptionAttribute tag. If no such tag exists, the value is
        /// converted to string.
        /// </summary>
        public static string DisplayString(this Enum value)
        {
            // The field is looked up by the value's name. A value that is not exactly one named
            // member, such as an undefined number or a combination of flags, finds no field, and
            // the next line then throws NullReferenceException.
            FieldInfo fi = value.GetType().
                GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Falls back to the member name unless exactly one DescriptionAttribute sits on the
            // field itself.
            return attributes.Length == 1 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// This method will match a string on the Enumeration type T.
        /// If no match is found an ArgumentException is thrown. If the
        /// string matches the Enums directive string or its actual value
        /// the value is returned.
        /// </summary>
        public static object EnumValueOf<T>(this string descriptionOrValue)
        {
            // T is not constrained to Enum, so a non-enum type makes GetValues throw
            // ArgumentException. Members are visited in GetValues order, and the first whose
            // description or name matches is returned; the comparison is case-sensitive and
            // ordinal. The result comes back boxed as object, so callers must cast it to T.
            Array Enums = Enum.GetValues(typeof(T));

            foreach (Enum value in Enums)
            {
                if (value.DisplayString().Equals(descriptionOrValue) ||
                    value.ToString().Equals(descriptionOrValue))
                {
                    return value;
                }
            }
            throw new ArgumentException(string.Format("The string value is not of type {0}.", typeof(T)));
        }

        public static TimeSpan Days(this int value)
        {
            return new TimeSpan(value, 0, 0, 0, 0);
        }

        public static TimeSpan Weeks(this int value)
        {
            return new TimeSpan(value * 7, 0, 0, 0, 0);
        }

        /// <summary>
        /// Measures the real calendar span from now, so 1.Years() is 365 or 366 days depending on
        /// the leap days ahead; Duration makes negative input give a positive span as well.
        /// </summary>
        public static TimeSpan Years(this int value)
        {
            DateTime time = DateTime.Now.AddYears(value);
            return (time - DateTime.Now).Duration();
        }

        /// <summary>
        /// The five-argument TimeSpan constructor takes days, hours, minutes, seconds and
        /// milliseconds, so each helper puts value in one slot and larger values carry over;
        /// 36.Hours() is one day and twelve hours.
        /// </summary>
        public static TimeSpan Hours(this int value)
        {
            return new TimeSpan(0, value, 0, 0, 0);
        }

        public static TimeSpan Minutes(this int value)
        {
            return new TimeSpan(0, 0, value, 0, 0);
        }

        public static TimeSpan Seconds(this int value)
        {
            return new TimeSpan(0, 0, 0, value, 0);
        }

        public static TimeSpan Milliseconds(this int value)
        {
            return new TimeSpan(0, 0, 0, 0, value);
        }

        public static string AddNewLine(this string value)
        {
            return value + Environment.NewLine;
        }

        /// <summary>
        /// For example, {1, 2, 3} becomes "[1, 2, 3]".
        /// </summary>
        public static string ToNiceString(this int[] value)
        {
            if (value == null)
            {
                return "[null]";
            }
            string ret = "[";
            bool first = true;
            for (int i = 0; i < value.Length; i++)
            {
                int f = value[i];
                if (first)
                {
                    first = false;
                    ret += f;
                }
                else
                {
                    ret += ", " + f;
                }
            }
            ret += "]";
            return ret;
        }

        /// <summary>
        /// Prefixes each item with its index, so {5, 7} becomes "[[0]: 5, [1]: 7]".
        /// </summary>
        public static string ToNiceIndexedString(this int[] value)
        {
            if (value == null)
            {
                return "[null]";
            }
            string ret = "[";
            bool first = true;
            for (int i = 0; i < value.Length; i++)
            {
                int f = value[i];
                if (first)
                {
                    first = false;
                    ret += "[" + i + "]: " + f;
                }
                else
                {
                    ret += ", [" + i + "]: " + f;
                }
            }
            ret += "]";
            return ret;
        }

        /// <summary>
        /// "G" formatting follows the current culture, so the decimal separator in the text varies
        /// with it.
        /// </summary>
        public static string ToNiceString(this float[] value)
        {
            if (value == null)
            {
                return "[null]";
            }
            string ret = "[";
            bool first = true;
            for (int i = 0; i < value.Length; i++)
            {
                float f = value[i];
                if (first)
                {
                    first = false;
                    ret += f.ToString("G");
                }
                else
                {
                    ret += ", " + f.ToString("G");
                }
            }
            ret += "]";
            return ret;
        }

        public static string ToNiceIndexedString(this float[] value)
        {
            if (value == null)
            {
                return "[null]";
            }
            string ret = "[";
            bool first = true;
            for (int i = 0; i < value.Length; i++)
            {
                float f = value[i];
                if (first)
                {
                    first = false;
                    ret += "[" + i + "]: " + f.ToString("G");
                }
                else
                {
                    ret += ", [" + i + "]: " + f.ToString("G");
                }
            }
            ret += "]";
            return ret;
        }

        public static string ToNiceString(this double[] value)
        {
            if (value == null)
            {
                return "[null]";
            }
            string ret = "[";
            bool first = true;
            for (int i = 0; i < value.Length; i++)
            {
                double f = value[i];
                if (first)
                {
                    first = false;
                    ret += f.ToString("G");
                }
                else
                {
                    ret += ", " + f.ToString("G");
                }
            }
            ret += "]";
            return ret;
        }

        /// <summary>
        /// Reports only size and pixel format, for example "[640x480 Format24bppRgb]".
        /// </summary>
        public static string ToNiceString(this Bitmap value)
        {
            if (value == null)
            {
                return "[null]";
            }
            string ret = "[";
            ret += value.Width + "x" + value.Height;
            ret += " " + value.PixelFormat;
            ret += "]";
            return ret;
        }

        /// <summary>
        /// Both ends are inclusive, so 5.IsBetween(1, 5) is true; when low is above high, no value
        /// passes.
        /// </summary>
        public static bool IsBetween<T>(this T value, T low, T high) where T : IComparable<T>
        {
            return value.CompareTo(low) >= 0 && value.CompareTo(high) <= 0;
        }

    }
}
