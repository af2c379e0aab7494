namespace GuiTools
{
    partial class ImbadaImageForm
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// </summary>
        private void InitializeComponent()
        {
            GuiTools.NorrotraDisplayImageList imbadaDisplayImageList1 = new GuiTools.NorrotraDisplayImageList();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelImageInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelPixelInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelProcessinThread = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelTimeDateInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.imbadaImageControlListUserControl = new GuiTools.ImbadaImageControlList();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(610, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelImageInfo,
            this.toolStripStatusLabelPixelInfo,
            this.toolStripStatusLabelProcessinThread,
            this.toolStripStatusLabelTimeDateInfo});
            this.statusStrip1.Location = new System.Drawing.Point(0, 442);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(610, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip";
            // 
            // toolStripStatusLabelImageInfo
            // 
            this.toolStripStatusLabelImageInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelImageInfo.Name = "toolStripStatusLabelImageInfo";
            this.toolStripStatusLabelImageInfo.Size = new System.Drawing.Size(59, 17);
            this.toolStripStatusLabelImageInfo.Text = "imageInfo";
            // 
            // toolStripStatusLabelPixelInfo
            // 
            this.toolStripStatusLabelPixelInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelPixelInfo.Name = "toolStripStatusLabelPixelInfo";
            this.toolStripStatusLabelPixelInfo.Size = new System.Drawing.Size(53, 17);
            this.toolStripStatusLabelPixelInfo.Text = "pixelInfo";
            // 
            // toolStripStatusLabelProcessinThread
            // 
            this.toolStripStatusLabelProcessinThread.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelProcessinThread.Name = "toolStripStatusLabelProcessinThread";
            this.toolStripStatusLabelProcessinThread.Size = new System.Drawing.Size(82, 17);
            this.toolStripStatusLabelProcessinThread.Text = "ProcessingInfo";
            // 
            // toolStripStatusLabelTimeDateInfo
            // 
            this.toolStripStatusLabelTimeDateInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelTimeDateInfo.Name = "toolStripStatusLabelTimeDateInfo";
            this.toolStripStatusLabelTimeDateInfo.Size = new System.Drawing.Size(76, 17);
            this.toolStripStatusLabelTimeDateInfo.Text = "TimeDateInfo";
            // 
            // imbadaImageControlListUserControl
            // 
            this.imbadaImageControlListUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imbadaImageControlListUserControl.Image = null;
            this.imbadaImageControlListUserControl.ImbadaDisplayImageList = imbadaDisplayImageList1;
            this.imbadaImageControlListUserControl.Location = new System.Drawing.Point(0, 24);
            this.imbadaImageControlListUserControl.Name = "imbadaImageControlListUserControl";
            this.imbadaImageControlListUserControl.OverlayObjectList = null;
            this.imbadaImageControlListUserControl.Size = new System.Drawing.Size(610, 418);
            this.imbadaImageControlListUserControl.TabIndex = 2;
            // 
            // ImbadaImageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(610, 464);
            this.Controls.Add(this.imbadaImageControlListUserControl);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "ImbadaImageForm";
            this.Text = "Imbada Image From";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelPixelInfo;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelImageInfo;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelProcessinThread;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelTimeDateInfo;
        private ImbadaImageControlList imbadaImageControlListUserControl;
    }
}
