/*
 * Extends blob statistics with the motor step count at which the blob was measured.
 */
using ImageProcessing;

namespace IxvoTra
{
	public class BlobStatsSteps : BlobStats
	{
		public long Steps;
		public BlobStatsSteps(Blob aBlob) : base(aBlob) { }

		public override string ToString()
		{
			string retVal = "";
			retVal += base.ToString();
			retVal += " Steps: " + Steps;
			return retVal;
		}
	}
}
