/*
 * Shows a rolling history of traces as one grayscale image in a child ImbadaImageControl that
 * fills this control. Each AddTrace overload takes the next row index, wraps it back to 0 after
 * the last of the 500 slots, passes the trace and index to ImageHelper.WriteLineDataIntoImage, and
 * then shows the image. The first trace, or any trace whose length differs from the current one,
 * recreates the image at that length and restarts the index, which drops all earlier traces.
 * AutoScale shows a rescaled copy, and the next AddTrace shows the unscaled image again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ElbeRen;

namespace GuiTools
{
    public class ImbadaTraceHistoryImageControl : System.Windows.Forms.UserControl
    {
        private ImbadaImageControl theImbadaImageControl;
        private Bitmap theImage = null, theScaledImage = null;
        /// <summary>
        /// Number of trace slots in the image, so the index cycles from 0 to 499.
        /// </summary>
        private int numberOfTraces = 500;
        private int traceLength = 1;
        /// <summary>
        /// A value of -1 means nothing has been written since the last reset; AddTrace increments
        /// before writing, so the first trace lands at 0.
        /// </summary>
        private int currentTraceIndex = -1;
        private IContainer components;


        public ImbadaTraceHistoryImageControl()
        {
            InitializeComponent();
            this.InitCustom();
        }



        private void InitCustom()
        {
            theImbadaImageControl = new ImbadaImageControl()
            {
                Dock = DockStyle.Fill
            };

            this.Controls.Add(theImbadaImageControl);
        }


        public void AddTrace(List<byte> fullTrace)
        {
            int newTraceLength = fullTrace.Count;

            // Example: a first trace of 1024 values finds no image and resets to length 1024, so
            // the length check below then passes; a later trace of 512 values resets again and
            // discards the history.
            if (theImage == null)
            {
                this.ResetImage(newTraceLength);
            }

            if (newTraceLength != traceLength)
            {
                this.ResetImage(newTraceLength);
            }

            currentTraceIndex++;

            // Example: after a write at index 499 the next index is 0, so the oldest trace is
            // overwritten.
            if (currentTraceIndex > (this.numberOfTraces - 1))
            {
                currentTraceIndex = 0;
            }

            ImageProcessing.ImageHelper.WriteLineDataIntoImage(theImage, fullTrace.ToArray(), currentTraceIndex);

            // Reassigning here replaces any scaled copy that AutoScale put on display.
            theImbadaImageControl.Image = this.theImage;
        }

        public void AddTrace(ushort[] fullTrace, int scaleMin, int scaleMax)
        {
            int newTraceLength = fullTrace.Length;

            if (theImage == null)
            {
                this.ResetImage(newTraceLength);
            }

            if (newTraceLength != traceLength)
            {
                this.ResetImage(newTraceLength);
            }

            currentTraceIndex++;

            if (currentTraceIndex > (this.numberOfTraces - 1))
            {
                currentTraceIndex = 0;
            }

            // The int bounds are cast to ushort, so they are meant to lie between 0 and 65535.
            ImageProcessing.ImageHelper.WriteLineDataIntoImage(theImage, fullTrace, currentTraceIndex, (ushort)scaleMin, (ushort)scaleMax);

            theImbadaImageControl.Image = this.theImage;
        }


        public void AddTrace(ushort[] fullTrace)
        {
            int newTraceLength = fullTrace.Length;

            if (theImage == null)
            {
                this.ResetImage(newTraceLength);
            }

            if (newTraceLength != traceLength)
            {
                this.ResetImage(newTraceLength);
            }

            currentTraceIndex++;

            if (currentTraceIndex > (this.numberOfTraces - 1))
            {
                currentTraceIndex = 0;
            }

            ImageProcessing.ImageHelper.WriteLineDataIntoImage(theImage, fullTrace, currentTraceIndex);

            theImbadaImageControl.Image = this.theImage;
        }

        public void AddTrace(float[] fullTrace)
        {
            int newTraceLength = fullTrace.Length;

            if (theImage == null)
            {
                this.ResetImage(newTraceLength);
            }

            if (newTraceLength != traceLength)
            {
                this.ResetImage(newTraceLength);
            }

            currentTraceIndex++;

            if (currentTraceIndex > (this.numberOfTraces - 1))
            {
                currentTraceIndex = 0;
            }

            ImageProcessing.ImageHelper.WriteLineDataIntoImage(theImage, fullTrace, currentTraceIndex);

            theImbadaImageControl.Image = this.theImage;
        }


        /// <summary>
        /// Does nothing before the first trace. The scaled bitmap is a snapshot, and later traces
        /// go only into theImage.
        /// </summary>
        public void AutoScale()
        {
            if (theImage != null)
            {
                FloatImage fi = new FloatImage(this.theImage);
                this.theScaledImage = ImageProcessing.ImageHelper.GetBitmapScaled(fi);
                theImbadaImageControl.Image = this.theScaledImage;
            }
        }


        /// <summary>
        /// Recreates the image at the new length and sets the index back to -1, so the next write
        /// goes to the first slot.
        /// </summary>
        private void ResetImage(int newTraceLength)
        {
            traceLength = newTraceLength;
            theImage = ImageProcessing.ImageHelper.CreateGrayscaleImage(numberOfTraces, traceLength);
            this.theImbadaImageControl.Image = theImage;

            currentTraceIndex = -1;
        }




        #region Dispose & InitializeComponent
        /// <summary>
        /// Disposes the designer's component container, if one exists, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup that only sets the default size and font scaling. The child image control
        /// is added afterwards in InitCustom.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ImbadaTraceHistoryImageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ImbadaTraceHistoryImageControl";
            this.Size = new System.Drawing.Size(531, 347);
            this.ResumeLayout(false);
        }
        #endregion
    }



}
