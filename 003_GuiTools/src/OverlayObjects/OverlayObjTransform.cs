/*
 * Maps between image coordinates and screen coordinates with one uniform scale and separate X and
 * Y offsets. Forward maps shift a value by half a unit before scaling, so an image x lands at (x +
 * 0.5) * scale + offsetX, and the inverse maps undo exactly this. Sizes and distances use only the
 * scale, with no offset and no half-unit shift. Clone copies the three values into a new instance,
 * so either can change without affecting the other.
 */
using System;
using System.Drawing;
using Interfaces;
using ElbeRen.Geometry;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjTransform : IOverlayObjTransform
    {
        double scale = 1;
        double offsetX, offsetY;

        #region Properties
        public double Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public double OffsetX
        {
            get { return offsetX; }
            set { offsetX = value; }
        }

        public double OffsetY
        {
            get { return offsetY; }
            set { offsetY = value; }
        }
        #endregion Properties

        public IOverlayObjTransform Clone()
        {
            OverlayObjTransform clone = new OverlayObjTransform(); 
            clone.offsetX = this.offsetX;
            clone.offsetY = this.offsetY;
            clone.scale   = this.scale;
            return clone;
        }

        public PointF scalePointF(PointF aPointF)
        {
            return new PointF((float)scaleDimX(aPointF.X),
                (float)scaleDimY(aPointF.Y));
        }

        public IVector2D scaleVector2d(PointF aPointF)
        {
            return new Vector2D((float)scaleDimX(aPointF.X),
                (float)scaleDimY(aPointF.Y));
        }

        public PointF scalePoint(Point aPoint)
        {
            return new PointF((float)scaleDimX(aPoint.X),
                (float)scaleDimY(aPoint.Y));
        }

        /// <summary>
        /// A width of 10 at scale 2 becomes 20 whatever the offsets are.
        /// </summary>
        public SizeF scaleSizeF(SizeF aSizeF)
        {
            return new SizeF((float)(aSizeF.Width * scale),
                (float)(aSizeF.Height * scale));
        }

        public double invScaleDistance(double aDistance)
        {
            return aDistance / scale;
        }

        public Point invScalePoint(Point aPoint)
        {
            // The result is rounded with Math.Round, which by default rounds halves to even, so
            // 2.5 becomes 2.
            return new Point((int)Math.Round(InvScaleDimX(aPoint.X)), (int)Math.Round(InvScaleDimY(aPoint.Y)));
        }

        public IVector2D invScaleVector2D(Point aPoint)
        {
            return new Vector2D((float)InvScaleDimX(aPoint.X), (float)InvScaleDimY(aPoint.Y));
        }

        public IVector2D invScaleVector2D(PointF aPoint)
        {
            return new Vector2D((float)InvScaleDimX(aPoint.X), (float)InvScaleDimY(aPoint.Y));
        }

        public PointF invScalePointF(Point aPoint)
        {
            return new PointF((float)InvScaleDimX(aPoint.X), (float)InvScaleDimY(aPoint.Y));
        }

        public PointF invScalePointF(PointF aPoint)
        {
            return new PointF((float)InvScaleDimX(aPoint.X), (float)InvScaleDimY(aPoint.Y));
        }

        public double scaleDistance(double aDistance)
        {
            return aDistance * scale;
        }

        private double scaleDimX(double aValue)
        {
            return scaleDim(aValue) + offsetX;
        }

        private double scaleDimY(double aValue)
        {
            return scaleDim(aValue) + offsetY;
        }

        /// <summary>
        /// With scale 2 and offsetX 10, an image x of 3 maps to (3 + 0.5) * 2 + 10 = 17.
        /// </summary>
        private double scaleDim(double aValue)
        {
            return (aValue + 0.5) * scale;
        }

        private double InvScaleDimX(double aValue)
        {
            return InvScaleDim(aValue - offsetX);
        }

        private double InvScaleDimY(double aValue)
        {
            return InvScaleDim(aValue - offsetY);
        }

        private double InvScaleDim(double aValue)
        {
            // A zero scale gives 0 instead of a division.
            if (scale == 0)
            {
                return 0;
            }
            // Undoing the forward example: (17 - 10) / 2 - 0.5 = 3.
            return (aValue / scale) - 0.5;

        }

        public SizeF invScaleSizeF(SizeF aSizeF)
        {
            return new SizeF((float)(aSizeF.Width / scale),
                (float)(aSizeF.Height / scale));
        }
    }
}
