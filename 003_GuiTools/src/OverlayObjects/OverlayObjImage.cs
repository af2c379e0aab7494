using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    /// <summary>
    /// Picture drawn over the image. Location and DestinationSize are in image coordinates; drawing
    /// maps them to screen through the transform passed in.
    /// </summary>
    public class OverlayObjImage :  OverlayObj
    {
        const string UPPER_LEFT = "UpperLeft";
        const string LOWER_RIGHT = "LowerRight";
        const string UPPER_RIGHT = "UpperRight";
        const string LOWER_LEFT = "LowerLeft";
        /// <summary>
        /// Identity 5x5 colour matrix, so a new image draws with its colours unchanged until Alpha
        /// is set.
        /// </summary>
        private static float[][] colorMatrixElements = {
                                        new float[] {1, 0, 0, 0, 0},
                                        new float[] {0, 1, 0, 0, 0},
                                        new float[] {0, 0, 1, 0, 0},
                                        new float[] {0, 0, 0, 1, 0},
                                        new float[] {0, 0, 0, 0, 1}};

        /// <summary>
        /// Each instance gets its own matrix, so setting Alpha on one image does not change
        /// another.
        /// </summary>
        private ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
        private Alignments alignment;
        private ImageAttributes imageAttr;
        private Bitmap theBitmap;
        private bool isScaled = true;
        private float gamma = 1;

        private SizeF destinationSize = SizeF.Empty;

        public enum Alignments
        {
            topLeft,
            centred
        }


        //----------------
        // Constructors
        //----------------			

        public OverlayObjImage()
        {
            isEditable = true;
            imageAttr = new ImageAttributes();
            // Attributes are set up at once so the matrix path in DrawObject is taken from the
            // start.
            imageAttr.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
        }

        //----------------
        // Properties
        //----------------								
        public Bitmap TheBitmap
        {
            get { return theBitmap; }
            set
            {
                theBitmap = value;
                //if first time assume destinationSize is the same
                if (destinationSize.IsEmpty)
                {
                    // Only the first bitmap assigned sets the size. Later bitmaps keep the earlier
                    // DestinationSize, so a 100x50 image swapped for a 200x200 one still draws at
                    // 100x50.
                    destinationSize = theBitmap.Size;

                }
            }
        }



        public SizeF DestinationSize
        {
            get { return destinationSize; }
            set { destinationSize = value; }
        }

        /// <summary>
        /// Sets attributes determining how image will be drawn
        /// </summary>
        [XmlIgnore]
        public ImageAttributes ImageAttr
        {
            get { return imageAttr; }
            set { imageAttr = value; }
        }
        /// <summary>
        /// Sets the alpha value (transparency) when the image is drawn, must be between 0 (transparent) and 1 (opaque).
        /// </summary>
        public float Alpha
        {
            get { return colorMatrix.Matrix33; }
            set
            {
                colorMatrix.Matrix33 = value;
                // The matrix is copied into the attributes only when SetColorMatrix is called, so
                // changing Matrix33 alone would have no effect on drawing.
                imageAttr.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            }
        }

        /// <summary>
        /// Sets the image gamma when the image is drawn, must be > 0.
        /// </summary>
        public float Gamma
        {
            get { return gamma; }
            set
            {
                gamma = value;
                // Gamma goes straight into the attributes. Replacing ImageAttr afterwards drops
                // both gamma and alpha.
                imageAttr.SetGamma(gamma, ColorAdjustType.Bitmap);
            }
        }
        /// <summary>
        /// Indicator of whether image will be drawn scaled to the transform passed in the draw method.
        /// </summary>
        public bool IsScaled
        {
            get { return isScaled; }
            set { isScaled = value; }
        }

        /// <summary>
        /// Alignment of object
        /// </summary>
        public Alignments Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }
        //--------------
        // Methods

        /// <summary>
        /// Method that will draw object using the passed graphic and transform.
        /// </summary>
        /// <param name="aGraphics"></param>
        /// <param name="aScaleTrans"></param>
        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            RectangleF destinationRect;
            //Decide on scaled or unscaled.
            SizeF bitmapSize;
            if (isScaled)
            {
                // With scale 2, a 100x50 destination becomes 200x100 on screen. When unscaled it
                // keeps its size at any zoom and only its position follows the transform.
                bitmapSize = aScaleTrans.scaleSizeF(destinationSize);
            }
            else
            {
                bitmapSize = destinationSize;
            }
            switch (alignment)
            {
                case Alignments.topLeft:
                    destinationRect = new RectangleF(aScaleTrans.scalePointF(location), bitmapSize);
                    break;
                case Alignments.centred:
                    // Moves the scaled location back by half the on-screen size, so the location
                    // marks the centre. For example, location (300,200) with size 200x100 gives a
                    // top-left of (200,150).
                    destinationRect =
                    new RectangleF(
                        PointF.Subtract(aScaleTrans.scalePointF(location), new SizeF(bitmapSize.Width / 2, bitmapSize.Height / 2)),
                        bitmapSize);
                    break;
                default:
                    //just draw at top left
                    destinationRect = new RectangleF(aScaleTrans.scalePointF(location), bitmapSize);
                    break;
            }

            //Draw
            if (imageAttr == null)
            {
                //Just draw normally with the size and transparency given.
                aGraphics.DrawImage(theBitmap, destinationRect);
            }
            else
            {
                // DrawImage takes a parallelogram given as upper-left, upper-right and lower-left
                // points. This is the overload that accepts the ImageAttributes.
                PointF[] points = {destinationRect.Location, 
					   new PointF(destinationRect.X + destinationRect.Width,
						   destinationRect.Y),
					   new PointF(destinationRect.X,
						   destinationRect.Y + destinationRect.Height)};
                aGraphics.DrawImage(theBitmap, points, new RectangleF(new PointF(0, 0), theBitmap.Size), GraphicsUnit.Pixel, imageAttr);
            }

            if (isEditing)
            {
                // Markers are built only once per editing session and kept afterwards, so moving
                // them while dragging does not rebuild them from the old geometry.
                if (EditingMarkers == null || EditingMarkers.Count == 0)
                {
                    EditingMarkers = new List<OverlayObj>();

                    // The markers sit on the drawn corners, taken back into image coordinates.
                    OverlayObj newMarker = OverlayObj.GetEditingMark(aScaleTrans.invScalePointF(destinationRect.Location), aScaleTrans);
                    newMarker.Name = UPPER_LEFT;
                    EditingMarkers.Add(newMarker);

                    newMarker = OverlayObj.GetEditingMark(aScaleTrans.invScalePointF(new PointF(destinationRect.Right, destinationRect.Bottom)), aScaleTrans);
                    newMarker.Name = LOWER_RIGHT;
                    EditingMarkers.Add(newMarker);
                }
            }
            else
            {
                // Dropping the markers ends the session, and the next edit rebuilds them from the
                // current geometry.
                EditingMarkers = null;
            }
            base.DrawObject(aGraphics, aScaleTrans);
        }

        public override void InteractiveEditing(Graphics graphic, Point point, OverlayObjTransform aScaleTrans)
        {
            //Need to override for case of re-sizing the bitmap
            //Otherwise the default behaviour handels the snap back of markers and scaleing points
            if (EditedMarkIndex >= 0 && EditedMarkIndex < EditingMarkers.Count)
            {
                //Get base transformed point
                PointF baseTransformedPoint = aScaleTrans.invScalePointF(point);
                EditingMarkers[EditedMarkIndex].Location = baseTransformedPoint;
                // The corners are worked in image coordinates, where an unscaled image covers its
                // size divided by the scale and a centred one starts half that size before the
                // location.
                SizeF imageSize = isScaled ? destinationSize : aScaleTrans.invScaleSizeF(destinationSize);
                PointF upperLeft = (alignment == Alignments.centred) ? PointF.Subtract(location, new SizeF(imageSize.Width / 2, imageSize.Height / 2)) : location;
                // Markers are told apart by the Name given to them when they were created.
                switch (EditingMarkers[EditedMarkIndex].Name)
                {
                    // Dragging the top-left corner keeps the bottom-right edge fixed. Size shrinks
                    // by the distance moved: with the corner at (10,10), size 100x50 and a drag to
                    // (20,15), the new size is 90x45. The corner is updated after the size because
                    // the size uses the old corner.
                    case UPPER_LEFT:
                        //resize Destination
                        imageSize = new SizeF(imageSize.Width - (baseTransformedPoint.X - upperLeft.X),
                            imageSize.Height - (baseTransformedPoint.Y - upperLeft.Y));
                        upperLeft = baseTransformedPoint;
                        break;
                    case LOWER_RIGHT:
                        //resize Destination
                        imageSize = new SizeF(baseTransformedPoint.X - upperLeft.X, baseTransformedPoint.Y - upperLeft.Y);
                        break;
                    default:
                        break;
                }
                destinationSize = isScaled ? imageSize : aScaleTrans.scaleSizeF(imageSize);
                Location = (alignment == Alignments.centred) ? PointF.Add(upperLeft, new SizeF(imageSize.Width / 2, imageSize.Height / 2)) : upperLeft;


            }

            base.InteractiveEditing(graphic, point, aScaleTrans);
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
