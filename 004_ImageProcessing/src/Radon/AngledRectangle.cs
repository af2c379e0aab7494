using System;
using System.Linq;
using System.Drawing;
using ElbeRen.Geometry;
using System.Xml.Serialization;

namespace ImageProcessing.Radon
{
    /// <summary>
    /// A rectangle which orientation doesn't have to be parallel to the x and y axis
    /// </summary>
    public class AngledRectangle
    {
        /// <summary>
        /// the four corners in order ul ur lr ll
        /// </summary>
        public Vector2D ul;
        public Vector2D ur;
        public Vector2D lr;
        public Vector2D ll;

        /// <summary>
        /// not really for external use we need it for serialisation
        /// </summary>
        public AngledRectangle() { }

        /// <summary>
        /// thne four corners in the order ul ur lr ll
        /// </summary>
        /// <param name="ul">uper left corner</param>
        /// <param name="ur">upper right corner</param>
        /// <param name="lr">lower right corner</param>
        /// <param name="ll">lower left corner</param>
        public AngledRectangle(Vector2D ul, Vector2D ur, Vector2D lr, Vector2D ll)
        {
            this.ul = ul;
            this.ur = ur;
            this.lr = lr;
            this.ll = ll;
            // Only this constructor normalizes; the other constructors and the Polygon setter keep
            // the corners as they are given or computed.
            NormalizeOrientation();
        }

        /// <summary>
        /// create a AngledRectangle from its position size and orientation
        /// </summary>
        /// <param name="aLocation">base point start frim where width and height are defined</param>
        /// <param name="aWidth">width of the rectangle defined from the base point</param>
        /// <param name="aHeight">height of the rectangle defined from te base point</param>
        /// <param name="aAngle">angle the rectangle is rotated in relation to the base point</param>
        public AngledRectangle(Vector2D aLocation, float aWidth, float aHeight, float aAngle)
        {
            // aAngle is in radians. ul lies aHeight along (cos, sin) from ll, and lr lies aWidth
            // along (-sin, cos). Example: ll=(0,0), angle 0, width 10, height 5 gives ul=(5,0),
            // lr=(0,10), ur=(5,10).
            ll = aLocation;
            Vector2D width = new Vector2D((float)(Math.Cos(aAngle) * aHeight), (float)(Math.Sin(aAngle) * aHeight));
            Vector2D height = new Vector2D((float)(-Math.Sin(aAngle) * aWidth), (float)(Math.Cos(aAngle) * aWidth));
            lr = ll + height;
            ul = ll + width;
            ur = ul + height;
        }

        /// <summary>
        /// create an AngledRectangle out of two points as base and top and a width
        /// </summary>
        public AngledRectangle(Vector2D aBase, Vector2D aTop, float aWidth)
        {
            // The corners sit half of aWidth to either side of the aBase→aTop axis, so aBase
            // becomes the centre of ll–lr and aTop the centre of ul–ur.
            Vector2D diff = aTop - aBase;
            Vector2D delta = diff.Perpendicular();
            delta.Normalize();
            delta *= aWidth;
            ll = aBase - delta * 0.5;
            lr = ll + delta;
            ul = aTop - delta * 0.5;
            ur = ul + delta;
        }

        /// <summary>
        /// polygon this rectangle consists out of, the order of points must be mantained!
        /// </summary>
        public Vector2D[] Polygon
        {
            get { return GetPolygon(); }
            set
            {
                // The value must hold at least four points, in the same ll, ul, ur, lr order that
                // GetPolygon returns, so a serialisation round trip restores each corner to its
                // own field.
                ll = value[0];
                ul = value[1];
                ur = value[2];
                lr = value[3];
            }
        }
        /// <summary>
        /// get the four corners as a polygon
        /// </summary>
        /// <returns>the four corners as a polygon</returns>
        public Vector2D[] GetPolygon()
        {
            // This order walks around the rectangle edge by edge, which the polygon routines below
            // rely on.
            Vector2D[] poly = new Vector2D[] { ll, ul, ur, lr };
            return poly;
        }
        /// <summary>
        /// get the four corners as a polygon
        /// </summary>
        /// <returns>the four corners as a polygon</returns>
        public Polygon2D GetPolygon2D()
        {
            Vector2D[] poly = new Vector2D[] { ll, ul, ur, lr };
            return new Polygon2D(poly);
        }

