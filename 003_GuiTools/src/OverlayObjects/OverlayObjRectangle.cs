/*
 * Holds a rectangle in image coordinates and draws it with both its position and its size mapped
 * through the transform, so it grows and shrinks with the scale. The rectangle's corner and the
 * inherited location are kept equal: setting TheRectangle copies its corner to location, and
 * setting Location moves the rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GuiTools.OverlayObjects
{
    /// <summary>
    /// Overlay rectangle to be defined in coordinates. Will scale with transform.
    /// Scale: 1 dimension unit in object = 1 Scale unit on draw object.
    /// Shift: distance between start of scaled space and start of drawing space.
    /// </summary>

    public class OverlayObjRectangle : OverlayObj
    {
        #region Variable Declarations
        RectangleF theRectangle;
        private Brush fillBrush;
        #endregion

        #region Properties
        public RectangleF TheRectangle
        {
            get { return theRectangle; }
            set
            {
                theRectangle = value;
                location = theRectangle.Location;
            }
        }

        public Brush FillBrush
        {
            get { return fillBrush; }
            set { fillBrush = value; }

        }


        public override PointF Location
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
                // The rectangle takes the field value after the base setter has run, so both agree
                // on the position.
                theRectangle.Location = location;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Always draws in scaled space.
        /// </summary>
        /// <param name="aGraphics"></param>
        /// <param name="aScaleTrans"></param>
        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            // With corner (4,6), size 10x5, scale 2 and no offset, the corner maps to (9,13)
            // because of the half-unit shift, and the size becomes 20x10.
            RectangleF scaledRectangle = new RectangleF(
                                            aScaleTrans.scalePointF(theRectangle.Location),
                                            new SizeF(aScaleTrans.scaleSizeF(theRectangle.Size)));

            //Now draw it
            aGraphics.DrawRectangle(ObjectPen, scaledRectangle.X, scaledRectangle.Y,
                                                scaledRectangle.Width, scaledRectangle.Height);

            if (fillBrush != null)
            {
                // The fill is drawn after the outline and covers its inner half.
                aGraphics.FillRectangle(fillBrush, scaledRectangle.X, scaledRectangle.Y,
                                                    scaledRectangle.Width, scaledRectangle.Height);
            }

            base.DrawObject(aGraphics,aScaleTrans);
        }

        #region Obsolete
        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, System.Drawing.Point point)
        {
            throw new NotImplementedException();
        }

        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            throw new NotImplementedException();
        }

        #endregion Obsolete
        #endregion

    }
}
