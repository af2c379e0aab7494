using System.Collections.Generic;

namespace ImageProcessing.SURF
{
	/// <summary>
	/// An interest point: position, scale, orientation (radians) and the sign of the Laplacian.
	/// </summary>
	public class SurfPoint
	{
		public float x;
		public float y;
		public float scale;
		public float orientation;
		public int laplacian;
	}

	/// <summary>
	/// The interest points found in one image.
	/// </summary>
	public class SurfPointList
	{
		public List<SurfPoint> surfPoints = new List<SurfPoint>();
	}
}
