/*
 * A circle overlay keeps its center equal to the base location. Its diameter's unit depends on
 * Scaled: screen pixels when false, or model units converted through the transform when true. Hit
 * testing and drawing follow that choice. Two-click interactive creation stores the diameter in
 * screen pixels.
 */
using System.Collections.Generic;
using System.Drawing;
using ElbeRen;
using ElbeRen.Geometry;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjCircle : OverlayObj
    {
        private PointF circleCenter;
        private float circleDiameter;
        private Brush fillBrush;
        /// <summary>
        /// This starts false, so by default the diameter is in screen pixels and the circle keeps
        /// its on-screen size at any scale.
        /// </summary>
        private bool scaled;

        /// <summary>
        /// When true, a hit is any point inside the disc; when false, the base class test decides.
        /// </summary>
        private bool selectIfOnCircle = true;

        public OverlayObjCircle() {}
        /// <summary>
        /// The fill brush is set before the center, whose setter also moves the base location.
        /// </summary>
        public OverlayObjCircle(PointF aCircleCenter, int aCircleDiameter, Brush aFillBrush) {
            fillBrush = aFillBrush;
            CircleCenter = aCircleCenter;
            CircleDiameter = aCircleDiameter;
        }
        public OverlayObjCircle(PointF aCircleCenter, float aCircleDiameter, Brush aFillBrush = null) {
            fillBrush = aFillBrush;
            CircleCenter = aCircleCenter;
            CircleDiameter = aCircleDiameter;
        }
    public bool Scaled { 
            get{return scaled;}
            set{scaled=value;}
        }
        /// <summary>
        /// Center and location are two copies of one point, and each setter updates the other.
        /// </summary>
        public PointF CircleCenter
        {
            get { return circleCenter; }
            set { 
                circleCenter = value;
                location = circleCenter;
            }
        }
        public float CircleDiameter
        {
            get { return circleDiameter; }
            set { circleDiameter = value; }
        }
        public bool SelectIfOnCircle
        {
            get { return selectIfOnCircle; }
            set { selectIfOnCircle = value; }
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
            set {
                base.Location = value;
                circleCenter = location;
            }
        }

        /// <summary>
        /// Point and center are compared in the same space as the diameter: model coordinates when
        /// scaled, or screen coordinates otherwise, after transforming both. A circle that is not
        /// selectable never reports a hit.
        /// </summary>
        public override bool IsOnOverlayObject(PointF aPointF, OverlayObjTransform  aScaleTrans)
        {
            if(!isSelectable)
                return false;
            if (SelectIfOnCircle)
            {
                if (scaled)
                    return Geometry2D.IsCloserThan(aPointF, circleCenter, circleDiameter * 0.5f);
                return Geometry2D.IsCloserThan(aScaleTrans.scalePointF(aPointF), aScaleTrans.scalePointF(circleCenter), circleDiameter * 0.5f);
            }
            else
            {
                return base.IsOnOverlayObject(aPointF, aScaleTrans);
            }
        }
        /// <summary>
        /// Each ellipse is given the bounding square around the screen center, and the fill is
        /// painted after the outline.
        /// </summary>
        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            PointF localCenter = aScaleTrans.scalePointF(circleCenter);
            if (scaled)
            {
                float localDiameter = (float)aScaleTrans.scaleDistance(circleDiameter);
                aGraphics.DrawEllipse(ObjectPen, new RectangleF(localCenter.X - localDiameter * 0.5f, localCenter.Y - localDiameter * 0.5f, localDiameter, localDiameter));
                if (fillBrush!=null)
                    aGraphics.FillEllipse(fillBrush, new RectangleF(localCenter.X - localDiameter * 0.5f, localCenter.Y - localDiameter * 0.5f, localDiameter, localDiameter));
            }
            else
            {
                aGraphics.DrawEllipse(ObjectPen, new RectangleF(localCenter.X - circleDiameter * 0.5f, localCenter.Y - circleDiameter * 0.5f, circleDiameter, circleDiameter));
                if (fillBrush != null)
                    aGraphics.FillEllipse(fillBrush, new RectangleF(localCenter.X - circleDiameter * 0.5f, localCenter.Y - circleDiameter * 0.5f, circleDiameter, circleDiameter));
            }
            base.DrawObject(aGraphics, aScaleTrans);
        }
        /// <summary>
        /// The preview uses the first click as the center and the pointer's distance as the radius,
        /// creating a new pen on each call.
        /// </summary>
        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, Point point)
        {
            if (points.Count == 1)
            {
                float localRadius = Geometry2D.Distance(points[0], point);
                graphic.DrawEllipse(new Pen(Color.LightSalmon), new RectangleF(points[0].X - localRadius, points[0].Y - localRadius, localRadius * 2.0f, localRadius * 2.0f));
            }
        }
        /// <summary>
        /// The radius is measured in screen pixels, and only the center is converted to model
        /// coordinates, so the diameter suits unscaled mode. For example, clicks at (100,100) and
        /// (103,104) give radius 5 and diameter 10.
        /// </summary>
        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            if (points.Count >= 2)
            {
                float localRadius = Geometry2D.Distance(points[0], points[1]);
                CircleCenter = aScaleTrans.invScalePointF(points[0]);
                CircleDiameter = localRadius * 2.0f;
                return true;
            }
            return false;
        }
    }
}
