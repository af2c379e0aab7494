/*
 * Shows image controls side by side in an ImbadaParallelImagesControl on the right of a split
 * container, with a fixed left panel holding the zoom buttons. Controls are added through
 * AddImageControlToParallelControl. The buttons change the zoom factor in steps and rescale, and
 * any resize of the form or of the right panel refits the controls.
 */
using System.Windows.Forms;
using GuiTools.OverlayObjects;

namespace GuiTools
{
	public partial class ImbadaImageZoomForm : Form
	{
        private ImbadaParallelImagesControl theImbadaParallelImagesControl;
        /// <summary>
        /// Step for both buttons. From the start value 2.0, thirty presses of + reach about 8.0.
        /// The label's F1 format hides the rounding of repeated additions, showing 2.2 rather than
        /// 2.2000000000000002.
        /// </summary>
        private double zoomIncrement = 0.2d;
        
		public ImbadaImageZoomForm()
		{
			InitializeComponent();
            InitCustomComponents();
            UpdateZoomLabel();
		}

        private void InitCustomComponents() {
            this.SuspendLayout();
            theImbadaParallelImagesControl = new ImbadaParallelImagesControl();
            theImbadaParallelImagesControl.Dock = DockStyle.Fill;
            theImbadaParallelImagesControl.zoomFactor = 2.0;
            splitContainer1.Panel2.Controls.Add(theImbadaParallelImagesControl);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Adds the control, scales it, then refits all controls into the panel.
        /// </summary>
        public void AddImageControlToParallelControl(ImbadaImageControl anImbadaImageControl) {
            theImbadaParallelImagesControl.AddImbadaParallelImageControl(anImbadaImageControl);
            theImbadaParallelImagesControl.UpdateScale(anImbadaImageControl);
            theImbadaParallelImagesControl.AutomaticSizeFillOne();
        }
        
        void ButtonZoomIncreaseClick(object sender, System.EventArgs e)
        {
            // Increases only while the factor is below 8.0; the decrease handler lowers it only
            // while it is above 0.4.
            if (theImbadaParallelImagesControl.ZoomFactor < 8.0) {
                theImbadaParallelImagesControl.ZoomFactor += zoomIncrement;
                UpdateZoomLabel();
                theImbadaParallelImagesControl.UpdateScale();
            }
        }
        void ButtonZoomDecreaseClick(object sender, System.EventArgs e)
        {
            if (theImbadaParallelImagesControl.ZoomFactor > 0.4) {
                theImbadaParallelImagesControl.ZoomFactor -= zoomIncrement;
                UpdateZoomLabel();
                theImbadaParallelImagesControl.UpdateScale();
            }
        }
        
        private void UpdateZoomLabel() {
            labelZoom.Text = theImbadaParallelImagesControl.ZoomFactor.ToString("F1");
        }
        void SplitContainer1Panel2Resize(object sender, System.EventArgs e)
        {
            // The field can still be null here, because the designer attaches this handler before
            // it sets the container's size, and InitCustomComponents has not run yet.
            if (theImbadaParallelImagesControl != null) {
                theImbadaParallelImagesControl.AutomaticSizeFillOne();
            }
        }
        
	    void ImbadaImageZoomFormResize(object sender, System.EventArgs e)
	    {
	        if (theImbadaParallelImagesControl != null) {
	            theImbadaParallelImagesControl.AutomaticSizeFillOne();
            }
	    }
	    	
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
	}
}