        /// <summary>
        /// All four corners shift together, so size and orientation stay unchanged.
        /// </summary>
        public void Translate(Vector2D offset)
        {
            ul += offset;
            ur += offset;
            lr += offset;
            ll += offset;
        }

        // 3------y-
        // |\      |
        // |100000\|
        // |      \|
        // ---------2
        // example for switching
        private void NormalizeOrientation()
        {
            // If ll lies above ul (smaller Y), the labels are swapped across both diagonals. That
            // turns the labelling by 180°. Because ur−lr equals ul−ll in a rectangle, the new ll
            // then lies below the new ul.
            if (ll.Y < ul.Y)
            {
                Vector2D temp = ll;
                ll = ur;
                ur = temp;
                temp = lr;
                lr = ul;
                ul = temp;
            }

        }

        /// <summary>
        /// width of the AngledRectangle as distance from ul to ur
        /// </summary>
        [XmlIgnore]
        public double Width { get { return (ur - ul).Magnitude; } }

        /// <summary>
        /// height of the AngledRectangle as distance from ul to ll
        /// </summary>
        [XmlIgnore]
        public double Height { get { return (ll - ul).Magnitude; } }

        /// <summary>
        /// This is the direction of the side from ll to ul.
        /// </summary>
        [XmlIgnore]
        public double Angle { get { return (ul - ll).Angle; } }

        /// <summary>
        /// area of the AngledRectangle which is height * width
        /// </summary>
        [XmlIgnore]
        public double Area { get { return this.Width * this.Height; } }

        /// <summary>
        /// return upper left corner ul as the location
        /// </summary>
        [XmlIgnore]
        public PointF Location { get { return (PointF)ul; } }

        /// <summary>
        /// center of the base ie lower side  ll--|center|--lr
        /// </summary>
        /// <returns>center of the base ie lower side  ll--|center|--lr</returns>
        public PointF GetCenterBase()
        {
            // This is the midpoint of ll and lr.
            Vector2D center = ll - (ll - lr) * 0.5;
            return (PointF)center;
        }

        /// <summary>
        /// center of the top ie upper side  ul--|center|--ur
        /// </summary>
        /// <returns>center of the top ie upper side ul--|center|--ur</returns>
        public PointF GetCenterTop()
        {
            Vector2D center = ul - (ul - ur) * 0.5;
            return (PointF)center;
        }

        /// <summary>
        /// grow the width of the Angled Rectangle towards the right
        /// </summary>
        public void GrowWidthRight(double delta)
        {
            // ur and lr move along the normal of the ll→ul side. If that side has zero length,
            // they move along ul→ur instead. A negative delta moves them the other way.
            Vector2D diff = (ul - ll);
            diff = diff.Perpendicular();
            if (diff.Magnitude < 0.00001)
            {
                diff = ur - ul;
            }
            diff.Normalize();
            ur += diff * delta;
            lr += diff * delta;
        }

        /// <summary>
        /// grow the width of the Angled Rectangle towards the left
        /// </summary>
        public void GrowWidthLeft(double delta)
        {
            // ul and ll move opposite to the direction GrowWidthRight uses for ur and lr.
            Vector2D diff = (ul - ll);
            diff = diff.Perpendicular();
            if (diff.Magnitude < 0.00001)
            {
                diff = ur - ul;
            }
            diff.Normalize();
            ul -= diff * delta;
            ll -= diff * delta;
        }

        /// <summary>
        /// Get the minimum axis orientated bouding box
        /// </summary>
        public RectangleF GetBoudingBox()
        {
            RectangleF bb = ElbeRen.Geometry.Geometry2D.GetMinSupport(new Vector2D[] { ll, lr, ul, ur });
            return bb;
        }

