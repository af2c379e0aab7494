/*
 * Keeps a closed polygon as a GraphicsPath in image coordinates and draws it through an
 * OverlayObjTransform, outlined and optionally filled. A polygon is built by the static
 * FromPolygon helpers, by assigning PathPoints, or interactively: InteractiveDrawing previews the
 * clicked screen points, and IsInteractiveDrawingFinished closes and stores them once the last
 * click passes IsOnOverlayObject. While editing, DrawObject creates one marker per vertex,
 * InteractiveEditing moves vertices in a separate working list, and InteractiveEditingFinished
 * rebuilds the path from that list. Setting Location translates the whole path by the change in
 * position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using ElbeRen.Geometry;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjPolygon : OverlayObj
    {
        /// <summary>
        /// Points are held in image coordinates; the first path point doubles as the object's
        /// location.
        /// </summary>
        GraphicsPath thePath = new GraphicsPath();
        /// <summary>
        /// Working copy of the vertices during a drag; it is null outside a drag, created on the
        /// first outline draw with a valid marker index, and cleared by InteractiveEditingFinished.
        /// </summary>
        private List<PointF> editPoints;
        private Matrix translateMatrix = new Matrix();
        private Brush fillBrush;

        public OverlayObjPolygon()
        {
            IsEditable = true;
        }

        /// <summary>
        /// The path points are serialized as a plain array of PointF.
        /// </summary>
        [XmlArrayItem("pathPointArray", Type = typeof(PointF))]
        [XmlArrayItem]
        public PointF[] PathPoints
        {
            get { return thePath.PathPoints; }
            // Each consecutive pair of points adds one segment to thePath, and the segments are
            // appended to whatever the path already holds. For points A, B, C, A the segments are
            // AB, BC and CA; a single point adds no segment but still sets location.
            set
            {
                PointF[] points = value;

                if (points.Length > 0)
                {
                    location = points[0];

                    PointF currentPoint = points[0];
                    for (int i = 1; i < points.Length; i++)
                    {
                        PointF nextPoint = points[i];
                        thePath.AddLine(currentPoint, nextPoint);
                        currentPoint = nextPoint;
                    }
                }
            }
        }

        [XmlIgnore]
        public Brush FillBrush
        {
            get { return fillBrush; }
            set { fillBrush = value; }

        }

        /// <summary>
        /// Only a SolidBrush can be wrapped for serialization; any other brush, or none, reads back
        /// as null.
        /// </summary>
        public SolidBrushInfo SolidBrushInfo
        {
            get
            {
                if (fillBrush is SolidBrush)
                {
                    return new SolidBrushInfo((SolidBrush)fillBrush);
                }
                return null;
            }
            set
            {
                fillBrush = value.TheBrush;
            }
        }

        public override PointF Location
        {
            get
            {
                // The location is refreshed from the first path point, so it follows a path that
                // was rebuilt by editing or drawing.
                if (thePath.PathPoints.Length > 0)
                {
                    location = thePath.PathPoints[0];
                }
                return base.Location;
            }
            set
            {
                PointF newLocation = value;
                translateMatrix = new Matrix();
                // The path moves by the difference between the new and old location: from (5,5) to
                // (8,1) every point shifts by (3,-4).
                translateMatrix.Translate(newLocation.X - location.X, newLocation.Y - location.Y);
                thePath.Transform(translateMatrix);
                location = newLocation;
            }
        }

        public override void  DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            if (isEditing)
            {
                if (EditingMarkers == null || EditingMarkers.Count == 0)
                {
                    PointF[] pathPoints = thePath.PathPoints;
                    EditingMarkers = new List<OverlayObj>();
                    // The last path point repeats the first in a closed polygon, so it gets no
                    // marker of its own; a triangle stored as four points gets three markers.
                    for (int i = 0; i < pathPoints.Length - 1; i++)
                    {
                        EditingMarkers.Add(OverlayObj.GetEditingMark(pathPoints[i], aScaleTrans));
                    }
                }
                // Point.Empty means no vertex is moved; only the current outline is drawn.
                drawEditingOutline(aGraphics, Point.Empty, aScaleTrans);
            }
            else
            {
                EditingMarkers = null;
                PointF[] pathPoints = thePath.PathPoints;
                // Each vertex is mapped to the screen before the path is built, so the pen width
                // stays the same at any scale.
                PointF[] scaledPoints = new PointF[pathPoints.Length];

                for (int i = 0; i < pathPoints.Length; i++)
                {
                    scaledPoints[i] = aScaleTrans.scalePointF(pathPoints[i]);
                }

                GraphicsPath scaledPath = new GraphicsPath();
                scaledPath.AddLines(scaledPoints);

                aGraphics.DrawPath(ObjectPen, scaledPath);

                if (fillBrush != null)
                {
                    // The fill is drawn after the outline and covers its inner half.
                    aGraphics.FillPath(fillBrush, scaledPath);
                }
            }
            base.DrawObject(aGraphics, aScaleTrans);
        }

        public override void InteractiveEditing(Graphics graphic, Point point, OverlayObjTransform aScaleTrans)
        {
            drawEditingOutline(graphic, point, aScaleTrans);
        }

        private void drawEditingOutline(Graphics graphic, Point point, OverlayObjTransform aScaleTrans)
        {
            // Nothing is drawn unless a marker is being dragged.
            if (EditedMarkIndex >= 0 && EditedMarkIndex < thePath.PathPoints.Length)
            {
                // The vertex list is copied once at the start of a drag; later calls keep changing
                // this copy, not the path.
                if (editPoints == null)
                {
                    editPoints = new List<PointF>();
                    editPoints.AddRange(thePath.PathData.Points);
                }
                //Get base transformed point
                if (!point.IsEmpty)
                {
                    // The first and last points are the same vertex, so moving either moves both
                    // and the polygon stays closed.
                    if (EditedMarkIndex == 0 || EditedMarkIndex == editPoints.Count - 1)
                    {
                        editPoints[0] = aScaleTrans.invScalePointF(point);
                        editPoints[editPoints.Count - 1] = editPoints[0];
                    }
                    else
                    {
                        editPoints[EditedMarkIndex] = aScaleTrans.invScalePointF(point);
                    }

                    // The marker follows the cursor, held in image coordinates like the vertices.
                    EditingMarkers[EditedMarkIndex].Location = aScaleTrans.invScalePointF(point);
                }


                // The outline is drawn from the working copy, mapped back to screen coordinates.
                PointF currentPoint = aScaleTrans.scalePointF(editPoints[0]);
                for (int i = 1; i < editPoints.Count; i++)
                {
                    PointF nextPoint = aScaleTrans.scalePointF(editPoints[i]);
                    graphic.DrawLine(new Pen(Color.LightSalmon), currentPoint, nextPoint);
                    currentPoint = nextPoint;
                }

            }
        }

        public override void InteractiveEditingFinished(OverlayObjTransform aScaleTrans)
        {
            // Only a drag that created the working copy replaces the path; the copy is then
            // dropped so the next drag starts from the new path.
            if (editPoints != null)
            {
                thePath = new GraphicsPath();
                PointF[] pathPoints = new PointF[editPoints.Count];
                for (int i = 0; i < editPoints.Count; i++)
                {
                    pathPoints[i] = editPoints[i];
                }
                thePath.AddLines(pathPoints);
                editPoints = null;
            }
        }

        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, System.Drawing.Point point)
        {
            // The preview draws lines between the clicked points as passed in and a rubber band
            // from the last one to the cursor.
            if (points.Count >= 1)
            {
                location = points[0];
                if (points.Count >= 2)
                {
                    PointF currentPoint = points[0];
                    for (int i = 1; i < points.Count; i++)
                    {
                        PointF nextPoint = points[i];
                        graphic.DrawLine(new Pen(Color.LightSalmon), currentPoint, nextPoint);
                        currentPoint = nextPoint;
                    }
                }
                graphic.DrawLine(new Pen(Color.LightSalmon), points[points.Count - 1], point);
            }
        }

        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            // Creation needs at least two points, with the last click on the object. That click is
            // replaced by the first point to close the shape, and every point is mapped from the
            // screen to image coordinates.
            if (points.Count >= 2 && IsOnOverlayObject(points[points.Count - 1], aScaleTrans))
            {
                points[points.Count - 1] = points[0];
                thePath = new GraphicsPath();
                PointF[] pathPoints = new PointF[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    pathPoints[i] = aScaleTrans.invScalePointF(points[i]);
                }
                thePath.AddLines(pathPoints);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to return the bounding box of a specific overlay object
        /// </summary>
        /// <returns></returns>
        public override RectangleF GetBoudingBox()
        {
            // The bounds are in image coordinates, taken from the stored path.
            return thePath.GetBounds();
        }

        /// <summary>
        /// Create new polygon from polygon
        /// </summary>
        /// <param name="aPolygon"></param>
        /// <returns></returns>
        public static OverlayObjPolygon FromPolygon(Polygon2D aPolygon)
        {
            return FromPolygon(aPolygon.PolyPoints);
        }

        /// <summary>
        /// Create new polygon from array of Vector2D
        /// </summary>
        /// <param name="aPolygon"></param>
        /// <returns></returns>
        public static OverlayObjPolygon FromPolygon(Vector2D[] aPolygon)
        {
            return FromPolygon(aPolygon, false);
        }

        /// <summary>
        /// Create new polygon from array of Vector2D
        /// </summary>
        /// <param name="aPolygon"></param>
        /// <param name="dontClose"></param>
        /// <returns></returns>
        public static OverlayObjPolygon FromPolygon(Vector2D[] aPolygon, bool dontClose)
        {
            // Each Vector2D becomes a PointF. Unless dontClose is set the first vertex is added
            // again, so a square of four vertices yields five points.
            OverlayObjPolygon result = new OverlayObjPolygon();
            List<PointF> pointFPolygon = new List<PointF>();
            foreach (Vector2D vect in aPolygon)
            {
                pointFPolygon.Add(vect);
            }
            if (!dontClose)
            {
                pointFPolygon.Add(aPolygon[0]);  //close the poloygon
            }
            result.PathPoints = pointFPolygon.ToArray();
            return result;
        }
    }
}
