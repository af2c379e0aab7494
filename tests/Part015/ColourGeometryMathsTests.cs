/*
 * Checks ElbeRen's numeric helpers on inputs whose results can be worked by hand: colour space
 * conversions, polygon clipping and areas, a four-point projective transform, number-to-text
 * formatting, and a 2D convolution compared with a direct sum. The class is in the "ElbeRen
 * singletons" collection, so it never runs alongside other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ElbeRen;
using ElbeRen.ColorSpace;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;
using Xunit;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;

namespace Enterprise.Tests.Part015
{
    [Collection("ElbeRen singletons")]
    public class ColourGeometryMathsTests
    {
        [Fact]
        public void ColorConverterConvertsRgbToHsvHslXyzAndBack()
        {
            Hsv hsv = new Hsv();
            // For RGB 255,128,0 the max is 255 and the min is 0, so saturation is (255-0)/255 = 1,
            // value stays on the 0..255 scale, and hue is 60*128/255 ≈ 30.1.
            ColorConverter.RGB2HSV(new RGB(255, 128, 0), hsv);
            Assert.Equal(30.1, hsv.Hue, 1);
            Assert.Equal(1.0, hsv.Saturation, 3);
            Assert.Equal(255.0, hsv.Value, 3);

            HSL hsl = new HSL();
            // 51, 102 and 204 are 0.2, 0.4 and 0.8 of 255. Luminance is (0.8+0.2)/2 = 0.5,
            // saturation is 0.6/(1-|2*0.5-1|) = 0.6, and hue is 240 + 60*(0.2-0.4)/0.6 = 220.
            ColorConverter.RGB2HSL(new RGB(51, 102, 204), hsl);
            Assert.InRange(hsl.Hue, 219, 220);
            Assert.Equal(0.6, hsl.Saturation, 2);
            Assert.Equal(0.5, hsl.Luminance, 2);
            RGB back = new RGB();
            // The round trip back to RGB is allowed a few units of rounding on each channel.
            ColorConverter.HSL2RGB(hsl, back);
            Assert.InRange(back.Red, 49, 53);
            Assert.InRange(back.Green, 100, 105);
            Assert.InRange(back.Blue, 202, 205);

            // Full white maps to the sRGB D65 white point on a 0..100 scale.
            XYZ white = ColorConverter.RgbToXyz(new RGB(255, 255, 255));
            Assert.Equal(95.05, white.X, 2);
            Assert.Equal(100.0, white.Y, 2);
            Assert.Equal(108.9, white.Z, 1);
        }

        private static Vector2D[] Square(float x, float y, float size)
        {
            return new[] { new Vector2D(x, y), new Vector2D(x + size, y), new Vector2D(x + size, y + size), new Vector2D(x, y + size) };
        }

        [Fact]
        public void Geometry2DClipsPolygonsAndMeasuresArea()
        {
            Vector2D[] a = Square(0, 0, 10);
            Vector2D[] b = Square(5, 5, 10);

            // The squares span 0..10 and 5..15, so they overlap in 5..10 on both axes. That gives
            // an area of 25 and a bounding box at (5,5) of size 5.
            List<Vector2D[]> intersection = Geometry2D.IntersectPolygons(a, b);
            Assert.Single(intersection);
            Assert.Equal(25.0f, Geometry2D.PolygonArea(intersection[0]), 3);
            Assert.Equal(new RectangleF(5, 5, 5, 5), Geometry2D.GetMinSupport(intersection));

            List<Vector2D[]> union = Geometry2D.UnionPolygons(new List<Vector2D[]> { a, b });
            Assert.Single(union);
            // Union area is 100 + 100 - 25 = 175.
            Assert.Equal(175.0f, Geometry2D.PolygonArea(union[0]), 3);

            // The difference is shrunk by one clipper unit (0.01) along its outline.
            List<Vector2D[]> difference = Geometry2D.DifferencePolygons(new List<Vector2D[]> { a }, b);
            // 100 - 25 = 75 before the shrink, so the range allows slightly less.
            Assert.InRange(Geometry2D.PolygonAreaCombined(difference), 74.0f, 75.0f);

            List<Vector2D[]> xor = Geometry2D.XorPolygons(a, b);
            // XOR is the union less the overlap: 175 - 25 = 150.
            Assert.Equal(150.0f, Geometry2D.PolygonAreaCombined(xor), 3);

            // (7,7) lies inside the 5..10 overlap square, and (2,2) lies outside it.
            Assert.True(Geometry2D.PointInPolygon(new Vector2D(7, 7), intersection[0]));
            Assert.False(Geometry2D.PointInPolygon(new Vector2D(2, 2), intersection[0]));
        }

        [Fact]
        public void ProjectiveTransformMapsControlPointsBothWays()
        {
            Point[] uv = { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) };
            PointF[] xy = { new PointF(10, 20), new PointF(60, 25), new PointF(70, 90), new PointF(5, 70) };
            ProjectiveTransform transform = new ProjectiveTransform();
            // Four point pairs fix the eight unknowns of a projective transform, so each control
            // point must map exactly, in both directions.
            transform.ControlPointsToTransformation(uv, xy);

            for (int i = 0; i < uv.Length; i++)
            {
                Vector2 world = transform.ForwardTransformation(uv[i]);
                Assert.Equal(xy[i].X, world.X, 3);
                Assert.Equal(xy[i].Y, world.Y, 3);
                Vector2 image = transform.InverseTransformation(xy[i]);
                Assert.Equal(uv[i].X, image.X, 3);
                Assert.Equal(uv[i].Y, image.Y, 3);
            }

            // The flattened matrix rebuilds the same transform.
            ProjectiveTransform copy = new ProjectiveTransform { TransFormationArray = transform.TransFormationArray };
            // The centre is not a control point, so the copy has to match the whole matrix and not
            // just the four corners.
            Vector2 centre = copy.ForwardTransformation(new Point(50, 50));
            Vector2 expected = transform.ForwardTransformation(new Point(50, 50));
            Assert.Equal(expected.X, centre.X, 6);
            Assert.Equal(expected.Y, centre.Y, 6);
        }

        [Fact]
        public void NiceNumberUnitsNamesTebibytesAndTenDigitNumbers()
        {
            // 2 * 1024^4 bytes is two tebibytes. The expected text is built with string.Format so
            // that the decimal separator follows the current culture, as the method's output does.
            Assert.Equal(string.Format("{0:0.00} TB", 2f), NiceNumberUnits.BytesToNiceBytesString(2f * 1024 * 1024 * 1024 * 1024));
            // 1234567890 is grouped the Indian way: 123 crore (10^7), 45 lakh (10^5), then the
            // rest.
            Assert.StartsWith(" One Hundred Twenty Three Crore Fourty Five Lakhs", NiceNumberUnits.ConvertNumberToText(1234567890));
        }

        [Fact]
        public void NiceNumberUnitsNamesANegativeNumber()
        {
            Assert.Equal("Minus Five", NiceNumberUnits.ConvertNumberToText(-5));
            Assert.Equal("Minus One Thousand Two Hundred Thirty Four", NiceNumberUnits.ConvertNumberToText(-1234));
        }

        [Fact]
        public void Conv2ComputesTheCentredConvolution()
        {
            const int aWidth = 5, aHeight = 4, bWidth = 3, bHeight = 3;
            double[] aData = new double[aWidth * aHeight];
            // (i*7) % 11 - 3 gives values from -3 to 7 with mixed signs, for example -3, 4 and 0
            // for i = 0, 1 and 2.
            for (int i = 0; i < aData.Length; i++)
                aData[i] = (i * 7) % 11 - 3;
            double[] bData = { 1, 2, 0, -1, 3, 1, 0, 1, 2 };
            // The height is the length divided by the width: 20 / 5 = 4 rows for a, and 3 for b.
            ComplexMatrix result = Conv2.Compute(new ComplexMatrix(aData, aWidth), new ComplexMatrix(bData, bWidth));

            Assert.Equal(aWidth, result.Width);
            Assert.Equal(aHeight, result.Height);
            for (int y = 0; y < aHeight; y++)
            {
                for (int x = 0; x < aWidth; x++)
                {
                    // Output (x, y) is the full convolution at (x + 1, y + 1) for a 3x3 kernel.
                    double expected = 0;
                    for (int j = 0; j < bHeight; j++)
                    {
                        for (int i = 0; i < bWidth; i++)
                        {
                            // Taps that fall outside a count as zero. For (0,0), only i and j in
                            // {0,1} remain: 6*1 + (-1)*2 + 4*(-1) + (-3)*3 = -9.
                            int ax = x + 1 - i, ay = y + 1 - j;
                            if (ax >= 0 && ax < aWidth && ay >= 0 && ay < aHeight)
                                expected += aData[ay * aWidth + ax] * bData[j * bWidth + i];
                        }
                    }
                    Assert.Equal(expected, result.Real(x, y), 6);
                    // Real inputs must give a zero imaginary part everywhere.
                    Assert.Equal(0.0, result.Imag(x, y), 6);
                }
            }
        }
    }
}
