/*
 * Holds one trainee markup point on a training sample, with Correct and Missed flags from which
 * Incorrect is derived.
 */
namespace CyneRex.Models
{
    public class TraineeSampleMarkup
    {
        public int MarkupID { get; set; }

        public int TrainingSampleID { get; set; }

        public int ParticleTypeID { get; set; }

        /// <summary>
        /// X and Y are nullable here, but the constructor always sets both.
        /// </summary>
        public int? X { get; set; }

        public int? Y { get; set; }

        public bool Correct { get; set; }

        public bool Missed { get; set; }

        /// <summary>
        /// Computed rather than stored, and true only when both flags are false: Correct=false and
        /// Missed=false gives true.
        /// </summary>
        public bool Incorrect { get { return !this.Correct && !this.Missed; } }

        /// <summary>
        /// Missed stays false and MarkupID stays 0 here.
        /// </summary>
        public TraineeSampleMarkup(int sampleId, int particleTypeId, int x, int y, bool correct)
        {
            this.TrainingSampleID = sampleId;
            this.ParticleTypeID = particleTypeId;
            this.X = x;
            this.Y = y;
            this.Correct = correct;
        }
    }
}
