/*
 * Holds one source bitmap of a focus stack together with the per-ring statistics FocusImageList
 * gathers for it. The centre is used to measure ring distances. Three per-ring arrays hold the
 * maximum, the pixel count and the summed focus value; the list sizes them when it adds the image
 * and the measuring methods fill them. ToString summarises the image size, the centre and the
 * per-ring maxima.
 */
using ElbeRen.Geometry;
using System.Drawing;

namespace LanviZa.Stacking
{
    public class FocusImage
    {
        Bitmap image;

        public FocusImage(Bitmap anImage, Vector2D aCenter)
            : this(anImage)
        {
            Center = aCenter;
        }

        public Vector2D Center = Vector2D.Empty;
        public Rectangle BoundingBox = Rectangle.Empty;

        public FocusImage(Bitmap anImage)
        {
            image = anImage;
        }

        public Bitmap Image
        {
            get { return image; }
        }

        /// <summary>
        /// Largest focus-measure value seen in each ring. Slots start at zero and only larger
        /// values replace them, so only positive values register.
        /// </summary>
        public float[] FocusMaxBins;

        public override string ToString()
        {
            string result = "";
            if (image != null)
            {
                result += "[" + image.Width + "x" + image.Height + "]";
            }
            else
            {
                result += "null";
            }
            if (!Vector2D.IsEmpty(Center))
            {
                result += " Center: " + Center;
            }
            else
            {
                result += " Center: empty";
            }
            if (FocusMaxBins != null)
            {
                result += " FocusMaxBins: ";
                for (int i = 0; i < FocusMaxBins.Length; i++)
                {
                    float curBin = FocusMaxBins[i];
                    result += "[" + i + "]: " + curBin + " ";
                }
            }
            return result;
        }

        /// <summary>
        /// used to store the inner radius of all the rings
        /// </summary>
        public float? innerFocusRadius = null;

        /// <summary>
        /// used to store the outer radius of all the rings
        /// </summary>
        public float? outerFocusRadius = null;

        /// <summary>
        /// Number of measured pixels that fell into each ring; AssembleFocusImage divides
        /// RingPointFocusValue by it to get the ring's mean focus.
        /// </summary>
        public float[] RingPointCount;

        public float[] RingPointFocusValue;

        /// <summary>
        /// Gives the static measuring methods access to the list's shared centre, ring radii and
        /// bin count.
        /// </summary>
        public FocusImageList ParentList;
    }
}
