/*
 * Holds a bitmap with its focus measurements. These are a center, a bounding box, per-bin focus
 * maxima, optional inner and outer radii and per-ring point data, plus a link back to its list.
 * ToString lists the size, center and bins.
 */
using System.Drawing;
using ElbeRen.Geometry;

namespace IxvoTra
{
	public class FocusImage
	{
		private Bitmap image;
		/// <summary>
		/// Vector2D.Empty marks an unset center; ToString prints "empty" for it.
		/// </summary>
		public Vector2D Center = Vector2D.Empty;
		public Rectangle BoundingBox = Rectangle.Empty;
		public float[] FocusMaxBins;
		public float? innerFocusRadius;
		public float? outerFocusRadius;
		public float[] RingPointCount;
		public float[] RingPointFocusValue;

		public FocusImage(Bitmap anImage)
		{
			this.image = anImage;
		}

		public FocusImageList ParentList;
		public Bitmap Image{ get { return image; } }

		public FocusImage(Bitmap anImage, Vector2D aCenter): this(anImage)
		{
			Center = aCenter;
		}

		public override string ToString()
		{
			string retVal = "";
			if (image != null) {
				retVal += "[" + image.Width + "x" + image.Height + "]";
			} else {
				// A missing bitmap prints as null in place of the size.
				retVal += "null";
			}
			if (!Vector2D.IsEmpty(Center)) {
				retVal += " Center: " + Center;
			} else {
				retVal += " Center: empty";
			}
			if (FocusMaxBins != null) {
				retVal += " FocusMaxBins: ";
				for (int i = 0; i < FocusMaxBins.Length; i++) {
					float d = FocusMaxBins[i];
					retVal += "[" + i + "]: " + d + " ";
				}
			}
			return retVal;
		}
	}
}
