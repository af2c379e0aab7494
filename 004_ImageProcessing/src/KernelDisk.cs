/*
 * Builds a square 8-bit image of side aDiameter in which each pixel is 255 when its centre lies
 * within a circle around the image centre and 0 otherwise. GetDisk measures every pixel centre
 * from the image centre and compares the squared distance with the squared, floored half-diameter,
 * so the output holds only the values 0 and 255. DiskTest calls GetDisk for a range of even and
 * odd diameters and saves each result to a PNG file named after its diameter.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing
{
    public class KernelDisk
    {
        public static Bitmap GetDisk(int aDiameter)
        {
            int width = aDiameter;
            int height = aDiameter;
            double radius = (double)aDiameter / 2;
            // The threshold uses the half-diameter rounded down, so for aDiameter 5 radiusInt is 2
            // and radPowInt is 4, while the centre distances along a row run from -2 to 2.
            double radiusInt = Math.Floor((double)aDiameter / 2);
            double radPowInt = radiusInt * radiusInt;

            double halfWidth = (double)width / 2;
            double halfHeight = (double)height / 2;

            Bitmap outputImage = ImageHelper.CreateGrayscaleImage(width, height);
            
            // lock output bitmap data
            BitmapData outputData = outputImage.LockBits(
                new Rectangle(0, 0, aDiameter, aDiameter), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            unsafe
            {
                byte* outputRow = (byte*)outputData.Scan0.ToPointer();                

                // Rows are padded, so Stride can be larger than the width. For aDiameter 5 with a
                // 4-byte aligned stride of 8, three bytes are skipped after each row.
                int outputOffset = outputData.Stride - aDiameter;

                for (int y = 0; y < height; y++)
                {
                    // Adding 0.5 measures from the pixel centre rather than its corner. For
                    // aDiameter 4, halfHeight is 2, so rows 0..3 give distances -1.5, -0.5, 0.5
                    // and 1.5, which are symmetric about the centre.
                    double yDistSqr = (y - halfHeight + 0.5);
                    yDistSqr = yDistSqr * yDistSqr;

                    for (int x = 0; x < width; x++, outputRow++)
                    {
                        double xDist = x - halfWidth + 0.5;

                        // Worked example for aDiameter 4, where radPowInt is 4. In row 0 (yDistSqr
                        // 2.25) only x 1 and 2 pass (0.25 + 2.25), and in row 1 (0.25) all four
                        // pass (2.25 + 0.25). The disk is therefore 2-4-4-2 pixels wide. For
                        // aDiameter 5 the same test gives 1-3-5-3-1.
                        if ((xDist * xDist) + yDistSqr <= radPowInt)
                        {
                            *outputRow = 255;
                        }
                        else
                        {
                            *outputRow = 0;
                        }                        
                    }
                    // This jumps over the row padding so that the pointer lands on the first byte
                    // of the next row.
                    outputRow += outputOffset;
                }
            }
            // Unlock bitmap data
            outputImage.UnlockBits(outputData);
            return outputImage;
        }

        /// <summary>
        /// The files are written under fixed names relative to the current directory, so each run
        /// replaces the previous ones. The single variable is reused for every diameter.
        /// </summary>
        public void DiskTest()
        {
            Bitmap outputImage;

            outputImage = GetDisk(3);
            outputImage.Save("Disk3.png");
            outputImage = GetDisk(4);
            outputImage.Save("Disk4.png");
            outputImage = GetDisk(5);
            outputImage.Save("Disk5.png");

            outputImage = GetDisk(6);
            outputImage.Save("Disk6.png");

            outputImage = GetDisk(10);
            outputImage.Save("Disk10.png");

            outputImage = GetDisk(15);
            outputImage.Save("Disk15.png");

            outputImage = GetDisk(20);
            outputImage.Save("Disk20.png");

            outputImage = GetDisk(30);
            outputImage.Save("Disk30.png");

            outputImage = GetDisk(31);
            outputImage.Save("Disk31.png");

            outputImage = GetDisk(41);
            outputImage.Save("Disk41.png");

            outputImage = GetDisk(51);
            outputImage.Save("Disk51.png");
        }     
    }
}
