/*
 * Draws a rectangle whose position follows the transform but whose size stays in screen pixels, so
 * it keeps the same on-screen size at any scale. DrawObject works out the screen rectangle,
 * aligned at its top-left corner or centred on the scaled location, stores it in scaledRectangle
 * and draws it. IsOnOverlayObject tests against that stored rectangle, so hit tests reflect the
 * most recent draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjRectangleFixedSize : OverlayObj
    {
        private RectangleF theRectangle;
        /// <summary>
        /// This is the screen rectangle from the last draw; it stays empty until DrawObject first
        /// runs.
        /// </summary>
        private RectangleF scaledRectangle;

        Brush fillBrush;


        public enum Alignments
        {
            topLeft,
            centred
        }


        private Alignments alignment;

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
                theRectangle.Location = location;
            }
        }

        /// <summary>
        /// Alignment of Object
        /// </summary>
        public Alignments Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {

            // Only the location is scaled; the width and height are used as screen pixels.
            PointF scaledPoint = aScaleTrans.scalePointF(theRectangle.Location);
            switch (alignment)
            {
                case Alignments.topLeft:
                    //shift matches user localised
                    scaledRectangle = new RectangleF(scaledPoint, theRectangle.Size);
                    break;
                case Alignments.centred:
                    //shift matches user localised
                    PointF centeredPoint = new PointF(scaledPoint.X - theRectangle.Width * 0.5f, scaledPoint.Y - theRectangle.Height * 0.5f);
                    scaledRectangle = new RectangleF(centeredPoint, theRectangle.Size);
                    break;
                // Any other alignment keeps the rectangle computed by the previous draw.
                default:
                    break;
            }
            //Now draw it
            aGraphics.DrawRectangle(ObjectPen, scaledRectangle.X, scaledRectangle.Y,
                                                scaledRectangle.Width, scaledRectangle.Height);

            if (fillBrush != null)
            {
                aGraphics.FillRectangle(fillBrush, scaledRectangle.X, scaledRectangle.Y,
                                                    scaledRectangle.Width, scaledRectangle.Height);
            }
        }

        public override bool IsOnOverlayObject(PointF aPointF, OverlayObjTransform aScaleTrans)
        {
            // The given point is in image coordinates and is scaled before being tested against
            // the screen rectangle.
            return scaledRectangle.Contains(aScaleTrans.scalePointF(aPointF));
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
    }
}
