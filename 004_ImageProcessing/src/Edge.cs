using ElbeRen.Geometry;

namespace ImageProcessing
{
	/// <summary>
	/// One cell edge met while tracing a contour: where it is, its kind, which of the six
	/// candidate moves reached it, and where the contour crosses it.
	/// </summary>
	public class Edge
	{
		public int X;
		public int Y;
		public ContourLines.EdgeTypes EgdeType;
		public int NeighbourEdgeIndex;
		public Vector2D ContourPos;
		public bool EdgeFound;
	}

	/// <summary>
	/// A step from one edge to a neighbouring edge: offset and the kind of edge reached.
	/// </summary>
	public class EdgeMove
	{
		public int Dx;
		public int Dy;
		public ContourLines.EdgeTypes EgdeType;
	}
}
