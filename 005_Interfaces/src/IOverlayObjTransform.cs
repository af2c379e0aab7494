/*
 * Contract for a scale-and-offset transform. The scale methods map forward and the invScale
 * methods map back, for points, sizes, vectors and distances.
 */
using System;
using System.Drawing;

namespace Interfaces
{
    public interface IOverlayObjTransform
    {
        double Scale { get; set; }
        double OffsetX { get; set; }
        double OffsetY{ get; set; }

        /// <summary>
        /// Returns a separate transform, so a caller can change Scale or the offsets without
        /// touching this one.
        /// </summary>
        IOverlayObjTransform Clone();

        // creates a new PointF transformed in resolution and offset
        PointF scalePointF(PointF aPointF);
        IVector2D scaleVector2d(PointF aPointF);

        // takes the Point and transforms it
        PointF scalePoint(Point aPoint);
        SizeF scaleSizeF(SizeF aSizeF);
        Double invScaleDistance(Double aDistance);
        Point invScalePoint(Point aPoint);
        IVector2D invScaleVector2D(Point aPoint);
        IVector2D invScaleVector2D(PointF aPoint);
        PointF invScalePointF(Point aPoint);
        PointF invScalePointF(PointF aPoint);
        Double scaleDistance(Double aDistance);

    }
}
