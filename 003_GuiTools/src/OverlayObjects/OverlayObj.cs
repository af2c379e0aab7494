/*
 * Abstract base for shapes drawn over an image. It holds the shared location, pen, flags for
 * selection, editing, moving and deletion, and the small square markers drawn at the location and
 * at edit handles. DrawObject rebuilds the location marker from Location each time, and
 * IsOnOverlayObject hit-tests that marker, so a hit on the marker needs at least one draw first.
 * The Pen is ignored by XML serialization and is saved and restored through a PenInfo with color
 * and width only.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using ElbeRen.Geometry;
using System.Xml.Serialization;
using Interfaces;

namespace GuiTools.OverlayObjects
{
    [Serializable]
    public abstract class OverlayObj : IOverlayObj
    {
        public enum EditingTypes
        {
            /// <summary>
            /// Press on overlay object to grab, drag, and drop, as you would expect
            /// </summary>
            StandardDragAndDrop,

            /// <summary>
            /// Release to select over overlay object.  Subsequent motion will move overlay object.
            /// Click a third time to deselect overlay object.
            /// </summary>
            ClickToLiftAndClickToDrop
        }

        /// <summary>
        /// Radius in pixels for the fallback hit test around location, used when neither marker is
        /// hit and the object is not editing.
        /// </summary>
        protected int DetectionDistance = 10;
        /// <summary>
        /// Set by IsOnOverlayObject to the index of the editing marker that was hit.
        /// </summary>
        protected int EditedMarkIndex = 0;
        protected bool isEditing = false;
        protected bool isSelectable = false;
        protected OverlayObj.EditingTypes editingType = EditingTypes.StandardDragAndDrop;
        protected List<OverlayObj> EditingMarkers = new List<OverlayObj>();
        protected bool isEditable = true;
        protected bool isMoveable = true;
        protected bool isDeletable = true;
        private object tag;
        protected bool neverShowMarker = false;

        private Pen objectPen = new Pen(System.Drawing.Color.Red);

        protected PointF location;
        private bool overlayOn = true;

        /// <summary>
        /// Built anew on every DrawObject call while the object is selectable, and read by
        /// IsOnOverlayObject.
        /// </summary>
        protected OverlayObj locationMark;

        protected static readonly SizeF MarkerOffset = new SizeF(5, 5);
        protected static readonly SizeF MarkerSize = new SizeF(10, 10);
        /// <summary>
        /// A float copy of the 10-pixel marker edge in MarkerSize.
        /// </summary>
        protected const float markerSizeF = 10F;

        protected string name;

        protected OverlayObj()
        {
        }

        public abstract void InteractiveDrawing(Graphics graphic, List<PointF> points, Point point);

        public abstract bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans);

        [XmlIgnore]
        public OverlayObj.EditingTypes EditingType
        {
            get
            {
                return editingType;
            }
            set
            {
                editingType = value;
            }
        }

        public bool IsSelectable
        {
            get
            {
                return isSelectable;
            }
            set
            {
                isSelectable = value;
            }
        }

        public bool IsDeletable
        {
            get
            {
                return isDeletable;
            }
            set
            {
                isDeletable = value;
            }
        }

       
       
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public bool IsMoveable
        {
            get
            {
                return isMoveable;
            }
            set
            {
                isMoveable = value;
            }
        }

        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                isEditable = value;
            }
        }

        public virtual bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                isEditing = value;
            }
        }

        public bool NeverShowMarker
        {
            get
            {
                return neverShowMarker;
            }
            set
            {
                neverShowMarker = value;
            }
        }

        [XmlIgnore]
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        [XmlIgnore]
        public Pen ObjectPen
        {
            set
            {
                objectPen = value;
            }
            get
            {
                return objectPen;
            }
        }

        /// <summary>
        /// Needed for serialization
        /// </summary>
        [XmlElement(Type = typeof(PenInfo))]
        public PenInfo ObjectPenInfo
        {
            get
            {
                PenInfo aPenInfo = new PenInfo(this.objectPen);

                return aPenInfo;
            }
            set
            {
                objectPen = value.GetPen();
            }
        }

        public bool OverlayOn
        {
            set
            {
                overlayOn = value;
            }
            get
            {
                return overlayOn;
            }
        }

        public virtual PointF Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        /// <summary>
        /// Returns a non-editable 10×10 square centred on position; aScaleTrans is not used here.
        /// </summary>
        protected static OverlayObj GetEditingMark(PointF position, OverlayObjTransform aScaleTrans)
        {
            return new OverlayObjRectangleFixedSize()
            {
                Alignment = OverlayObjRectangleFixedSize.Alignments.centred,
                TheRectangle = new RectangleF(position, MarkerSize),
                overlayOn = true,
                IsEditable = false
            };
        }

        /// <summary>
        /// Maps position and the 5×5 offset back through the inverse scale, but keeps the 10×10
        /// size unscaled.
        /// </summary>
        protected static OverlayObj GetEditingMarkUnScaled(PointF position, OverlayObjTransform aScaleTrans)
        {
            PointF usePosition = aScaleTrans.invScalePointF(position);
            SizeF useMarkerOffSet = aScaleTrans.invScaleSizeF(MarkerOffset);
            SizeF useMarkerSize = MarkerSize;

            return new OverlayObjRectangleFixedSize()
            {
                TheRectangle = new RectangleF(PointF.Subtract(usePosition, useMarkerOffSet), useMarkerSize)
            };
        }

        public virtual void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            // NeverShowMarker hides both the location marker and the editing markers, while
            // subclasses still draw their own shape.
            if (!neverShowMarker)
            {
                if (isSelectable)
                {
                    locationMark = GetEditingMark(Location, aScaleTrans);
                    locationMark.DrawObject(aGraphics, aScaleTrans);
                }

                if (isEditing)
                {
                    if (EditingMarkers != null)
                    {
                        foreach (OverlayObj oo in EditingMarkers)
                        {
                            oo.DrawObject(aGraphics, aScaleTrans);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Distance in pixels to check for when doing "Point In Viscinity Testing" e.g. if a point is in Ellipse, Circle, Rectangle etc.
        /// 1 pixel is a little onerous.
        /// </summary>
        public virtual bool IsOnOverlayObject(PointF aPointF, OverlayObjTransform aScaleTrans)
        {
            // The location marker is tested first, so a hit on it wins over editing markers.
            if (isSelectable && locationMark != null)
            {
                if (locationMark.IsOnOverlayObject(aPointF, aScaleTrans))
                {
                    return true;
                }
            }

            // While editing, only the editing markers decide the result: a miss returns false and
            // the proximity test on location is skipped.
            if (isEditing && EditingMarkers != null)
            {
                for (int i = 0; i < EditingMarkers.Count; i++)
                {
                    OverlayObj aEditingMarker = EditingMarkers[i];

                    if (aEditingMarker.IsOnOverlayObject(aPointF, aScaleTrans))
                    {
                        EditedMarkIndex = i;
                        return true;
                    }
                }

                return false;
            }

            // Otherwise the object counts as hit when the point is within DetectionDistance of
            // location, which defaults to 10.
            if (Geometry2D.IsCloserThan(aPointF, location, DetectionDistance))
            {
                return true;
            }

            return false;
        }

        public virtual void InteractiveEditing(Graphics graphic, Point point, OverlayObjTransform aScaleTrans)
        {

        }

 
        public static void OverlaySomeObjects(Bitmap aBitmap, OverlayObj[] overlayObjs)
        {
            // Nearest-neighbour interpolation avoids blurring when drawing onto the bitmap.
            Graphics aGraphics = Graphics.FromImage(aBitmap);
            aGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

            for (int i = 0; i < overlayObjs.Length; i++)
            {
                OverlayObj aOverlayObj = overlayObjs[i];
                // Each object is drawn with a new default transform, in array order, so later
                // objects cover earlier ones.
                aOverlayObj.DrawObject(aGraphics, new OverlayObjTransform());
            }            
        }


        public virtual void InteractiveEditingFinished(OverlayObjTransform aScaleTrans)
        {
        }

        /// <summary>
        /// The default box is a zero-size rectangle at location.
        /// </summary>
        public virtual RectangleF GetBoudingBox()
        {
            return new RectangleF(this.location, SizeF.Empty);
        }
    }

  
}
