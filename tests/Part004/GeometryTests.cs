/*
 * Checks geometric transforms on synthetic images with known answers: the Radon transform peak of
 * a drawn line, radial lens correction, a projective mapping set from four control points, point
 * pattern matching of a rotated and shifted point set, and the absolute and relative offset
 * filters. Each test works out the expected position by hand from the image it draws, then scans
 * or samples the output for it. The lens and projective filters are configured through properties
 * before Apply, while the offset filters are called directly with per-pixel Point tables indexed
 * [x, y].
 */
using System;
using System.Drawing;
using ElbeRen.Geometry;
using ImageProcessing;
using ImageProcessing.Displacement;
using ImageProcessing.PointPatternMatching;
using ImageProcessing.Radon;
using Xunit;

namespace Enterprise.Tests.Part004
{
    public class GeometryTests
    {
        [Fact]
        public void RadonTransformPeaksOnAMadeLine()
        {
            // A vertical line at x = 30 in a 40x40 image: angle 0, offset +10 from the centre.
            Bitmap line = TestImages.Gray(40, 40, (x, y) => x == 30 && y >= 5 && y < 35 ? (byte)255 : (byte)0);
            RadonMap map = new RadonTransform().Apply(line);
            uint[,] data = map.DataMap;
            // A plain scan for the largest cell gives the peak's angle row and offset column; on a
            // tie the first cell found wins.
            int bestAngle = 0, bestOffset = 0;
            for (int a = 0; a < data.GetLength(0); a++)
                for (int r = 0; r < data.GetLength(1); r++)
                    if (data[a, r] > data[bestAngle, bestOffset]) { bestAngle = a; bestOffset = r; }
            // The 30 line pixels (y 5..34) at level 255 sum to 7650 along the matching ray.
            Assert.Equal(30u * 255u, map.GetMax());
            Vector2D angleAndOffset = map.XyToAngleAndOffset(new Vector2D(bestAngle, bestOffset));
            Assert.Equal(0.0, angleAndOffset.X, 3);
            Assert.InRange(angleAndOffset.Y, 9.5, 10.5);
            // The map's image is expected to scale the peak to 255.
            Assert.Equal(255, TestImages.Get(map.GetImage(), bestAngle, bestOffset));
        }

        [Fact]
        public void LensCorrectionMovesAnOffCentrePixelOutwards()
        {
            // A white column at x = 28 (8 px right of the lens centre 20,20).
            Bitmap source = TestImages.Rgb(40, 40, (x, y) => x == 28 ? Color.White : Color.Black);
            LensModel model = new LensModel { ImageSize = new SizeF(40, 40) };
            LensDistortionFilter identity = new LensDistortionFilter { TheLensModel = model, DestWidth = 40, DestHeight = 40 };
            // With only ImageSize set, the model must leave the column at x 28 where it is.
            Assert.Equal(255, TestImages.GetRgb(identity.Apply(source), 28, 20).R);

            model.C = 0.2; // radius scale 0.2 r + 0.8: source radius 8 is shown at radius 9
            LensDistortionFilter filter = new LensDistortionFilter { TheLensModel = model, DestWidth = 40, DestHeight = 40 };
            Bitmap corrected = filter.Apply(source);
            // Row 20 runs through the lens centre, so the brightest column is expected at 20 + 9 =
            // 29.
            int brightest = 0;
            for (int x = 0; x < 40; x++)
                if (TestImages.GetRgb(corrected, x, 20).R > TestImages.GetRgb(corrected, brightest, 20).R) brightest = x;
            Assert.Equal(29, brightest);
        }

        [Fact]
        public void ProjectiveCorrectionMapsControlPoints()
        {
            // The 40x40 image corners map to a 20x20 field: the field shows the image halved.
            CoordinateTransformation transform = new CoordinateTransformation();
            transform.controlPointsToTransformation(
                new[] { new Point(0, 0), new Point(40, 0), new Point(40, 40), new Point(0, 40) },
                new[] { new PointF(0, 0), new PointF(20, 0), new PointF(20, 20), new PointF(0, 20) });
            // Halving maps (30, 10) to (15, 5).
            PointF mapped = transform.forwardTransform(new PointF(30, 10));
            Assert.Equal(15f, mapped.X, 2);
            Assert.Equal(5f, mapped.Y, 2);

            Bitmap source = TestImages.Rgb(40, 40, (x, y) => x >= 20 && x < 30 && y >= 20 && y < 30 ? Color.White : Color.Black);
            ProjectiveDistortionFilter filter = new ProjectiveDistortionFilter { TheProjectiveModel = transform, DestWidth = 20, DestHeight = 20 };
            Bitmap field = filter.Apply(source);
            Assert.Equal(new Size(20, 20), field.Size);
            // The white square at source 20..29 lands near field 10..14, so (12, 12) is white. (5,
            // 5) and (17, 12) read the black source pixels (10, 10) and (34, 24).
            Assert.Equal(255, TestImages.GetRgb(field, 12, 12).R);
            Assert.Equal(0, TestImages.GetRgb(field, 5, 5).R);
            Assert.Equal(0, TestImages.GetRgb(field, 17, 12).R);
        }

