/*
 * Builds small synthetic grayscale images with known shapes, runs them through BlobImage, and
 * checks blob counts, pixel counts, bounding boxes, centroids, ellipse and angled-box measures
 * against values worked out by hand. The shared ThreeBlobs image feeds the area, removal and XML
 * tests, so changing it changes several expected numbers at once. Measures beyond area and box are
 * only read after CalculateBlobProperties has been called on the BlobImage. The XML test writes a
 * uniquely named temporary file and deletes it in a finally block, so a failed assertion still
 * leaves no file behind.
 */
using System.Drawing;
using System.IO;
using ElbeRen.Geometry;
using ImageProcessing;
using Xunit;

namespace Enterprise.Tests.Part004
{
    public class BlobTests
    {
        /// <summary>Three separate blobs: 6x4 (24 px), 3x3 (9 px) and a single pixel.</summary>
        private static Bitmap ThreeBlobs()
        {
            // Pixels meeting either rectangle test or the single-point test get 255 and the rest
            // 0; the three shapes are far apart, so none touch, even diagonally.
            return TestImages.Gray(30, 20, (x, y) =>
                (x >= 2 && x < 8 && y >= 3 && y < 7) || (x >= 20 && x < 23 && y >= 10 && y < 13) || (x == 15 && y == 17)
                    ? (byte)255 : (byte)0);
        }

        [Fact]
        public void BlobImageFindsBlobsWithAreaAndCentroid()
        {
            BlobImage blobImage = new BlobImage(ThreeBlobs());
            Assert.Equal(3, blobImage.Blobs.Count);

            // The 6x4 block covers x 2..7 and y 3..6, so the largest blob is expected to have 24
            // pixels and the box (2, 3, 6, 4).
            Blob largest = blobImage.GetLargestBlob();
            Assert.Equal(24, largest.PixelCount);
            Assert.Equal(new Rectangle(2, 3, 6, 4), largest.BoundingBox);

            // Only CentroidX is requested, yet CentroidY is read below as well, so the test
            // expects both to be filled by this one call. The centroid of x 2..7 is (2 + 7) / 2 =
            // 4.5, and that of y 3..6 is (3 + 6) / 2 = 4.5.
            blobImage.CalculateBlobProperties(Blob.BlobProperties.CentroidX);
            Assert.Equal(4.5, largest.GetBlobProperty(Blob.BlobProperties.CentroidX), 6);
            Assert.Equal(4.5, largest.GetBlobProperty(Blob.BlobProperties.CentroidY), 6);
            // The 3x3 square covers x 20..22 and y 10..12, so its centroid is (21, 11).
            Blob square = blobImage.Blobs.Find(b => b.PixelCount == 9);
            Assert.Equal(21.0, square.GetBlobProperty(Blob.BlobProperties.CentroidX), 6);
            Assert.Equal(11.0, square.GetBlobProperty(Blob.BlobProperties.CentroidY), 6);
        }

        [Fact]
        public void DiagonalNeighboursBelongToOneBlob()
        {
            // The ten pixels on x == y touch only at their corners, so a single 10-pixel blob
            // means corner neighbours count as connected.
            Bitmap diagonal = TestImages.Gray(10, 10, (x, y) => x == y ? (byte)255 : (byte)0);
            BlobImage blobImage = new BlobImage(diagonal, null);
            Assert.Single(blobImage.Blobs);
            Assert.Equal(10, blobImage.Blobs[0].PixelCount);
        }

        [Fact]
        public void RemovingBlobsBySizeClearsTheirPixels()
        {
            BlobImage blobImage = new BlobImage(ThreeBlobs());
            // Only the single pixel at (15, 17) is under 5 pixels, so the 24- and 9-pixel blobs
            // remain. The removed pixel must also be cleared in BlobsImage, not just dropped from
            // the list.
            blobImage.RemoveSmallBlobs(5);
            Assert.Equal(2, blobImage.Blobs.Count);
            Assert.Equal(0, TestImages.Get(blobImage.BlobsImage, 15, 17));

            // Of 24 and 9, only the 24-pixel blob exceeds 10. That leaves the 3x3 square, and the
            // image holds exactly its 9 set pixels.
            blobImage.RemoveLargeBlobs(10);
            Assert.Single(blobImage.Blobs);
            Assert.Equal(9, blobImage.Blobs[0].PixelCount);
            Assert.Equal(9, TestImages.CountSet(blobImage.BlobsImage));
        }

        [Fact]
        public void FillAllBlobsFillsHolesButNotTheCornersOfTheBox()
        {
            // A hollow 10x10 square at (2, 2) and a ring of radius 3 to 6 around (25, 15).
            BlobImage blobImage = new BlobImage(TestImages.Gray(40, 30, (x, y) =>
                (x >= 2 && x < 12 && y >= 2 && y < 12 && (x == 2 || x == 11 || y == 2 || y == 11))
                || ((x - 25) * (x - 25) + (y - 15) * (y - 15) >= 9 && (x - 25) * (x - 25) + (y - 15) * (y - 15) <= 36)
                    ? (byte)255 : (byte)0));
            // Filling joins the square's 8x8 hole (64 pixels) to its 36-pixel outline, giving 100
            // pixels, and it sets the ring's centre (25, 15).
            blobImage.FillAllBlobs();
            Blob square = blobImage.Blobs.Find(b => b.BoundingBox.X == 2);
            Assert.Equal(100, TestImages.CountSet(square.BlobMask));
            Assert.Equal(255, TestImages.Get(blobImage.BlobsImage, 6, 6));
            Assert.Equal(255, TestImages.Get(blobImage.BlobsImage, 25, 15));
            // (19, 9) is the top-left corner of the ring's box, 6 left of and 6 above the centre.
            // There 36 + 36 = 72 exceeds 36, so the point lies outside the ring and filling must
            // leave it 0. The same corner is (0, 0) in that blob's mask.
            Assert.Equal(0, TestImages.Get(blobImage.BlobsImage, 19, 9));
            Assert.Equal(0, TestImages.Get(blobImage.Blobs.Find(b => b.BoundingBox.X == 19).BlobMask, 0, 0));
        }

