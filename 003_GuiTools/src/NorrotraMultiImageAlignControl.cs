/*
 * Shows several bitmaps stacked on one canvas and lets the user move the active one, with each
 * image also registered in a NorrotraMultiImage that holds an offset per image index. AddImage
 * appends a bitmap to both the overlay list and multiImage in the same call and makes it active.
 * The active image is drawn at 0.7 alpha and the others at 1.0. A left-button drag moves the
 * active overlay live on each mouse move, and only mouse-up writes its rounded location into
 * multiImage, while MoveActiveImage writes it at once. Offsets are addressed by activeImageIndex,
 * the image's position in overlayImages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using ImageProcessing;
using Interfaces;
using GuiTools.OverlayObjects;

namespace GuiTools
{
    /// <summary>
    /// Control that stacks several bitmaps as overlay images on one canvas and lets the user drag
    /// the active one into place. Each image is also added to a NorrotraMultiImage, which receives
    /// the rounded offset when a drag ends.
    /// </summary>
    public class NorrotraMultiImageAlignControl : UserControl
    {
        /// <summary>
        /// Pointer position in image coordinates at mouse-down; each move event measures the drag
        /// against it.
        /// </summary>
        PointF lastDragPos = Point.Empty;
        /// <summary>
        /// Alpha given to the active image; SetActiveImage restores 1.0 on the image it replaces.
        /// </summary>
        float selectedAlpha = 0.7f;
        
        ImbadaImageControl pictureBoxNorrotra;
        List<OverlayObjImage> overlayImages;
        /// <summary>
        /// Index into overlayImages of the active image, also passed as the image index to
        /// multiImage.UpdateOffset.
        /// </summary>
        int activeImageIndex;

        OverlayObjImage activeOverlayObjImage;

        bool activeDrag;
        /// <summary>
        /// Location of the active overlay at mouse-down; every move event computes an absolute
        /// position from it rather than adding to the previous move.
        /// </summary>
        PointF currentActivePos;

        bool moveOnlyHorizontal;
        bool moveOnlyVertical;

        NorrotraMultiImage multiImage;

        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// InitializeData must run first so the lists exist, and InitializeComponent must run
        /// before InitializeCustomComponent because the first canvas bitmap takes this.Size, which
        /// is 621 by 413 after InitializeComponent.
        /// </summary>
        public NorrotraMultiImageAlignControl()
        {
            InitializeData();
            InitializeComponent();
            InitializeCustomComponent();
        }

        /// <summary>
        /// ClearAll also calls this, which creates a fresh multiImage and list, so a
        /// NorrotraMultiImage fetched earlier through GetMultiImage no longer receives offsets.
        /// </summary>
        void InitializeData()
        {
            multiImage = new NorrotraMultiImage();
            overlayImages = new List<OverlayObjImage>();

            activeDrag = false;
            moveOnlyHorizontal = false;
            moveOnlyVertical = false;

            activeImageIndex = 0;
            activeOverlayObjImage = null;

            lastDragPos = Point.Empty;
            currentActivePos = PointF.Empty;
        }

        /// <summary>
        /// Setting true clears MoveOnlyVertical so at most one lock holds; setting false leaves the
        /// other flag as it is.
        /// </summary>
        public bool MoveOnlyHorizontal 
        {
            get
            {
                return moveOnlyHorizontal;
            }
            set
            {
                moveOnlyHorizontal = value;
                if (moveOnlyHorizontal)
                {
                    moveOnlyVertical = false;
                }
            }
        }

        /// <summary>
        /// Mirror of MoveOnlyHorizontal: setting true clears the horizontal lock.
        /// </summary>
        public bool MoveOnlyVertical 
        {
            get
            {
                return moveOnlyVertical;
            }
            set
            {
                moveOnlyVertical = value;
                if (moveOnlyVertical)
                {
                    moveOnlyHorizontal = false;
                }
            }
        }

        /// <summary>
        /// Returns the live list; adding or removing entries here does not touch multiImage or the
        /// canvas.
        /// </summary>
        public List<OverlayObjImage> OverlayImages
        {
            get
            {
                return overlayImages;
            }
        }

        void InitializeCustomComponent()
        {
            this.SuspendLayout();

            pictureBoxNorrotra = new ImbadaImageControl();
            pictureBoxNorrotra.Dock = System.Windows.Forms.DockStyle.Fill;
            // Blank canvas the size of the control at this point; SetSize replaces it.
            pictureBoxNorrotra.Image = new Bitmap(this.Size.Width, this.Size.Height);

            // The mouse handlers go on the inner image control because it fills this control and
            // receives the events.
            pictureBoxNorrotra.AddOverlayObjectEditedCallBack(new OverlayObjectEditedCallBack(OverlayObjectEditedCallBack));
            pictureBoxNorrotra.MouseMove += new MouseEventHandler(NorrotraMultiImageAlignControl_MouseMove);
            pictureBoxNorrotra.MouseDown += new MouseEventHandler(NorrotraMultiImageAlignControl_MouseDown);
            pictureBoxNorrotra.MouseUp += new MouseEventHandler(NorrotraMultiImageAlignControl_MouseUp);

            this.Controls.Add(pictureBoxNorrotra);

            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Clears the canvas overlays and redraws, then resets every field, including the active
        /// image and any drag in progress.
        /// </summary>
        public void ClearAll()
        {
            pictureBoxNorrotra.ClearOverlayList();
            pictureBoxNorrotra.UpdateScale();

            InitializeData();
        }

        public void Redraw()
        {
            pictureBoxNorrotra.UpdateScale();
        }

        public NorrotraMultiImage GetMultiImage()
        {
            return multiImage;
        }

        public void SetSize(Size aSize)
        {
            // Only the backing bitmap changes; overlay images keep their locations.
            pictureBoxNorrotra.Image = new Bitmap(aSize.Width, aSize.Height);
        }

        /// <summary>
        /// The new image is placed at alocation in both views and becomes active, so the previously
        /// active image returns to full opacity.
        /// </summary>
        public void AddImage(Bitmap anImage, Point alocation)
        {
            multiImage.AddImage(anImage, alocation);

            OverlayObjImage tempOVI = new OverlayObjImage();
            tempOVI.TheBitmap = anImage;
            tempOVI.Location = alocation;
            
            pictureBoxNorrotra.AddOverlayObject(tempOVI);
            overlayImages.Add(tempOVI);
            
            SetActiveImage(overlayImages.Count-1);
            pictureBoxNorrotra.UpdateScale();
        }

        public void MoveActiveImage(int deltaX, int deltaY)
        {
            // Does nothing when no image is active.
            if (activeOverlayObjImage != null)
            {
                PointF tempLocation = activeOverlayObjImage.Location;
                // The overlay location changes and multiImage receives the rounded offset.
                PointF newLocation = new PointF(tempLocation.X + deltaX, tempLocation.Y + deltaY);
                activeOverlayObjImage.Location = newLocation;
                // Example: a location of (10.4, 3.6) moved by (2, -1) becomes (12.4, 2.6), and
                // multiImage gets (12, 3).
                multiImage.UpdateOffset(activeImageIndex, Point.Round(newLocation));

                pictureBoxNorrotra.UpdateScale();
            }
        }

        public OverlayObjImage ActiveImage()
        {
            return activeOverlayObjImage;
        }

        /// <summary>
        /// After a removal the last image in the list becomes active. With no images left,
        /// SetActiveImage ignores index -1 and no image is active.
        /// </summary>
        public void RemoveActiveImage()
        {
            if (activeOverlayObjImage != null)
            {
                // The overlay leaves both lists by reference and multiImage by its bitmap, and the
                // field is cleared so the SetActiveImage call below does not reset the removed
                // image's alpha.
                overlayImages.Remove(activeOverlayObjImage);
                pictureBoxNorrotra.OverlayObjectList.Remove(activeOverlayObjImage);
                multiImage.RemoveImage(activeOverlayObjImage.TheBitmap);
                activeOverlayObjImage = null;
            }
            
            SetActiveImage(overlayImages.Count - 1);
        }

        public void SetActiveImage(int anImageIndex)
        {
            // Out-of-range indices, including -1 from an empty list, leave the active image
            // unchanged.
            if (anImageIndex >= 0 && anImageIndex < overlayImages.Count)
            {
                if (activeOverlayObjImage != null)
                {
                    activeOverlayObjImage.Alpha = 1.0f;
                }
                
                activeImageIndex = anImageIndex;
                activeOverlayObjImage = overlayImages[activeImageIndex];
                activeOverlayObjImage.Alpha = selectedAlpha;
            }
        }

        void OverlayObjectEditedCallBack(IOverlayObj anoverlayobj, InteractiveOverlayEditCommands editcommand)
        {
        } //callback

        private void NorrotraMultiImageAlignControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //Drag
            if (activeDrag && activeOverlayObjImage != null)
            {
                //Get point
                PointF invCalcPoint = (PointF)pictureBoxNorrotra.ScaleTrans.invScalePoint(e.Location);

                // Example: a drag starting at (100, 50) with the image at (10, 10) gives (-30, 10)
                // when the pointer is at (130, 40), so the image moves to (40, 0), or to (40, 10)
                // when only horizontal moves are allowed.
                float tempX = lastDragPos.X - invCalcPoint.X;
                float tempY = lastDragPos.Y - invCalcPoint.Y;

                if (moveOnlyHorizontal)
                {
                    tempY = 0;
                }
                else if (moveOnlyVertical)
                {
                    tempX = 0;
                }

                PointF newPos = new PointF(currentActivePos.X - tempX, currentActivePos.Y - tempY);
                activeOverlayObjImage.Location = newPos;
                // The multiImage offset is not updated here; mouse-up writes it.
                pictureBoxNorrotra.UpdateScale();
            }
        } //MouseMove

        private void NorrotraMultiImageAlignControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A second left press during a drag is ignored, and no drag starts without an active
            // image.
            if (e.Button == System.Windows.Forms.MouseButtons.Left &&
                !activeDrag && activeOverlayObjImage != null)
            {
                lastDragPos = (PointF)pictureBoxNorrotra.ScaleTrans.invScalePoint(e.Location);
                currentActivePos = activeOverlayObjImage.Location;              
                
                activeDrag = true;
            }
        } //MouseDown

        private void NorrotraMultiImageAlignControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Any left release ends the drag and writes the active image's rounded location,
                // even when no drag was started.
                activeDrag = false;
                if (activeOverlayObjImage != null)
                {
                    multiImage.UpdateOffset(activeImageIndex, Point.Round(activeOverlayObjImage.Location));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "NorrotraMultiImageAlignControl";
            this.Size = new System.Drawing.Size(621, 413);
            this.ResumeLayout(false);
        }
    }
}
