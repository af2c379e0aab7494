/*
 * A line overlay stores its start and end points plus a rectangle spanning them, which lets the
 * Location setter move the whole line while keeping its extent. Two clicks create the line. The
 * horizontal variant moves the second click onto the first click's screen row.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjLine:OverlayObj
    {
        private OverlayObj endMark;
        private PointF endPoint;
        private OverlayObj startMark;
        private PointF startPoint;
        /// <summary>
        /// The rectangle's Location is the start point and its far corner is the end point. Its
        /// width or height is negative when the end lies left of or above the start.
        /// </summary>
        private RectangleF theRectangleF;

        public override PointF Location
        {
            get
            {
                return base.Location;
            }
            // For example, with start (0,0) and end (10,5), setting Location to (2,3) moves the
            // rectangle and gives an end of (12,8).
            set
            {
                base.Location = value;
                theRectangleF.Location = location;
                startPoint = location;
                endPoint = new PointF(theRectangleF.Right, theRectangleF.Bottom);
            }
        }
        
        /// <summary>
        /// Setting the start moves only the start; the end point stays, and the rectangle keeps its
        /// old size.
        /// </summary>
        public PointF StartPoint { get { return startPoint; }
            set { 
                startPoint = value;
                location = startPoint;
                theRectangleF.Location = startPoint;
            }
        }
        
        /// <summary>
        /// The rectangle is rebuilt from the current start, so StartPoint must be assigned first.
        /// </summary>
        public PointF EndPoint{ get { return endPoint; }
            set { 
                endPoint = value; 
                theRectangleF = RectangleF.FromLTRB(startPoint.X,startPoint.Y,endPoint.X,endPoint.Y);      
            }
        }

        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            PointF localStart = aScaleTrans.scalePointF(startPoint);
            PointF localEnd = aScaleTrans.scalePointF(endPoint);
            aGraphics.DrawLine(ObjectPen, localStart,localEnd);
            base.DrawObject(aGraphics,aScaleTrans);
        }

        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, Point point)
        {
            if (points.Count == 1)
            {
                graphic.DrawLine(new Pen(Color.LightSalmon), points[0],(PointF)point);
            }
        }
        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            if (points.Count >= 2)
            {
                // The start is set before the end because EndPoint's setter reads the current
                // start.
                StartPoint = aScaleTrans.invScalePointF(points[0]);
                EndPoint = aScaleTrans.invScalePointF(points[1]);
                return true;
            }
            return false;
        }
    }
    public class OverlayObjHorizontalLine : OverlayObjLine
    {
        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, Point point)
        {
            if (points.Count == 1)
            {
                graphic.DrawLine(new Pen(Color.LightSalmon), points[0], new PointF(point.X, points[0].Y));
            }
        }
        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            if (points.Count >= 2)
            {
                StartPoint = aScaleTrans.invScalePointF(points[0]);
                // The end takes the first click's Y in screen coordinates before it is converted
                // back to model coordinates.
                EndPoint = aScaleTrans.invScalePointF(new PointF(points[1].X, points[0].Y));
                return true;
            }
            return false;
        }
    }
}
