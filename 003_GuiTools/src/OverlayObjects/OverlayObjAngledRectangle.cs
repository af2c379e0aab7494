/*
 * A rotated rectangle is stored as a lower-left location, width, height and angle, and the corner
 * fields ll, lr, ul and ur are rebuilt from them by CalculatePoints whenever a size or angle
 * property changes. It is created either from three clicks, which InteractiveDrawing previews and
 * IsInteractiveDrawingFinished commits, or from a base center, a top center and a width. In edit
 * mode, DrawObject places four marks at the side midpoints. DrawEditingOutline then moves those
 * marks with the pointer while keeping a separate set of working values, and
 * InteractiveEditingFinished copies those values back into the shape. Model points become screen
 * points through OverlayObjTransform.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using ElbeRen.Geometry;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjAngledRectangle : OverlayObj
    {
        /// <summary>
        /// These are the corner points in model coordinates, and ll tracks the location. They are
        /// drawn in the order ll, ul, ur, lr.
        /// </summary>
        private PointF ll;
        private PointF lr;
        private PointF ul;
        private PointF ur;
        private float width;
        private float height;
        /// <summary>
        /// The pens are static, so every rectangle instance shares them.
        /// </summary>
        private static readonly Pen DrawingEditRectanglePen = new Pen(Color.LawnGreen);
        private static readonly Pen PenColorLeftEditMark = new Pen(Color.LawnGreen);
        protected static Pen InterActiveDrawingPen = new Pen(Color.LightSalmon);

        private Brush fillBrush;
        private float angle;

        /// <summary>
        /// These marks sit at the midpoints of the base, top, left and right sides while editing.
        /// The base and top marks are reused across edit sessions, while the left and right marks
        /// are created anew.
        /// </summary>
        protected OverlayObj editingBaseMark;
        protected OverlayObj editingTopMark;
        private OverlayObj editingLeftMark;
        private OverlayObj editingRightMark;
        /// <summary>
        /// Only the null state of this list is checked. Non-null means DrawEditingOutline has set
        /// up the working values below for the current edit session.
        /// </summary>
        protected List<Vector2D> editCornerPoints;
        /// <summary>
        /// These are working copies of location, height, width and angle during editing. The real
        /// fields change only in InteractiveEditingFinished.
        /// </summary>
        private Vector2D editingLocation;
        private float editingHeight;
        private float editingWidth;
        private float editingAngle;

        public OverlayObjAngledRectangle()
        {
            IsEditable = true;
        }

        public OverlayObjAngledRectangle(PointF aLocation, float aWidth, float aHeight, float aAngle)
        {
            location = aLocation;
            width = aWidth;
            height = aHeight;
            angle = aAngle;
            CalculatePoints();
            IsEditable = true;
        }

        /// <summary>
        /// Height and angle come from the base-to-top vector. The lower-left corner lies half a
        /// width back from the base center along the rotated (0, width) vector, which at angle 0
        /// matches the right edge that CalculatePoints builds.
        /// </summary>
        public OverlayObjAngledRectangle(Vector2D aBaseCenter, Vector2D aTopCenter, float aWidth)
        {
            Vector2D upSide = aTopCenter - aBaseCenter;
            height = upSide.Magnitude;
            angle = upSide.Angle;
            Vector2D right = new Vector2D(0, aWidth);
            right.Rotate(angle);
            location = aBaseCenter - right * 0.5f;
            width = aWidth;
            CalculatePoints();
            IsEditable = true;
        }

        /// <summary>
        /// This is the midpoint of the ll–lr side: the location plus half the rotated (0, width)
        /// vector. For example, at angle 0 with location (10,20) and width 4, the result is
        /// (10,22).
        /// </summary>
        public Vector2D GetBaseCenter()
        {
            Vector2D right = new Vector2D(0, width);
            right.Rotate(angle);
            Vector2D toRet = location + right * 0.5f;
            return toRet;
        }
        /// <summary>
        /// The rotated (height, 0) vector is added to the base center. With the same example and
        /// height 6, the result is (16,22).
        /// </summary>
        public Vector2D GetTopCenter()
        {
            Vector2D right = new Vector2D(0, width);
            right.Rotate(angle);
            Vector2D up = new Vector2D(height, 0);
            up.Rotate(angle);
            var toRet = location + right * 0.5f + up;
            return toRet;
        }
        /// <summary>
        /// This repeats the base/top/width constructor for an existing object and rebuilds the
        /// corners.
        /// </summary>
        public void SetBaseTopWidth(Vector2D aBaseCenter, Vector2D aTopCenter, float aWidth)
        {
            Vector2D upSide = aTopCenter - aBaseCenter;
            height = upSide.Magnitude;
            angle = upSide.Angle;
            Vector2D right = new Vector2D(0, aWidth);
            right.Rotate(angle);
            location = aBaseCenter - right * 0.5f;
            width = aWidth;
            CalculatePoints();
        }

        public override PointF Location
        {
            get
            {
                return base.Location;
            }
            // Moves the whole rectangle: the old corners shift by the offset from the old ll to
            // the new location, and then ll takes the new location. While ll is (0,0), the other
            // corners are not shifted.
            set
            {
                base.Location = value;
                if (!ll.IsEmpty)
                {
                    Vector2D translation = new Vector2D(Location.X - ll.X, Location.Y - ll.Y);
                    lr = lr + translation;
                    ul = ul + translation;
                    ur = ur + translation;
                }
                ll = location;
            }
        }

        /// <summary>
        /// Width, Height and Angle each rebuild all corners when set. Assigning the width, height
        /// or angle fields directly does not, so such code must call CalculatePoints itself.
        /// </summary>
        public float Width
        {
            get { return width; }
            set { 
                width = value;
                CalculatePoints();
            }
        }

        public float Height
        {
            get { return height; }
            set { 
                height = value;
                CalculatePoints();
            }
        }

        public float Angle
        {
            get { return angle; }
            set { 
                angle = value;
                CalculatePoints();
            }
        }

        /// <summary>
        /// Excluded from XML serialization; the shape is filled only when a brush is set.
        /// </summary>
        [XmlIgnore]
        public Brush FillBrush
        {
            get { return fillBrush; }
            set { fillBrush = value; }
        }

        /// <summary>
        /// Angle is in radians, as passed to Math.Cos and Math.Sin. At angle 0 the up side lies
        /// along +X and the right side along +Y. For example, location (10,20), width 4 and height
        /// 6 give lr (10,24), ul (16,20) and ur (16,24).
        /// </summary>
        protected void CalculatePoints()
        {
            if (location.IsEmpty)
                ll = new Vector2D(0.0f, 0.0f);
            else
                ll = location;
            // The right vector is the up direction turned 90 degrees (their dot product is zero),
            // so the sides stay perpendicular at any angle.
            Vector2D up = new Vector2D((float)Math.Cos(angle) * height, (float)Math.Sin(angle) * height);
            Vector2D right = new Vector2D((float)-Math.Sin(angle) * width, (float)Math.Cos(angle) * width);
            lr = ll + right;
            ul = ll + up;
            ur = ul + right;
        }

        /// <summary>
        /// Performs the same corner construction for arbitrary values without touching the fields.
        /// It returns the corners as ll, ul, ur, lr to match DrawRectangle's parameter order.
        /// </summary>
        private static Vector2D[] CalculatePoints(Vector2D aLocation, float aHeight, float aWidth, float anAngle)
        {
            Vector2D localLl = aLocation;
            Vector2D localUp = new Vector2D((float)Math.Cos(anAngle) * aHeight, (float)Math.Sin(anAngle) * aHeight);
            Vector2D localRight = new Vector2D((float)-Math.Sin(anAngle) * aWidth, (float)Math.Cos(anAngle) * aWidth);
            Vector2D localLr = localLl + localRight;
            Vector2D localUl = localLl + localUp;
            Vector2D localUr = localUl + localRight;
            return new Vector2D[]{localLl,localUl,localUr,localLr};
        }

        /// <summary>
        /// When a pointer position is given, this first moves the dragged mark and re-derives the
        /// others, then draws the outline from the working values. Nothing is drawn while
        /// EditedMarkIndex is below 0.
        /// </summary>
        private void DrawEditingOutline(Graphics graphic, Point point, OverlayObjTransform aScaleTrans) {
            if (EditedMarkIndex < 0)
                return;
            // On the first call of an edit session, the working values are read from the current
            // mark positions. Setting editCornerPoints makes this happen only once until
            // InteractiveEditingFinished resets it.
            if (editCornerPoints == null)
            {
                Vector2D up = (Vector2D)editingTopMark.Location - (Vector2D)editingBaseMark.Location;
                Vector2D right = (Vector2D)editingRightMark.Location - (Vector2D)editingLeftMark.Location;
                editingHeight = up.Magnitude;
                editingWidth = right.Magnitude;
                editingAngle = up.Angle;
                editingLocation = (Vector2D)editingBaseMark.Location - right * 0.5f;
                editCornerPoints = new List<Vector2D>();
            }

            // Point.Empty, as passed by DrawObject, only redraws. Otherwise the pointer is
            // converted back to model coordinates before it is used.
            if (!point.IsEmpty) {
                OverlayObj localEditedMark = EditingMarkers[EditedMarkIndex];
               
                // Dragging the base or top mark changes height and angle but keeps the working
                // width. The left mark is then placed at the new left side's midpoint, and the
                // right mark one width beyond it.
                if (localEditedMark == editingBaseMark || localEditedMark == editingTopMark)
                {
                    localEditedMark.Location = aScaleTrans.invScalePointF(point);
                    Vector2D UpSide = (Vector2D)editingTopMark.Location - (Vector2D)editingBaseMark.Location;
                    editingHeight = UpSide.Magnitude;
                    editingAngle = UpSide.Angle;
                    Vector2D right = new Vector2D(0, editingWidth);
                    right.Rotate(editingAngle);
                    editingLocation = (Vector2D)editingBaseMark.Location - right * 0.5f;
                    editingLeftMark.Location = editingLocation + UpSide * 0.5f;
                    editingRightMark.Location = (Vector2D)editingLeftMark.Location + right;
                }
                else if (localEditedMark == editingLeftMark || localEditedMark == editingRightMark)
                {
                    // The dragged side mark is placed on the axis midpoint, offset along the unit
                    // width direction by the pointer's distance from the base–top axis. The axis
                    // is then recentred between the two side marks with its vector unchanged, and
                    // the width becomes their distance apart.
                    Vector2D localUp = (Vector2D)editingTopMark.Location - (Vector2D)editingBaseMark.Location;
                    Vector2D localRight = (Vector2D)editingRightMark.Location - (Vector2D)editingLeftMark.Location;
                    localRight.Normalize();
                    Vector2D pointToTest = (Vector2D)aScaleTrans.invScalePointF(point);
                    float theDistance = Geometry2D.DistanceToLine((Vector2D)editingBaseMark.Location,
                        (Vector2D)editingTopMark.Location, pointToTest);
                    if (localEditedMark == editingLeftMark)
                    {
                        editingLeftMark.Location = (Vector2D)editingBaseMark.Location + localUp * 0.5f + localRight * theDistance;
                    }
                    else
                    {
                        editingRightMark.Location = (Vector2D)editingBaseMark.Location + localUp * 0.5f + localRight * theDistance;
                    }
                    Vector2D localWidth = (Vector2D)editingRightMark.Location - (Vector2D)editingLeftMark.Location;
                    editingTopMark.Location = (Vector2D)editingLeftMark.Location + localWidth * 0.5f + localUp * 0.5f;
                    editingBaseMark.Location = (Vector2D)editingTopMark.Location - localUp;
                    editingWidth = localWidth.Magnitude;
                    editingLocation = (Vector2D)editingBaseMark.Location - localWidth * 0.5f;
                }
            }
            // Corners come from the working values rather than the fields, so the stored shape is
            // unchanged until editing finishes.
            Vector2D[] corners = CalculatePoints(editingLocation, editingHeight, editingWidth, editingAngle);
            DrawRectangle(graphic, DrawingEditRectanglePen, aScaleTrans.scalePointF(corners[0]),
                aScaleTrans.scalePointF(corners[1]), aScaleTrans.scalePointF(corners[2]), aScaleTrans.scalePointF(corners[3]));
        }

        /// <summary>
        /// Draws the four sides as separate lines, ending back at aLl.
        /// </summary>
        private static void DrawRectangle(Graphics aGraphics, Pen aPen,PointF aLl, PointF aUl, PointF aUr, PointF aLr)
        {
            aGraphics.DrawLine(aPen, aLl, aUl);
            aGraphics.DrawLine(aPen, aUl, aUr);
            aGraphics.DrawLine(aPen, aUr, aLr);
            aGraphics.DrawLine(aPen, aLr, aLl);
        }

        /// <summary>
        /// In edit mode, the marks are created on demand and the editing outline is drawn.
        /// Otherwise the marks are dropped, and the stored corners are drawn as a closed path and
        /// filled if a brush is set. base.DrawObject runs after either branch.
        /// </summary>
        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            if (isEditing)
            {
                if (EditingMarkers == null || EditingMarkers.Count == 0)
                {
                    EditingMarkers = new List<OverlayObj>();
                    // These are half the bottom side and half the left side. The base mark is ll
                    // plus half the bottom, the top mark is ul plus half the bottom, the left mark
                    // is ll plus half the left side, and the right mark is lr plus half the left
                    // side.
                    Vector2D lr2ll = ((Vector2D)lr - (Vector2D)ll) * 0.5f;
                    Vector2D ul2ll = ((Vector2D)ul - (Vector2D)ll) * 0.5f;
                    if (editingBaseMark == null)
                        editingBaseMark = GetEditingMark((Vector2D)ll+lr2ll, aScaleTrans);
                    editingBaseMark.Location = ((Vector2D)ll + lr2ll);
                    editingBaseMark.Name = "baseMark";
                    if (editingTopMark == null)
                        editingTopMark = GetEditingMark((Vector2D)ul+lr2ll, aScaleTrans);
                    editingTopMark.Location = ((Vector2D)ul + lr2ll);
                    editingTopMark.Name = "topMark";
                    editingLeftMark = GetEditingMark((Vector2D)ll+ul2ll, aScaleTrans);
                    editingLeftMark.Name = "leftMark";
                    editingLeftMark.ObjectPen = PenColorLeftEditMark;
                    editingRightMark = GetEditingMark((Vector2D)lr+ul2ll, aScaleTrans);
                    editingRightMark.Name = "rightMark";
                    // The list order (top, base, left, right) is what EditedMarkIndex indexes
                    // into.
                    EditingMarkers.Add(editingTopMark);
                    EditingMarkers.Add(editingBaseMark);
                    EditingMarkers.Add(editingLeftMark);
                    EditingMarkers.Add(editingRightMark);
                }
                DrawEditingOutline(aGraphics, Point.Empty,aScaleTrans);
            }
            else
            {
                EditingMarkers = null;
                PointF localLl = aScaleTrans.scalePointF(ll);
                PointF localLr = aScaleTrans.scalePointF(lr);
                PointF localUl = aScaleTrans.scalePointF(ul);
                PointF localUr = aScaleTrans.scalePointF(ur);
                var path = new System.Drawing.Drawing2D.GraphicsPath();
                path.AddLines(new PointF[] { localLl, localUl, localUr, localLr, localLl });
                aGraphics.DrawPath(ObjectPen, path);
                // The fill is painted after the outline, on top of it.
                if (fillBrush != null)
                    aGraphics.FillPath(fillBrush, path);
            }
            base.DrawObject(aGraphics, aScaleTrans);
        }

        /// <summary>
        /// The preview works in screen coordinates. With two clicks, those clicks act as ll and ul,
        /// and the pointer's distance from their line sets the width.
        /// </summary>
        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, Point point)
        {
            if (points.Count == 1)
            {
                graphic.DrawLine(InterActiveDrawingPen, points[0], point);
            }
            if (points.Count == 2)
            {
                Vector2D bottomSide = Vector2D.FromPointF(points[1])- Vector2D.FromPointF(points[0]);
                // Negating the angle gives localRight the form (−sin θ·d, cos θ·d), the same form
                // as the right vector in CalculatePoints, where θ is the first side's angle.
                float localRightAngle = -bottomSide.Angle;
                float theDistance = Geometry2D.DistanceToLine((Vector2D)points[0],
                    (Vector2D)points[1], (Vector2D)point);

                Vector2D localRight = new Vector2D(
                  (float)(Math.Sin(localRightAngle) * theDistance),
                  (float)(Math.Cos(localRightAngle) * theDistance));

                // This writes screen-space values into the lr and ur fields.
                // IsInteractiveDrawingFinished later rebuilds every corner through the Width
                // setter.
                lr = (PointF)((Vector2D)points[0] + localRight);
                ur = (PointF)((Vector2D)points[1]+localRight);
                DrawRectangle(graphic, InterActiveDrawingPen, points[0],points[1],ur,lr);
            }
        }
        /// <summary>
        /// After three clicks, converted to model coordinates: the first becomes the lower-left
        /// corner, the second sets height and angle, and the third click's distance from the line
        /// through the first two becomes the width.
        /// </summary>
        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            if (points.Count >= 3)
            {
                Location = aScaleTrans.invScalePointF(points[0]);
                Vector2D globalC = (Vector2D)aScaleTrans.invScalePointF(points[1]);
                Vector2D globalD = (Vector2D)aScaleTrans.invScalePointF(points[2]);
                Vector2D localUp = globalC - (Vector2D)location;
                // Height and angle go straight to the fields without a rebuild. The Width
                // assignment that follows calls CalculatePoints, so this order must stay.
                height = localUp.Magnitude;
                angle = localUp.Angle;
                Width = Geometry2D.DistanceToLine(Location, globalC, globalD);
                return true;
            }
            return false;
        }
        public override void InteractiveEditing(Graphics graphic, Point point, OverlayObjTransform aScaleTrans)
        {
            DrawEditingOutline(graphic, point, aScaleTrans);
        }

        /// <summary>
        /// Does nothing unless an editing outline was drawn since the last finish.
        /// </summary>
        public override void InteractiveEditingFinished(OverlayObjTransform aScaleTrans)
        {
            if (editCornerPoints != null)
            {
                Vector2D up = (Vector2D)editingTopMark.Location - (Vector2D)editingBaseMark.Location;
                Vector2D right = (Vector2D)editingRightMark.Location - (Vector2D)editingLeftMark.Location;
                editingHeight = up.Magnitude;
                editingAngle = up.Angle;
                editingWidth = right.Magnitude;
                // The location is rebuilt from the base mark by stepping half a width back along
                // the rotated (0, width) direction.
                Vector2D rightToo = new Vector2D(0, editingWidth / 2.0f);
                rightToo.Rotate(editingAngle);
                editingLocation = (Vector2D)editingBaseMark.Location - rightToo;
                location = editingLocation;
                width = editingWidth;
                height = editingHeight;
                angle = editingAngle;
                CalculatePoints();
                // Resetting editCornerPoints makes the next session re-read the marks. Clearing
                // the list makes DrawObject rebuild the marks from the new corners.
                editCornerPoints = null;
                EditingMarkers.Clear();
            }
        }
        /// <summary>
        /// The box is derived from all four stored corners.
        /// </summary>
        public override RectangleF GetBoudingBox()
        {
            RectangleF toRet = Geometry2D.GetMinSupport(new Vector2D[] { ll, lr, ul, ur });
            return toRet;
        }
    }
}
