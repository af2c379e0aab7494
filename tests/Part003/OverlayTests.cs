/*
 * Checks how overlay objects are saved, built from image analysis results and handled under zoom.
 * One test saves a mixed overlay list to XML and reads back only the polygons. Others make a
 * 60-by-60 binary image holding one blob, compute its properties and compare the ellipse and
 * angled bounding-box overlays built from them. One maps a Radon point to a line on the source
 * image, and the last two hit-test and resize objects at a zoom of 2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ElbeRen.Geometry;
using GuiTools.Menu;
using GuiTools.OverlayObjects;
using ImageProcessing;
using ImageProcessing.Radon;
using Interfaces;
using Xunit;

namespace Enterprise.Tests.Part003
{
    public class OverlayTests
    {
        [Fact]
        public void SavedOverlayPolygonsLoadBackFromXml()
        {
            // The pen colour, pen width and fill colour are set so the test can check that styling
            // survives the XML round trip.
            var polygon = new OverlayObjPolygon
            {
                PathPoints = new[] { new PointF(1, 2), new PointF(10, 2), new PointF(10, 8.5f), new PointF(1, 8.5f) },
                ObjectPen = new Pen(Color.Red, 3),
                FillBrush = new SolidBrush(Color.Blue)
            };
            // The line is included to check that the saver writes polygons only.
            var list = new List<IOverlayObj> { new OverlayObjLine { StartPoint = new PointF(0, 0), EndPoint = new PointF(5, 5) }, polygon };
            // GetTempFileName creates the file; the finally below removes it.
            string file = Path.GetTempFileName();
            try
            {
                CommenMenus.SaveOverlayPolygonToFile(list, file);

                // The file is read back as a plain List<OverlayObjPolygon>, so the saved format
                // must be exactly what that serializer reads.
                List<OverlayObjPolygon> loaded;
                using (var reader = new StreamReader(file))
                    loaded = (List<OverlayObjPolygon>)new XmlSerializer(typeof(List<OverlayObjPolygon>)).Deserialize(reader);

                OverlayObjPolygon back = Assert.Single(loaded);
                Assert.Equal(polygon.PathPoints, back.PathPoints);
                // The expected Location is (1, 2), which is both the first path point and the
                // upper-left corner.
                Assert.Equal(new PointF(1, 2), back.Location);
                // Colours are compared by ARGB value because Color equality also compares whether
                // a colour is named. Color.Red is named, and a deserialized colour may not be.
                Assert.Equal(Color.Red.ToArgb(), back.ObjectPen.Color.ToArgb());
                Assert.Equal(3f, back.ObjectPen.Width);
                Assert.Equal(Color.Blue.ToArgb(), ((SolidBrush)back.FillBrush).Color.ToArgb());
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Builds a 60-by-60 8-bit grayscale image that is white wherever isSet holds, finds its
        /// blobs and returns the only one. Single throws if the pattern splits into several blobs.
        /// </summary>
        private static Blob BarBlob(Func<int, int, bool> isSet)
        {
            const int width = 60, height = 60;
            Bitmap image = ImageHelper.CreateGrayscaleImage(width, height);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // Pixels are written at Stride offsets, since a locked row can be padded past its
            // width; the padding bytes stay zero.
            var bytes = new byte[data.Stride * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bytes[y * data.Stride + x] = isSet(x, y) ? (byte)255 : (byte)0;
            // One copy writes the whole buffer, padding included, into the locked bits before they
            // are unlocked.
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            image.UnlockBits(data);
            var blobImage = new BlobImage(image);
            // The properties are computed before the blob is taken. The tests read centroid,
            // ellipse and angled bounding-box values.
            blobImage.CalculateBlobProperties(Blob.BlobProperties.CentroidX);
            blobImage.CalculateBlobProperties(Blob.BlobProperties.EllipseMajorAxisLength);
            blobImage.CalculateBlobProperties(Blob.BlobProperties.AngleBoundBoxWidth);
            return blobImage.Blobs.Single();
        }

        [Fact]
        public void BlobBecomesEllipseAxesAndAngledBoundingBox()
        {
            // A 40-by-10 bar covering x 10 to 49 and y 20 to 29, so its long axis runs
            // horizontally.
            Blob blob = BarBlob((x, y) => x >= 10 && x < 50 && y >= 20 && y < 30);
            double cx = blob.GetBlobProperty(Blob.BlobProperties.CentroidX);
            double cy = blob.GetBlobProperty(Blob.BlobProperties.CentroidY);

            // The ellipse overlay holds the major axis line, the minor axis line and a circle, in
            // that order.
            List<IOverlayObj> ellipse = ConvertToOverlayObjs.GetEllipseOverlay(blob);
            Assert.Equal(3, ellipse.Count);
            var major = (OverlayObjLine)ellipse[0];
            var minor = (OverlayObjLine)ellipse[1];
            double majorLength = Distance(major.StartPoint, major.EndPoint);
            double minorLength = Distance(minor.StartPoint, minor.EndPoint);
            // A precision of 2 means the lengths must agree after rounding to two decimals.
            Assert.Equal(blob.GetBlobProperty(Blob.BlobProperties.EllipseMajorAxisLength), majorLength, 2);
            Assert.Equal(blob.GetBlobProperty(Blob.BlobProperties.EllipseMinorAxisLength), minorLength, 2);
            // the long side of a wide bar is horizontal, the short one vertical
            Assert.Equal(0, major.StartPoint.Y - major.EndPoint.Y, 3);
            Assert.Equal(0, minor.StartPoint.X - minor.EndPoint.X, 3);
            // both axes cross at the centroid, where the circle is
            Assert.Equal(cx, (major.StartPoint.X + major.EndPoint.X) / 2, 2);
            Assert.Equal(cy, (minor.StartPoint.Y + minor.EndPoint.Y) / 2, 2);
            // Only the centre of the circle's box is checked, and it must sit at the centroid to
            // one decimal.
            RectangleF circleBox = ((OverlayObj)ellipse[2]).GetBoudingBox();
            Assert.Equal(cx, circleBox.X + circleBox.Width / 2, 1);
            Assert.Equal(cy, circleBox.Y + circleBox.Height / 2, 1);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AngledBoundingBoxOverlayCoversTheBlobsBox(bool diagonal)
        {
            // The diagonal blob is a band five pixels wide along y = 55 - x for x 10 to 44, a bar
            // at 45 degrees. The other blob is the same wide bar as in the test above.
            Blob blob = diagonal
                ? BarBlob((x, y) => x >= 10 && x < 45 && Math.Abs((55 - y) - x) <= 2)
                : BarBlob((x, y) => x >= 10 && x < 50 && y >= 20 && y < 30);
            // The blob's four angled-box corners, in the order upper left, upper right, lower
            // right, lower left.
            var corners = new[]
            {
                new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperLeftX), (float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperLeftY)),
                new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperRightX), (float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxUpperRightY)),
                new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerRightX), (float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerRightY)),
                new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerLeftX), (float)blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxLowerLeftY)),
            };

            var box = (OverlayObjAngledRectangle)ConvertToOverlayObjs.GetAngledBoundingBoxOverlay(blob);

            // The overlay's axis-aligned box must match, edge by edge, the rectangle GetMinSupport
            // gives for these corners.
            RectangleF expected = Geometry2D.GetMinSupport(corners);
            RectangleF actual = box.GetBoudingBox();
            Assert.Equal(expected.Left, actual.Left, 2);
            Assert.Equal(expected.Top, actual.Top, 2);
            Assert.Equal(expected.Right, actual.Right, 2);
            Assert.Equal(expected.Bottom, actual.Bottom, 2);
            // Comparing areas (width times height) also checks the overlay's side lengths, not
            // only its outer extent.
            Assert.Equal(blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxWidth) * blob.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxHeight),
                box.Width * box.Height, 1);
        }

        [Fact]
        public void RadonPointBecomesLineAcrossTheSourceImage()
        {
            var radonMap = new RadonMap(180, 101, 0, 1, 180);
            var source = new Bitmap(200, 100);

            // angle 0, offset 0.5: a vertical line half a pixel left of the centre
            List<IOverlayObj> overlays = ConvertToOverlayObjs.GetSourceImageOverlayLine(radonMap, source, new Vector2D(0, 50));
            // The first overlay is the line and the second is a circle.
            var line = (OverlayObjLine)overlays[0];
            Assert.IsType<OverlayObjCircle>(overlays[1]);
            // The line is vertical at x 99.5 and spans the source image's height of 100.
            Assert.Equal(99.5f, line.StartPoint.X, 3);
            Assert.Equal(99.5f, line.EndPoint.X, 3);
            Assert.Equal(100f, Math.Abs(line.EndPoint.Y - line.StartPoint.Y), 3);

            // angle 45: the line leans by the full image height over its length
            line = (OverlayObjLine)ConvertToOverlayObjs.GetSourceImageOverlayLine(radonMap, source, new Vector2D(45, 50))[0];
            Assert.Equal(100f, Math.Abs(line.EndPoint.X - line.StartPoint.X), 2);
        }

        [Fact]
        public void UnscaledCircleIsHitWithinItsDrawnScreenRadius()
        {
            // Diameter 10 in screen pixels at a zoom of 2: the drawn circle covers 2.5 image
            // pixels around the centre.
            var circle = new OverlayObjCircle(new PointF(50, 50), 10f) { IsSelectable = true };
            // The radius is 5 screen pixels, which is 2.5 image units at scale 2. (52, 50) lies 2
            // from the centre and counts as a hit; (54, 50) lies 4 away and does not.
            var zoom = new OverlayObjTransform { Scale = 2 };
            Assert.True(circle.IsOnOverlayObject(new PointF(52, 50), zoom));
            Assert.False(circle.IsOnOverlayObject(new PointF(54, 50), zoom));
        }

        [Fact]
        public void CentredUnscaledImageIsResizedFromItsDrawnCorner()
        {
            // A 40x20 image centred on (50,50) and drawn unscaled at zoom 2 covers the image
            // points (40,45) to (60,55).
            var image = new OverlayObjImage { TheBitmap = new Bitmap(40, 20), Alignment = OverlayObjImage.Alignments.centred,
                IsScaled = false, Location = new PointF(50, 50), IsEditing = true };
            // At zoom 2 the drawn 40-by-20 pixel image spans 20 by 10 image units.
            var zoom = new OverlayObjTransform { Scale = 2 };
            using (var screen = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(screen))
            {
                // The image is drawn once before the hit test and the edit, which the test expects
                // to act on its drawn corners.
                image.DrawObject(g, zoom);
                // (60, 55) is the drawn lower-right corner.
                Assert.True(image.IsOnOverlayObject(new PointF(60, 55), zoom));
                // Dragging the lower-right corner to (70,60) keeps the upper-left one at (40,45).
                image.InteractiveEditing(g, Point.Round(zoom.scalePointF(new PointF(70, 60))), zoom);
            }
            // The new corners (40, 45) and (70, 60) span 30 by 15 image units, which is 60 by 30
            // screen pixels at zoom 2. That screen size is kept because the image is unscaled. The
            // centre moves to ((40 + 70) / 2, (45 + 60) / 2) = (55, 52.5).
            Assert.Equal(new SizeF(60, 30), image.DestinationSize);
            Assert.Equal(new PointF(55, 52.5f), image.Location);
        }

        /// <summary>
        /// Euclidean distance between two points, used to measure the lengths of the axis lines.
        /// </summary>
        private static double Distance(PointF a, PointF b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }
}
