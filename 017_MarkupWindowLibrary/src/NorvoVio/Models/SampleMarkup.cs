/*
 * One mark placed on a sample, holding its particle type and X, Y position. Its Active flag raises
 * change notification through PropertyChangedBase while the other properties do not.
 */
using FecpakG2DataSync.Helpers;

namespace NorvoVio.Models
{
    public class SampleMarkup : PropertyChangedBase
    {
        private bool _Active;
        public int MarkupID { get; set; }
        public int AgentID { get; set; }
        public bool Active
        {
            get { return _Active; }
            set
            {
                _Active = value; RaisePropertyChanged(() => Active);
            }
        }
        public int SampleID { get; set; }

        public int? X { get; set; }
        public int? Y { get; set; }
        public int ParticleTypeID { get; set; }

        /// <summary>
        /// The only constructor requires a position and always starts the mark active; MarkupID and
        /// AgentID stay 0 until set.
        /// </summary>
        public SampleMarkup(int sampleId, int particleTypeId,
            int x, int y)
        {
            SampleID = sampleId;
            ParticleTypeID = particleTypeId;
            X = x;
            Y = y;
            Active = true;
        }

    }
}
