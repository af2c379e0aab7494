using System.Collections.Generic;
using System.Drawing;

namespace GuiTools.OverlayObjects
{
    /// <summary>
    /// Vertical line: only the X of the first click is used, and the second click supplies only the
    /// length.
    /// </summary>
    public class OverlayObjVerticalLine : OverlayObjLine
    {
        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, System.Drawing.Point point)
        {
            if (points.Count == 1)
            {
                graphic.DrawLine(new Pen(Color.LightSalmon), points[0], new PointF(points[0].X, point.Y));
            }
        }

        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            if (points.Count >= 2)
            {
                StartPoint = aScaleTrans.invScalePointF(points[0]);
                // The end point takes its X from the first click, so the line is vertical even if
                // the mouse has moved sideways.
                EndPoint = aScaleTrans.invScalePointF(new PointF(points[0].X, points[1].Y)); // Make sure it's vertical
                return true;
            }

            return false;
        }


    }
}
