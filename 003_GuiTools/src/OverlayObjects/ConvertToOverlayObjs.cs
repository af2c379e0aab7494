/*
 * Static helpers that turn image-analysis results into lists of overlay shapes to draw over an
 * image. Covered results are blob boxes and ellipses, pixel-count labels, Radon-map lines, line
 * segments, contours and SURF points. Most take the needed numbers from the input, turn them into
 * corner points, lengths and angles, and return new overlay objects; GetContourOverlays also sorts
 * the caller's contour list in place.
 */
using System;
using System.Drawing;
using ElbeRen.Geometry;
using ImageProcessing;
using ImageProcessing.Radon;
using System.Collections.Generic;
using Interfaces;

namespace GuiTools.OverlayObjects
{
    public class ConvertToOverlayObjs
    {

        /// <summary>
        /// The overlay is anchored at corner d, with Height and Angle taken from the edge d→a and
        /// Width from the edge d→c.
        /// </summary>
        public static OverlayObj GetAngledBoundingBoxOverlay(Blob aBlob)
        {
            OverlayObjAngledRectangle anAngledRectangle = new OverlayObjAngledRectangle();

            PointF a = new PointF((float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperLeftX),
                (float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperLeftY));

            PointF b = new PointF((float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperRightX),
                (float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperRightY));

            PointF c = new PointF((float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerRightX),
                (float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerRightY));

            PointF d = new PointF((float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerLeftX),
                (float)aBlob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerLeftY));


            PointF temp;
            // When d lies above a in Y, the corners are relabelled by 180° (a↔c, b↔d). For a true
            // rectangle this flips the height vector a−d so its Y part is never positive, which
            // keeps Angle on one side. The relabelled shape covers the same rectangle.
            if (d.Y < a.Y)
            {
                temp = d;
                d = b;
                b = temp;

                temp = c;
                c = a;
                a = temp;
            }

            anAngledRectangle.Location = d;
            Vector2D ext1vec = (Vector2D)a - (Vector2D)d; 
            anAngledRectangle.Height = ext1vec.Magnitude;
            anAngledRectangle.Angle = ext1vec.Angle;
            anAngledRectangle.Width = ((Vector2D)c - (Vector2D)d).Magnitude;
            
            return anAngledRectangle;
        }


        public static List<IOverlayObj> GetEllipseOverlay(Blob aBlob)
        {
            PointF centroid = new PointF((float)aBlob.GetBlobProperty(Blob.BlobProperties.CentroidX),
                (float)aBlob.GetBlobProperty(Blob.BlobProperties.CentroidY));

            // EllipseOrientation is in degrees; for example, 90 becomes π/2.
            double angleInRadians = aBlob.GetBlobProperty(Blob.BlobProperties.EllipseOrientation) / 180 * Math.PI;

            double ellipseMajor = aBlob.GetBlobProperty(Blob.BlobProperties.EllipseMajorAxisLength);
            double ellipseMinor = aBlob.GetBlobProperty(Blob.BlobProperties.EllipseMinorAxisLength);

            // The major axis runs along (cos θ, −sin θ) and the minor axis along (sin θ, cos θ),
            // which are perpendicular. With θ = 90°, major 20 and minor 6, the major endpoints are
            // centroid ± (0, −10) and the minor endpoints are centroid ± (3, 0).
            double majorX = Math.Cos(-angleInRadians) * ellipseMajor * 0.5;
            double majorY = Math.Sin(-angleInRadians) * ellipseMajor * 0.5;

            double minorX = Math.Sin(angleInRadians) * ellipseMinor * 0.5;
            double minorY = Math.Cos(angleInRadians) * ellipseMinor * 0.5;

            PointF majorPoint1 = new PointF((float)(centroid.X + majorX), (float)(centroid.Y + majorY));
            PointF majorPoint2 = new PointF((float)(centroid.X - majorX), (float)(centroid.Y - majorY));

            PointF minorPoint1 = new PointF((float)(centroid.X + minorX), (float)(centroid.Y + minorY));
            PointF minorPoint2 = new PointF((float)(centroid.X - minorX), (float)(centroid.Y - minorY));

            var majorLine = new OverlayObjLine() { StartPoint = majorPoint1, EndPoint = majorPoint2, ObjectPen = Pens.Blue };
            var minorLine = new OverlayObjLine() { StartPoint = minorPoint1, EndPoint = minorPoint2, ObjectPen = Pens.Blue };

            // The result is always three objects: the major line, the minor line, and a radius-4
            // circle at the centroid.
            var ellipsePoint = new OverlayObjCircle(centroid, 4, null);
            return new List<IOverlayObj>(){ majorLine, minorLine, ellipsePoint };
        }

