/*
 * Hosts the align control filling the form, with a 1000 by 1000 canvas and dragging limited to
 * horizontal moves. Files dropped on the form or on the control are loaded in list order. Each
 * .bmp or .jpg file becomes a new image at (0, 0) and the active one, so the last file loaded ends
 * up selected. DragEnter offers a copy only for file drops.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Interfaces;
using GuiTools.OverlayObjects;
using ImageProcessing;
using System.IO;

namespace GuiTools
{
    public class NorrotraMultiImageAlignForm : Form
    {
        private NorrotraMultiImageAlignControl multiImageAlignControl;
        private IContainer components;

        public NorrotraMultiImageAlignForm()
        {
            InitializeComponent();
            InitializeCustomComponent();
        }

        void InitializeCustomComponent()
        {
            this.SuspendLayout();

            multiImageAlignControl = new NorrotraMultiImageAlignControl();
            multiImageAlignControl.Dock = System.Windows.Forms.DockStyle.Fill;
            multiImageAlignControl.AllowDrop = true;
            multiImageAlignControl.DragDrop += new DragEventHandler(NorrotraMultiImageAlignForm_DragDrop);
            multiImageAlignControl.DragEnter += new DragEventHandler(NorrotraMultiImageAlignForm_DragEnter);
            // Replaces the 621 by 413 canvas that the control creates for itself.
            multiImageAlignControl.SetSize(new Size(1000, 1000));
            multiImageAlignControl.MoveOnlyHorizontal = true;

            this.Controls.Add(multiImageAlignControl);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        void LoadImages(String[] fileList)
        {
            for (int i = 0; i < fileList.Length; i++)
            {
                string filePath = fileList[i];
                // Lower-casing lets ".JPG" match; any other extension, such as ".png" or ".jpeg",
                // is skipped without notice.
                string extension = Path.GetExtension(filePath).ToLower();

                if (extension == ".bmp" || extension == ".jpg")
                {
                    Bitmap aPartialImageUr = new Bitmap(filePath);
                    multiImageAlignControl.AddImage(aPartialImageUr, new Point(0, 0));
                }
            }
        }

        private void NorrotraMultiImageAlignForm_DragDrop(object sender, DragEventArgs e)
        {
            // DragEnter allows the drop only for file lists, so the FileDrop data here is an array
            // of paths.
            string[] fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);     
            LoadImages(fileList);
        }

        private void NorrotraMultiImageAlignForm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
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

        /// <summary>
        /// Drag handlers are wired here for the form and in InitializeCustomComponent for the
        /// control, so drops on either surface reach LoadImages.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(642, 458);
            this.Name = "NorrotraMultiImageAlignForm";
            this.Text = "NorrotraMultiImageAlignForm";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.NorrotraMultiImageAlignForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.NorrotraMultiImageAlignForm_DragEnter);
            this.ResumeLayout(false);
        }
    }
}