        [Fact]
        public void ProjectiveCorrectionLeavesPixelsOutsideTheSourceBlack()
        {
            // The 40x40 image fills the top-left 20x20 of a 30x30 field; the rest maps outside it.
            CoordinateTransformation transform = new CoordinateTransformation();
            transform.controlPointsToTransformation(
                new[] { new Point(0, 0), new Point(40, 0), new Point(40, 40), new Point(0, 40) },
                new[] { new PointF(0, 0), new PointF(20, 0), new PointF(20, 20), new PointF(0, 20) });
            Bitmap source = TestImages.Rgb(40, 40, (x, y) => Color.White);
            Bitmap field = new ProjectiveDistortionFilter { TheProjectiveModel = transform, DestWidth = 30, DestHeight = 30 }.Apply(source);
            Assert.Equal(255, TestImages.GetRgb(field, 10, 10).R);
            // (25, 25) and (25, 5) would read source (50, 50) and (50, 10), beyond the 40x40
            // image, so they are expected black.
            Assert.Equal(0, TestImages.GetRgb(field, 25, 25).R);
            Assert.Equal(0, TestImages.GetRgb(field, 25, 5).R);
        }

        [Fact]
        public void PointPatternMatchingFindsRotationAndShift()
        {
            // A fixed seed keeps the 25 points, and so the outcome, the same on every run.
            Random random = new Random(7);
            Vector2D[] a = new Vector2D[25];
            for (int i = 0; i < a.Length; i++)
                a[i] = new Vector2D(random.Next(0, 400), random.Next(0, 300));
            double angle = 2.0 * Math.PI / 180;
            Vector2D shift = new Vector2D(5, -3);
            // Each B point is the A point rotated by +2 degrees about the origin and then shifted
            // by (5, -3), so B[i] pairs with A[i].
            Vector2D[] b = Array.ConvertAll(a, p => new Vector2D(
                (float)(p.X * Math.Cos(angle) - p.Y * Math.Sin(angle)) + shift.X,
                (float)(p.X * Math.Sin(angle) + p.Y * Math.Cos(angle)) + shift.Y));

            // The arguments give -5 degrees, a 0.05-degree step and 201 values, reaching +5
            // degrees; -2 degrees is entry 60 (-5 + 60 × 0.05).
            float[] angles = ElbeRen.MathsAndStats.MathHelper.GetLinearVector(-5f * (float)Math.PI / 180f, 0.05f * (float)Math.PI / 180f, 201);
            PointPatternMatching matching = new PointPatternMatching(a, b, angles);
            // B's directions are A's turned by +2 degrees, so -2 degrees turns them back.
            Assert.Equal(-angle, matching.AngleOffset, 3);
            Assert.True(matching.InitialLinks.Count >= 5, "links: " + matching.InitialLinks.Count);
            // B was built point by point from A, so every correct link joins equal indices.
            foreach (MatchedPair pair in matching.InitialLinks)
                Assert.Equal(pair.IndexInA, pair.IndexInB);
            // B turned back differs from A by one shift only.
            Assert.InRange(matching.LinkStats.StdShift.X, 0, 0.5);
            Assert.InRange(matching.LinkStats.StdShift.Y, 0, 0.5);
            // Turning B back by -2 degrees leaves A plus the shift turned by -2 degrees: (5·cos 2°
            // − 3·sin 2°, −5·sin 2° − 3·cos 2°) ≈ (4.89, −3.17).
            Assert.Equal(shift.X * Math.Cos(angle) + shift.Y * Math.Sin(angle), matching.LinkStats.MeanShift.X, 1);
            Assert.Equal(-shift.X * Math.Sin(angle) + shift.Y * Math.Cos(angle), matching.LinkStats.MeanShift.Y, 1);
        }

        [Fact]
        public void OffsetFiltersReadTheSourceAndReturnTheResult()
        {
            // A 30x30 source with one white pixel at (12, 7), copied into a 10x10 destination
            // shifted by (10, 5): the pixel lands on (2, 2).
            Bitmap source = TestImages.Rgb(30, 30, (x, y) => x == 12 && y == 7 ? Color.White : Color.Black);
            Point[,] shifted = new Point[10, 10];
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 10; y++)
                    shifted[x, y] = new Point(x + 10, y + 5);
            // Destination (2, 2) takes source (2 + 10, 2 + 5) = (12, 7), the white pixel, in both
            // filter types.
            Bitmap lens = new LensDistortionFilter { DestWidth = 10, DestHeight = 10 }.OffsetFilterAbs(source, shifted);
            Assert.Equal(255, TestImages.GetRgb(lens, 2, 2).R);
            Bitmap projective = new ProjectiveDistortionFilter { DestWidth = 10, DestHeight = 10 }.OffsetFilterAbs(source, shifted);
            Assert.Equal(255, TestImages.GetRgb(projective, 2, 2).R);

            // Relative offsets: every pixel reads one to its right, so the white pixel moves left.
            Point[,] right = new Point[30, 30];
            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 30; y++)
                    right[x, y] = new Point(1, 0);
            // Destination (11, 7) reads (11 + 1, 7) = (12, 7) and turns white, while (12, 7) reads
            // the black (13, 7). The source bitmap itself must stay unchanged.
            Bitmap moved = LensDistortionFilter.OffsetFilter(source, right);
            Assert.Equal(255, TestImages.GetRgb(moved, 11, 7).R);
            Assert.Equal(0, TestImages.GetRgb(moved, 12, 7).R);
            Assert.Equal(255, TestImages.GetRgb(source, 12, 7).R);
        }

        [Fact]
        public void InvRadialKeepsTheLensCentre()
        {
            LensModel model = new LensModel { ImageSize = new SizeF(40, 40), C = 0.2 };
            // At the centre the radius is 0, so the radial scaling leaves (20, 20) in place.
            PointF centre = model.InvRadial(new PointF(20, 20));
            Assert.Equal(new PointF(20, 20), centre);
        }
    }
}
