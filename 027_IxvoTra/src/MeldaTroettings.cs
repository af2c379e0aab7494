/*
 * Holds application settings as parameter objects, each with a comment and a default value: debug
 * mode, the illumination level used during calibration, and starting positions for calibrating two
 * wells. The build number is a compile-time constant exposed read-only.
 */
using ElbeRen.ApplicationParameters;
using System.Xml.Serialization;

namespace IxvoTra
{
    public class MeldaTroettings
    {
        private const string buildNumber = "2042-Cysavel-2016-04-12";
        public ParameterBool DebugMode = new ParameterBool()
        {
            Comment = "If set to true will show the consol and extra debug information.",
            Value = true
        };
        public ParameterInt CalibrationIllumination = new ParameterInt()
        {
            Comment = "IlluminationLed value during calibration.",
            Value = 20
        };
        public ParameterInt CalibrationStepsWell1 = new ParameterInt()
        {
            Comment = "Initial psoition to start calibrate well 1.",
            Value = 1500
        };
        public ParameterInt CalibrationStepsWell2 = new ParameterInt()
        {
            Comment = "Initial psoition to start calibrate well 1.",
            Value = 3300
        };
        /// <summary>
        /// XmlIgnore keeps the constant build number out of XmlSerializer output, so a settings
        /// file cannot override or carry it.
        /// </summary>
        [XmlIgnore]
        public string BuildNumber
        {
            get
            {
                return buildNumber;
            }
        }
    }
}
