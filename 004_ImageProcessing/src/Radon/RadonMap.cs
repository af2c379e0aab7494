using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen.Geometry;

namespace ImageProcessing.Radon
{
    /// <summary>
    /// class abstracting a Radon map spezifying the ported angels and offset in a readable form
    /// </summary>
    public class RadonMap
    {
        int width;
        int height;
        uint[,] dataMap;
        double startAngle;
        // Number of angles that should be used
        int numAngle = 180;
        double deltaAngle = 1;

        /// <summary>
        /// intsanciate a radon map by spezifying its dimesnsions and the angle range
        /// </summary>
        /// <param name="width">x- dimeansion</param>
        /// <param name="height">y-dimenesion</param>
        /// <param name="aStartAngle">starting angle usually sth. between 0 and 180</param>
        /// <param name="aDeltaAngle">aungle steps inside interval</param>
        /// <param name="aNumAngles">number of angles to finaly calculate the radon transform from</param>
        public RadonMap(int width, int height, double aStartAngle, double aDeltaAngle, int aNumAngles)
        {
            this.width = width;
            this.height = height;
            startAngle = aStartAngle;
            numAngle = aNumAngles;
            deltaAngle = aDeltaAngle;
            // The first index is the angle column (X) and the second is the offset row (Y).
            dataMap = new uint[this.width, this.height];
        }

        /// <summary>
        /// maps the radon map point to its representation in angle and ofset
        /// </summary>
        /// <param name="anXyPoint">the vector to transform</param>
        /// <returns>a vectorpoint where the x axis is representing the angle and the  y axis the ofset</returns>
        public Vector2D XyToAngleAndOffset(Vector2D anXyPoint)
        {
            // X becomes degrees, startAngle + X·deltaAngle. Y becomes an offset about the map
            // centre. Example: height 101, Y=50 gives 50+1−50.5 = 0.5.
            Vector2D result = new Vector2D()
            {
                X = (float)(startAngle + anXyPoint.X * deltaAngle),
                Y = (float)(anXyPoint.Y + 1.0 - height * 0.5)
            }; 
            return result;
        }
        
        /// <summary>
        /// the map of data used 
        /// </summary>
        public uint[,] DataMap { get { return dataMap; } set { dataMap = value; } }

        /// <summary>
        /// get the maximum data value in this radon map 
        /// </summary>
        /// <returns>the maximum value</returns>
        public uint GetMax()
        {
            uint min, max;
            ImageHelper.FindMinMax(dataMap, out min, out max);
            return max;
        }

        /// <summary>
        /// get the data as a grayscale image
        /// </summary>
        /// <returns>the dat acreated to an 8bit depth grayscale image</returns>
        public Bitmap GetImage()
        {
            // The largest value maps to 255. A map that is all zero gives an infinite factor.
            float factor = (float)(255.0 / GetMax());
            return ImageHelper.DataArrayToBitamp(width, height, dataMap, factor, PixelFormat.Format8bppIndexed);
        }

        /// <summary>
        /// get a line in the source image from the radon map
        /// uses the coordinates of the radon map to create a ine in the source image
        /// looks for line stetches in the source image corresponding to this line
        /// if we have a line in the source (real) space we have a single spike in the radon map r &m line2.r
        /// if we have line stetches in the source image we have more than one spike in the Radon map r &m line1.r
        /// </summary>
        /// <param name="srcImage">source image to look for lines in</param>
        /// <param name="radonMapXY">vector pointing to a spike in the radon map to analyze</param>
        /// <returns>the list of stetches found source image corresponding to this line</returns>
        public List<LineSegement> GetCrossSection(Bitmap srcImage, Vector2D radonMapXY)
        {
            List<LineSegement> result = new List<LineSegement>();
            int width = srcImage.Width;
            int height = srcImage.Height;

            // the vector spanning the radon map at the raon maps coordinates
            // X holds the angle
            // Y holds the ofset
            Vector2D aov = XyToAngleAndOffset(radonMapXY);

            // distance for centering
            Vector2D delta = new Vector2D((float)(srcImage.Width * 0.5 - aov.Y), (float)((srcImage.Height) * 0.5));
            // direction vector
            Vector2D dir = new Vector2D((float)(-srcImage.Height * Math.Tan(aov.X / 180.0 * Math.PI)),
                srcImage.Height) * 0.5;

            Rectangle rect = new Rectangle(0, 0, width, height);
            List<Vector2D> pts = Geometry2D.LineRectangleIntersect(delta, dir, rect);
            // If the line misses the image, the result is an empty list.
            if (pts.Count == 0)
                return result;

            Vector2D eTo;
            eTo = pts[0];

            Vector2D ldir = pts[1] - eTo;
            // With a unit direction, each step of i advances about one pixel from the first
            // intersection.
            ldir.Normalize();

            Point oldPoint, newPoint;

            newPoint = System.Drawing.Point.Empty;

            bool open = false;

            LineSegement seg = new LineSegement();

            for (int i = 0; true; i++)
            {
                oldPoint = newPoint;
                Vector2D currPos = eTo + ldir * i;
                // Rounds to the nearest pixel by adding 0.5 and truncating.
                newPoint = new Point((int)(currPos.X + 0.5), (int)(currPos.Y + 0.5));

                // Steps that round to the same pixel as the previous step are skipped, so no pixel
                // is tested twice in a row.
                if (newPoint == oldPoint)
                    continue;

                // Leaving the image is the only way out of the loop. It also closes any segment
                // still open.
                if (newPoint.X >= width || newPoint.Y >= height || newPoint.X < 0 || newPoint.Y < 0)
                {
                    if (open)
                    {
                        // The segment ends at the last pixel inside the image, or at newPoint when
                        // oldPoint is (0,0).
                        seg.end = (Vector2D)(oldPoint.IsEmpty ? newPoint : oldPoint);
                        result.Add(seg);
                        open = false;
                    }
                    break;
                }

                // Any non-zero red component of the pixel's colour counts as part of the line.
                if (srcImage.GetPixel(newPoint.X, newPoint.Y).R > 0)
                {
                    if (open == false)
                    {
                        seg = new LineSegement() { start = (Vector2D)newPoint };
                        open = true;
                    }
                }
                else if (open)
                {
                    seg.end = (Vector2D)(oldPoint.IsEmpty ? newPoint : oldPoint);
                    result.Add(seg);
                    open = false;
                }
            }
            return result;
        }
    }
}
