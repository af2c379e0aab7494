/*
 * Holds one sample's EPG, Strongyle, Nematodirus and SPG values for binding. Each value is
 * nullable and announced through PropertyChangedBase, and the class also carries plain multiplier
 * and flag settings.
 */
using FecpakG2DataSync.Helpers;

namespace NorvoVio.Models
{
    public class SampleResult : PropertyChangedBase
    {
        public int SampleId { get; set; }

        private double? _EPG;
        public double? EPG
        {
            get
            {
                return _EPG;
            }
            set
            {
                // Every result setter raises a notification, even when the new value equals the
                // old one.
                _EPG = value;
                RaisePropertyChanged(() => EPG);
            }
        }

        private double? _Strongyle;
        public double? Strongyle
        {
            get
            {
                return _Strongyle;
            }
            set
            {
                _Strongyle = value;
                RaisePropertyChanged(() => Strongyle);
            }
        }

        private double? _Nematodirus;
        public double? Nematodirus
        {
            get
            {
                return _Nematodirus;
            }
            set
            {
                _Nematodirus = value;
                RaisePropertyChanged(() => Nematodirus);
            }
        }

        private double? _SPG;
        public double? SPG
        {
            get
            {
                return _SPG;
            }
            set
            {
                _SPG = value;
                RaisePropertyChanged(() => SPG);
            }
        }
        /// <summary>
        /// The multipliers, Uses flags and IsCompleted are plain properties: changing them does not
        /// notify a bound view, and nothing in this class applies the multipliers.
        /// </summary>
        public double EPGMultiplier { get; set; }
        public double SPGMultiplier { get; set; }
        public bool UsesEPG { get; set; }
        public bool UsesSPG { get; set; }
        public bool IsCompleted { get; set; }
    }
}