        /// <summary>
        /// overlay AngledRectangles  : scales the relative overlaparea to lie between 0 and 1.
        /// note that only in some cases the whole interval [0,1] are reached (approximatly)!
        /// <remarks>
        /// if both are the same then 1. is returned 
        /// if they don't overlay at all then 0 is returned.
        /// </remarks>
        /// </summary>
        /// <param name="angledRectangleB">second AngledRectangle</param>
        public double GetOverlayArea(AngledRectangle angledRectangleB)
        {
            // The range of the result is set by Polygon2D.GetOverlayArea.
            return GetPolygon2D().GetOverlayArea(angledRectangleB.GetPolygon2D());
        }

        /// <summary>
        /// calculate the overlap percentage by only counting pixels where the mask is set
        /// if rectangle does coincide with mask 100 is returned
        /// if rectangle and mask don't overlap at all 0 is returned
        /// </summary>
        /// <param name="aMaskImage">only 8bppIndexed and 1bppIndexed mask pixel formats are supported</param>
        public static double GetOverlappWithMask(AngledRectangle anAngledRectangle, Bitmap aMaskImage)
        {
            System.Drawing.Rectangle bounding = System.Drawing.Rectangle.Round(anAngledRectangle.GetBoudingBox());
            bounding.Inflate(1, 1);

            int width = aMaskImage.Width, height = aMaskImage.Height;
            Rectangle rect = new System.Drawing.Rectangle(0, 0, width, height);
            rect.Intersect(bounding);
            int lo = rect.Left;
            int ro = rect.Right;
            int to = rect.Top;
            int bo = rect.Bottom;

            int x, y;
            int c = 0;
            Vector2D[] polygon = new Vector2D[] { anAngledRectangle.ll, anAngledRectangle.ul, anAngledRectangle.ur, anAngledRectangle.lr };
            System.Drawing.Imaging.PixelFormat pixelFormat = aMaskImage.PixelFormat;

            // The format is checked before LockBits, so any other format throws ArgumentException
            // without locking.
            if (pixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed &&
            pixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
            {
                throw new ArgumentException("only for Format8bppIndexed and Format1bppIndexed bitmaps");
            }
            // lock source bitmap data
            System.Drawing.Imaging.BitmapData bitmapData = aMaskImage.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, pixelFormat);
            int stride = bitmapData.Stride;
            // This is the number of padding bytes at the end of each 8bpp row. Example: width 10
            // with stride 12 gives 2.
            int offset = stride - (pixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed || pixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed ? width : width * 3);
            // do the job

            if (pixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                unsafe
                {
                    byte* src = (byte*)bitmapData.Scan0.ToPointer();

                    // do for each line
                    for (y = 0; y < height; y++)
                    {
                        // do for each pixel
                        for (x = 0; x < width; x++, src++)
                        {
                            // Any non-zero palette index counts as set. Each pixel is tested once,
                            // at its integer (x, y) point, against the polygon.
                            if (*src > 0)
                                if (Geometry2D.PointInPolygon(new Vector2D() { X = x, Y = y }, polygon))
                                    c++;
                        }
                        src += offset;
                    }
                }
            }
            else if (pixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
            {
                unsafe
                {
                    byte* src = (byte*)bitmapData.Scan0.ToPointer();

                    // do for each line
                    for (int yy = 0; yy < height; yy++)
                    {
                        int offs = yy * stride;
                        // do for each pixel
                        for (int xx = 0; xx < width; xx++)
                        {
                            // 1bpp packs eight pixels per byte, most significant bit first.
                            // Example: xx=10 reads byte 1 with mask 0x20.
                            int index = offs + (xx >> 3);
                            byte mask = (byte)(0x80 >> (xx & 0x7));
                            int res = src[index] & mask;
                            if (res != 0)
                            {
                                if (Geometry2D.PointInPolygon(new Vector2D() {X = xx, Y = yy }, polygon))
                                    c++;
                            }
                        }
                    }
                }
            }
            aMaskImage.UnlockBits(bitmapData);

            double area = anAngledRectangle.Width * anAngledRectangle.Height;
            // The result is a percentage of the geometric area. Because pixels are counted as
            // points, it can go slightly above 100. A zero area gives Infinity, or NaN when c is
            // 0.
            double overlapPercentage = (c / area) * 100;
            return overlapPercentage;
        }


    }
}
