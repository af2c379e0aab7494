/*
 * Holds a set of bitmaps, each placed at an offset on a shared canvas, in three parallel lists of
 * image, offset and bounding rectangle. The three lists must stay aligned index by index.
 * GetCombineImage finds the rectangle that encloses every placed image and draws each image into a
 * new 24-bit bitmap of that size, in the order the images were added, so later images cover
 * earlier ones where they overlap. Offsets may be negative, because drawing is shifted by the
 * enclosing rectangle's origin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ImageProcessing
{
    public class NorrotraMultiImage
    {
        private List<Bitmap> imageList;
        private List<Point>  offsetList;
        private List<Rectangle> supportsList;

        public NorrotraMultiImage()
        {
            Init();
        }
        
        private void Init()
        {
            imageList = new List<Bitmap>();
            offsetList = new List<Point>();
            supportsList = new List<Rectangle>();
        }

        public List<Point> OffsetList
        {
            get { return offsetList; }
        }

        public List<Rectangle> SupportsList
        {
            get { return supportsList; }
        }
        
        public void AddImage(Bitmap anImage, Point anOffset)
        {
            imageList.Add(anImage);
            offsetList.Add(anOffset);
            // Each support rectangle is simply the image's offset together with its size.
            supportsList.Add(new Rectangle(anOffset, anImage.Size));
        }

        public void RemoveImage(Bitmap anImage)
        {
            // IndexOf returns -1 for a bitmap that is not in the list, and RemoveAt then throws.
            // Removing by a single index keeps the three lists aligned.
            int idx = imageList.IndexOf(anImage);
            imageList.RemoveAt(idx);
            offsetList.RemoveAt(idx);
            supportsList.RemoveAt(idx);
        }

        public void UpdateOffset(int index, Point anOffset)
        {
            offsetList[index] = anOffset;
            // The rectangle is rebuilt alongside the new offset so that SupportsList stays in step
            // with OffsetList.
            supportsList[index] = new Rectangle(anOffset, imageList[index].Size);
        }

        public Bitmap GetCombineImage()
        {
            Rectangle rect = GetTotalSupport();
            Bitmap combinedImage = new Bitmap(rect.Width, rect.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(combinedImage))
            {
                // The page unit is set to pixels so that the coordinates passed to DrawImage are
                // measured in pixels.
                g.PageUnit = GraphicsUnit.Pixel;

                for (int i = 0; i < imageList.Count; i++)
                {
                    Bitmap img = imageList[i];
                    Point locs = offsetList[i];
                    // Each offset is shifted by the canvas origin. With the enclosing rectangle at
                    // (-5, 0), an image at (-5, 10) is drawn at (0, 10).
                    g.DrawImage(img, locs.X - rect.X, locs.Y - rect.Y);
                }
            }

            return combinedImage;
        }

        private Rectangle GetTotalSupport()
        {
            // With no images, the result stays a rectangle of zero size at the origin.
            Rectangle thisRect = new Rectangle(0, 0, 0, 0);
            if (imageList.Count > 0)
            {
                int x, y, width, height;
                x = offsetList[0].X;
                y = offsetList[0].Y;
                // width and height hold right and bottom edges here, and are turned into sizes
                // only at the end. For example, a 10x10 image at (0, 0) and a 5x5 image at (-2, 8)
                // give x -2, y 0, right 10 and bottom 13, which is a 12x13 rectangle.
                width  = offsetList[0].X + imageList[0].Width;
                height = offsetList[0].Y + imageList[0].Height;

                for (int i = 0; i < imageList.Count; i++)
                {
                    Bitmap img = imageList[i];
                    Point locs = offsetList[i];

                    x = Math.Min(x, locs.X);
                    y = Math.Min(y, locs.Y);
                    width = Math.Max(width, locs.X + img.Width);
                    height = Math.Max(height, locs.Y + img.Height);
                }

                thisRect.Location = new Point(x, y);
                thisRect.Size = new Size(width - x, height - y);
            }
            return thisRect;
        }

    }    
}
