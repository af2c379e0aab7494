/*
 * Formats numbers for display: byte counts in 1024-scaled units, metre lengths from nm to km by
 * decimal exponent, strings to int, and ints to English words. The word conversion walks the
 * digits from the left. The count of digits still to its right decides whether a digit takes a
 * place word or starts a two-digit pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElbeRen
{
    public static class NiceNumberUnits
    {
        public static string BytesToNiceBytesString(float numberOfBytes)
        {
            // Each divide by 1024 moves one unit up, so 1536 becomes 1.5 and prints "1.50 KB". A
            // value still past the last unit prints "?". The decimal separator follows the current
            // culture.
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            int i = 0;
            while (numberOfBytes >= 1024f)
            {
                numberOfBytes = numberOfBytes / 1024f;
                i++;
            }
            return string.Format("{0:0.00} {1}", numberOfBytes, i < units.Length ? units[i] : "?");
        }

        /// <summary>
        /// Returns the power of 10 for the first number 0.4 -> -1, 105 -> 2
        /// </summary>
        /// <param name="aNumber"></param>
        /// <returns></returns>
        private static int FirstNumPow10(double aNumber)
        {
            double p = Math.Log10(Math.Abs(aNumber));
            // Floor keeps fractions right: 0.004 has log10 about -2.40, which floors to -3, where
            // truncation would give -2.
            int p1 = (int)Math.Floor(p);
            return p1;
        }

        public static string GetNiceMeter(double meter)
        {
            return GetNiceMeter(meter, "F3");
        }

        public static string GetNiceMeter(double meter, string aFormatString)
        {
            string NiceMeter = "";
            string sign = meter >= 0 ? "" : "-";
            double lnm = meter >= 0 ? meter : meter * (-1);
            int pow = FirstNumPow10(lnm);
            string strN = lnm.ToString(aFormatString) + "m";
            // The unit comes from the decade of the magnitude. 1500 has pow 3 and prints 1.500km
            // with F3, and 0.0025 has pow -3 and prints 2.500mm. Magnitudes of 1e6 and above, or
            // below 1e-9, fall to the last branch and stay in metres.
            if ((pow >= 3) && (pow < 6)) // km
            {
                double rvalue = lnm * 0.001;
                strN = rvalue.ToString(aFormatString) + "km";
            }
            else if ((pow >= -9) && (pow < -6)) // nm
            {
                double rvalue = lnm * 1e9;
                strN = rvalue.ToString(aFormatString) + "nm";
            }
            else if ((pow >= -6) && (pow < -3)) // µm
            {
                double rvalue = lnm * 1e6;
                strN = rvalue.ToString(aFormatString) + "μm";
            }
            else if ((pow >= -3) && (pow < 0)) // mm
            {
                double rvalue = lnm * 1000;
                strN = rvalue.ToString(aFormatString) + "mm";
            }
            else if ((pow >= 0) && (pow < 3)) // m
            {
                double rvalue = lnm;
                strN = rvalue.ToString(aFormatString) + "m";
            }
            else
            {
                double rvalue = lnm;
                strN = rvalue.ToString(aFormatString) + "m";
            }
            NiceMeter = sign + strN;
            return NiceMeter;
        }

        public static int ToInt(this string str)
        {
            int val;
            // On a failed parse TryParse sets val to 0, so non-numeric text yields 0.
            Int32.TryParse(str, out val);
            return val;
        }

        private static readonly List<string> OneTo19Text = new List<string>() { 
            "Zero",
            "One",   "Two",  "Three", "Four",  "Five",  "Six",     "Seven",     "Eight", "Nine", "Ten", 
            "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        
        private static readonly Dictionary<int, string> TensDigit = new Dictionary<int, string>()
        {
            {2, "Twenty"},
            {3, "Thirty"},
            {4, "Fourty"},
            {5, "Fifty"},
            {6, "Sixty"},
            {7, "Seventy"},
            {8, "Eighty"},
            {9, "NineTy"}
        };
        /// <summary>
        /// Keys are digit positions counted from the right: 3 is hundreds, 4 thousands, 6 lakhs and
        /// 8 crore. Positions 5 and 7 have no key, so a digit there is read as a pair with the
        /// digit after it.
        /// </summary>
        private static readonly Dictionary<int, string> HundredDigit = new Dictionary<int, string>()
        {
            {3, "Hundred"},
            {4, "Thousand"},
            {6, "Lakhs"},
            {8, "Crore"}
        };


        public static string ConvertNumberToText(int num)
        {
            int numberLength = num.ToString().Length;

            if (num < 0)
            {
                // int.MinValue has no positive counterpart, so the checked negation throws
                // OverflowException.
                return "Minus " + ConvertNumberToText(checked(-num)).Trim();
            }

            if (num >= 1000000000)
            {
                // Ten-digit values are split at ten million. The quotient is spelled and followed
                // by Crore, then the remainder is spelled, or nothing when it is zero.
                return ConvertNumberToText(num / 10000000) + " Crore" + (num % 10000000 == 0 ? "" : " " + ConvertNumberToText(num % 10000000).Trim());
            }

            if (numberLength == 1)
            {
                return OneTo19Text[num];
            }


            string stringNumerber = num.ToString();

            int position = numberLength;
            string result = string.Empty;
            int digit = 0;
            for (int i = 0; i < numberLength; i++)
            {
                Dictionary<int, string> digits = HundredDigit.Where(p => p.Key == position).ToDictionary(p => p.Key, p => p.Value);

                if (digits.Count == 0)
                {
                    digit = ToInt(stringNumerber.Substring(i, 1));

                    // A leading 0 or 1 means the pair is 00-19 and is read as one number from
                    // OneTo19Text; otherwise the tens word is written and the next digit read
                    // alone. Either way i and position skip the second digit, so 12 in 12,325
                    // reads Twelve and is followed by Thousand for position 4.
                    if (digit < 2)
                    {
                        digit = ToInt(stringNumerber.Substring(i, 2));
                        i++;
                        position--;
                    }
                    else
                    {
                        result += " " + TensDigit[digit];
                        i++;
                        position--;
                        digit = ToInt(stringNumerber.Substring(i, 1));

                    }
                    result += " " + OneTo19Text[digit];

                    if (position > 2)
                    {
                        result += " " + HundredDigit[position];
                    }
                }
                else
                {
                    digit = ToInt(stringNumerber.Substring(i, 1));
                    result += " " + OneTo19Text[digit];

                    if (position > 2)
                    {
                        result += " " + HundredDigit[position];
                    }
                }

                position--;
            }

            // Every word is added with a space in front, so the result starts with one: 12,325
            // yields " Twelve Thousand Three Hundred Twenty Five".
            return result;
        }
    }
}
