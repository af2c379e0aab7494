using System;

namespace uEyeCamera
{
    /// <summary>
    /// Device parameter in form of double value with limits.
    /// </summary>
    public class DeviceParameterDoubleRange
    {
        private string name;

        /// <summary>
        /// Public fields with no checks: Min, Max and Increment are not enforced against Value
        /// here.
        /// </summary>
        public double Value;
        public double Min;
        public double Max;
        public double Increment;
        public string Units;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aName">Name of the device parameter.</param>
        public DeviceParameterDoubleRange(string aName)
        {
            name = aName;
        }

        /// <summary>
        /// Get name of the device parameter.
        /// </summary>
        public String Name
        {
            get { return name; }
        }

        /// <summary>
        /// Return string containing all available data about the device parameter.
        /// </summary>
        /// <returns>Device parameter description</returns>
        public override string ToString()
        {
            // Builds e.g. "Exposure [ms]  [10.0000 Min: 0.0100 Max: 100.0000 Inc: 0.0100]"; every
            // number uses four decimals.
            string result = "";
            result += name;
            // Units are optional; when null or empty the unit bracket is left out entirely.
            if (!String.IsNullOrEmpty(Units))
            {
                result += " [" + Units + "] ";
            }
            result += " [" + Value.ToString("F4");
            result += " Min: " + Min.ToString("F4");
            result += " Max: " + Max.ToString("F4");
            result += " Inc: " + Increment.ToString("F4");
            result += "]";

            return result;
        }
    }
}
