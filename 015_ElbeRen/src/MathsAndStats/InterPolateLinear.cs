/*
 * Linearly interpolates a y value at each target x from paired sample arrays, walking the data and
 * the targets together in one forward pass.
 */
using System;

namespace ElbeRen.MathsAndStats
{
	/// <summary>
	/// The InterPolateLinear class.
	/// </summary>
	public class InterPolateLinear
	{
		/// <summary>
		/// Both x arrays must be ascending: the data index only moves forward, and the range check
		/// looks only at the first and last elements. For example, with x {0,2,4}, y {0,10,20} and
		/// target 3, the index stops at 1, the slope is (20-10)/(4-2)=5, and the result is
		/// 5*(3-2)+10=15.
		/// </summary>
		public static float[] GetInterPolateLinear(float[] xDataValues, float[] yDataValues, float[] xTargetValues)
		{
			const string THROW_ERROR = "xDataValues and yDataValues must have the same length.";
			const string THROW_ERROR2 = "xDataValues has to encompase the xTargetValues.";
			int numDataPoints = xDataValues.Length;
			if (yDataValues.Length != numDataPoints)
			{
				throw new ArgumentException(THROW_ERROR);
			}
			if ((xTargetValues[0] < xDataValues[0]) || (xTargetValues[(xTargetValues.Length - 1)] > xDataValues[(xDataValues.Length - 1)]))
			{
                throw new ArgumentException(THROW_ERROR2);
			}

			int targetLength = xTargetValues.Length;
			float[] theTargetValues = new float[targetLength];
			int xDataIndex = 0;
			int bIndex = 0;
			float localxA = xDataValues[xDataIndex];
			float localxb = xDataValues[bIndex];

			for (int i = 0; i < targetLength; i++)
			{

				float targetValue = xTargetValues[i];
				// Advances to the last data point not beyond the target, stopping at the final
				// point, so a target equal to the last x lands exactly there.
				while ((xDataIndex < (numDataPoints - 1)) && (xDataValues[(xDataIndex + 1)] <= targetValue))
				{
					xDataIndex++;
				}

				localxA = xDataValues[xDataIndex];

				// An exact hit returns the sample directly, which also avoids reading past the end
				// of the arrays when the target equals the last data x.
				if (localxA == targetValue)
				{
					theTargetValues[i] = yDataValues[xDataIndex];
				}
				else
				{
					localxb = xDataValues[(xDataIndex + 1)];
					float m = (yDataValues[xDataIndex + 1] - yDataValues[xDataIndex]) / (xDataValues[(xDataIndex + 1)] - xDataValues[xDataIndex]);

					theTargetValues[i] = ((m) * (xTargetValues[i] - xDataValues[xDataIndex])) + yDataValues[xDataIndex];
				}
			}
			return theTargetValues;
		}

	}
}