        public static List<IOverlayObj> GetAngledBoundingBoxOverlays(List<Blob> aBlobs)
        {
            List<IOverlayObj> overlays = new List<IOverlayObj>();

            foreach (Blob blob in aBlobs)
            {
                overlays.Add(GetAngledBoundingBoxOverlay(blob));                                
            }

            return overlays;
        }

        public static List<IOverlayObj> GetEllipseOverlays(List<Blob> aBlobs)
        {
            List<IOverlayObj> overlays = new List<IOverlayObj>();

            foreach (Blob blob in aBlobs)
            {
                // Each blob adds three objects in the same order, so the result holds 3 × blob
                // count items.
                overlays.AddRange(GetEllipseOverlay(blob));                
            }

            return overlays;
        }

        /// <summary>
        /// Labels each blob with its pixel count, placed at the top-right corner of its bounding
        /// box.
        /// </summary>
        public static List<IOverlayObj> GetSizeLabels(Brush aTextBrush, Font aTextFont, List<Blob> aBlobs)
        {
            List<IOverlayObj> theLabelsIOverlayObj = new List<IOverlayObj>();

            foreach (Blob blob in aBlobs)
            {
                OverlayObjString oos = new OverlayObjString()
                {
                    Text = blob.PixelCount.ToString(),
                    Location = new PointF(blob.BoundingBox.Right, blob.BoundingBox.Top),
                    TextBrush = aTextBrush,
                    TextFont = aTextFont
                };

                theLabelsIOverlayObj.Add(oos);
            }

            return theLabelsIOverlayObj;
        }

        /// <summary>
        /// Same labels without a brush or font, so OverlayObjString keeps its defaults, returned as
        /// a list of OverlayObj.
        /// </summary>
        public static List<OverlayObj> GetSizeLabels(List<Blob> aBlobs)
        {
            List<OverlayObj> theLabelsIOverlayObj = new List<OverlayObj>();

            foreach (Blob blob in aBlobs)
            {
                OverlayObjString oos = new OverlayObjString()
                {
                    Text = blob.PixelCount.ToString(),
                    Location = new PointF(blob.BoundingBox.Right, blob.BoundingBox.Top)
                };
             

                theLabelsIOverlayObj.Add(oos);
            }

            return theLabelsIOverlayObj;
        }

        /// <summary>
        /// Same mapping as the blob overload, without the corner relabelling: anchor ll, height
        /// vector ul−ll and width |lr−ll|.
        /// </summary>
        public static OverlayObj GetAngledBoundingBoxOverlay(AngledRectangle anAngledRectangle)
        {           
            OverlayObjAngledRectangle anAngledRectangleOverly = new OverlayObjAngledRectangle();
            Vector2D _llvector = anAngledRectangle.ll;

            anAngledRectangleOverly.Location = _llvector;

            Vector2D llToUl = anAngledRectangle.ul - anAngledRectangle.ll;
            anAngledRectangleOverly.Height = llToUl.Magnitude;

            anAngledRectangleOverly.Angle = llToUl.Angle;
            anAngledRectangleOverly.Width = (anAngledRectangle.lr - anAngledRectangle.ll).Magnitude;

            return anAngledRectangleOverly;
        }


        public static List<IOverlayObj> GetSourceImageOverlayLine(RadonMap aRadonMap, Bitmap srcImage, Vector2D radonMapXY)
        {
            List<IOverlayObj> overlays = new List<IOverlayObj>();
            // X of the result is used as an angle in degrees and Y as a horizontal offset from the
            // image centre.
            Vector2D angleAndoffset = aRadonMap.XyToAngleAndOffset(radonMapXY);

            // The line spans the full image height from y = 0 to y = Height, tilted by the angle.
            // For a 200×100 image, angle 45° and offset 10, the centre is (90, 50), the deviation
            // is (−50, 50), and the line runs from (140, 0) to (40, 100).
            Vector2D center = new Vector2D((float)(srcImage.Width * 0.5 - angleAndoffset.Y), (float)(srcImage.Height * 0.5));
            Vector2D deviationFromCenter = new Vector2D((float)(-srcImage.Height * Math.Tan(angleAndoffset.X / 180 * Math.PI)),
                srcImage.Height) * 0.5;
            
            OverlayObj circleOverlayObj = new OverlayObjCircle(center, 10, null);            

            OverlayObjLine lineOverlayObj = new OverlayObjLine()
                {
                    StartPoint = (center - deviationFromCenter),
                    EndPoint = (center + deviationFromCenter)
                };

            overlays.Add(lineOverlayObj);
            overlays.Add(circleOverlayObj);

            return overlays;
        }