        [Fact]
        public void EllipseOfAnElongatedBlobIsLongAndHorizontal()
        {
            // A 20x3 bar at x 5..24 and y 8..10: the major axis must exceed three times the minor,
            // and a horizontal bar's orientation must be 0 degrees.
            BlobImage blobImage = new BlobImage(TestImages.Square(40, 20, new Rectangle(5, 8, 20, 3)));
            blobImage.CalculateBlobProperties(Blob.BlobProperties.AngleBoundBoxWidth);
            Blob b = blobImage.Blobs[0];
            Assert.True(b.GetBlobProperty(Blob.BlobProperties.EllipseMajorAxisLength) > 3 * b.GetBlobProperty(Blob.BlobProperties.EllipseMinorAxisLength));
            Assert.Equal(0.0, b.GetBlobProperty(Blob.BlobProperties.EllipseOrientation), 3);
            // The angled box lies along the ellipse: its height is the long side.
            Assert.InRange(b.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxHeight), 19, 21);
            Assert.InRange(b.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxWidth), 2, 3);

            // A bar rising to the right on screen (y falling) lies at +45 degrees.
            BlobImage diagonal = new BlobImage(TestImages.Gray(40, 40, (x, y) => x >= 5 && x < 30 && System.Math.Abs((39 - y) - x) <= 1 ? (byte)255 : (byte)0));
            // The bar holds pixels within 1 of the line x = 39 - y for x 5..29, so it is about 25
            // pixels long and narrow across. Its angled box must be more than three times as high
            // as it is wide.
            diagonal.CalculateBlobProperties(Blob.BlobProperties.AngleBoundBoxHeight);
            Blob d = diagonal.Blobs[0];
            Assert.InRange(d.GetBlobProperty(Blob.BlobProperties.EllipseOrientation), 44, 46);
            Assert.True(d.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxHeight) > 3 * d.GetBlobProperty(Blob.BlobProperties.AngleBoundBoxWidth));
        }

        [Fact]
        public void FrameBlobListSavesAndLoadsXml()
        {
            BlobImage blobImage = new BlobImage(ThreeBlobs());
            blobImage.CalculateBlobProperties(Blob.BlobProperties.CentroidX);
            // The stats are taken after the centroid call, so the saved records carry the centroid
            // checked after loading.
            BlobStats[] stats = blobImage.Blobs.ConvertAll(b => new BlobStats(b)).ToArray();

            FrameBlobList list = new FrameBlobList();
            // The first frame stores all three stats and the second only stats[1], each with its
            // own file name, path and time.
            list.AddRange(stats, new LordaTec.jpgImage { FileName = "a.jpg", FullPath = "/x/a.jpg", TimeMilli = 1234 });
            list.AddRange(new[] { stats[1] }, new LordaTec.jpgImage { FileName = "b.jpg", FullPath = "/x/b.jpg", TimeMilli = 1300 });
            // A GUID in the name keeps repeated or parallel runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "frameBlobList_" + System.Guid.NewGuid() + ".xml");
            try
            {
                list.saveList(file);
                // The path constructor reads back the file that saveList wrote, so the checks
                // below cover a full round trip.
                FrameBlobList loaded = new FrameBlobList(file);
                Assert.Equal(2, loaded.frameBlobList.Count);
                Assert.Equal(1234, loaded.frameBlobList[0].ImageInfo.TimeMilli);
                Assert.Equal("b.jpg", loaded.frameBlobList[1].ImageInfo.FileName);
                Assert.Equal(3, loaded.frameBlobList[0].blobStatsList.Count);
                // The first record of the first frame is expected to be the 24-pixel blob with
                // centroid (4.5, 4.5).
                BlobStats first = loaded.frameBlobList[0].blobStatsList[0];
                Assert.Equal(24, first.Area);
                Assert.Equal(new PointF(4.5f, 4.5f), first.Centroid);
                // Blob numbers run on across frames.
                Assert.Equal(3ul, loaded.frameBlobList[1].blobStatsList[0].BlobNumber);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetMaskCoversPolygonsAwayFromTheOrigin()
        {
            // A 10x10 square at (20, 30): the mask's support starts at (19, 29).
            Vector2D[] square = { new Vector2D(20, 30), new Vector2D(30, 30), new Vector2D(30, 40), new Vector2D(20, 40) };
            // The square spans x 20..30 and y 30..40, and the expected box starts one pixel above
            // and to the left, at (19, 29). Mask (6, 6) is therefore image (25, 35), inside the
            // square, and mask (0, 0) is image (19, 29), outside it.
            Blob single = Blob.GetMask(square);
            Assert.Equal(new Point(19, 29), single.BoundingBox.Location);
            Assert.Equal(255, TestImages.Get(single.BlobMask, 6, 6));
            Assert.Equal(0, TestImages.Get(single.BlobMask, 0, 0));

            // The list overload given the same single polygon is expected to mark the same inside
            // pixel.
            Blob union = Blob.GetMask(new System.Collections.Generic.List<Vector2D[]> { square });
            Assert.Equal(255, TestImages.Get(union.BlobMask, 6, 6));
        }
    }
}