        public static List<IOverlayObj> GetOverlayObjects(LineSegement aLineSegement)
        {
            List<IOverlayObj> overlays = new List<IOverlayObj>();

            // The result holds a radius-5 circle at each end, followed by a blue line between
            // them.
            OverlayObj circleOverlayObj1 = new OverlayObjCircle(aLineSegement.start, 5, null);
            OverlayObj circleOverlayObj2 = new OverlayObjCircle(aLineSegement.end, 5, null);

            OverlayObj lineOverlayObj = new OverlayObjLine()
             {
                 StartPoint = aLineSegement.start,
                 EndPoint = aLineSegement.end,
                 ObjectPen = Pens.Blue
             };

            overlays.Add(circleOverlayObj1);
            overlays.Add(circleOverlayObj2);
            overlays.Add(lineOverlayObj);
            
            return overlays;
        }

        public static List<IOverlayObj> GetContourOverlays(ContourLines aContourLines)
        {
            // This sorts the caller's contour list in place, longest first, so the first max
            // entries are the longest ones.
            aContourLines.contours.Sort(Vector2D.CompareVector2DArrayByLengthLongestFirst);
            List<IOverlayObj> aIOverlayObjList = new List<IOverlayObj>();

            int max = Math.Min(ContourLines.MaxNumberOfOverlays, aContourLines.contours.Count);

            for (int i = 0; i < max; i++)
            {
                // Contours with fewer than two points are skipped, so the result can hold fewer
                // than max polygons.
                if (aContourLines.contours[i].Length > 1)
                {
                    aIOverlayObjList.Add(OverlayObjPolygon.FromPolygon(aContourLines.contours[i], true));
                }
            }

            return aIOverlayObjList;            
        }

        public static List<IOverlayObj> GetContourOverlays(ContourLines aContourLines, Pen aPen)
        {
            List<IOverlayObj> aIOverlayObjList = GetContourOverlays(aContourLines);

            // Each item is cast to OverlayObj to set the shared pen on every polygon.
            foreach (OverlayObj oo in aIOverlayObjList)
            {
                oo.ObjectPen = aPen;
            }

            return aIOverlayObjList;
        }


        
        public static List<IOverlayObj> GetOverlayObjts(ImageProcessing.SURF.SurfPoint aSurfPoint)
        {
            List<IOverlayObj> overlayObjs = new List<IOverlayObj>();
			// The circle radius is five times the scale, and the orientation line has half that
			// length. For scale 2, orientation 0 and point (10, 10), the line runs to (15, 10) and
			// the circle radius is 10.
			float lambda = aSurfPoint.scale * 5;
			float phi = aSurfPoint.orientation;
			int laplacian = aSurfPoint.laplacian;

			float sx = ( float ) ( lambda * Math.Cos( phi ) ) * 0.5f + aSurfPoint.x;
			float sy = ( float ) ( lambda * Math.Sin( phi ) ) * 0.5f + aSurfPoint.y;

            OverlayObjLine orientationArrow = new OverlayObjLine();
            orientationArrow.StartPoint = new PointF(aSurfPoint.x, aSurfPoint.y);
            orientationArrow.EndPoint = new PointF(sx,sy);
            orientationArrow.ObjectPen = System.Drawing.Pens.Green;

            overlayObjs.Add(orientationArrow);

            OverlayObjCircle aura = new OverlayObjCircle(new PointF(aSurfPoint.x, aSurfPoint.y), lambda, null);

            aura.Scaled = true;
            // A laplacian of zero or more gives a blue circle, and a negative one gives a red
            // circle.
            if (laplacian >= 0)
            {
                aura.ObjectPen = System.Drawing.Pens.Blue;
            }
            else
            {
                aura.ObjectPen = System.Drawing.Pens.Red;
            }

            overlayObjs.Add(aura);

            return overlayObjs;
        }

        public static List<IOverlayObj> GetOverlayObjts(ImageProcessing.SURF.SurfPointList aSurfPointList)
        {
            List<IOverlayObj> overlayObjs = new List<IOverlayObj>();

            // Each point adds its line, then its circle.
            foreach (ImageProcessing.SURF.SurfPoint sp in aSurfPointList.surfPoints)
            {
                overlayObjs.AddRange(GetOverlayObjts(sp));
            }

            return overlayObjs;
        }
    }
}
