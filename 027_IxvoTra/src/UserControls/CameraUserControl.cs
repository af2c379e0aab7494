/*
 * Builds four camera buttons, each click forwarding to one core method: auto exposure, single
 * capture, start or stop streaming, and saving an image. Init creates the buttons and wires events
 * only when a core is present. The streaming button's label is read back from the core's
 * CameraContinousCapture flag after each toggle. A panel size change resets every button to the
 * full margin width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ElbeRen;

using IxvoTra.Camera;

namespace IxvoTra.UserControls
{
    public class CameraUserControl : UserControlBase
    {
        #region Private members
        private Button buttonGrabImage;
        private Button buttonContinousCapture;
        private Button buttonSaveImage;
        private Button buttonAutoExposure;
        #endregion

        #region "Constructors"
        public CameraUserControl()
        {
        }
        public CameraUserControl(string aName)
            : base(aName)
        {
        }

        #endregion

        #region "Private functions"
        protected override void Init()
        {
            Initbase();
            this.Height = 160;
            if (this.theMeldatroCore != null)
            {
                // Core events go to the override below, which handles none of them here.
                this.theMeldatroCore.TheMeldatroCoreEventHandler += new MeldatroCore.MeldatroCoreEventHandlerDel(TheMeldatroCore_TheMeldatroCoreEventHandler);

                buttonAutoExposure = UserControlBase.GetButton("Auto Expose", WidthMarginFull);
                buttonAutoExposure.Click += new EventHandler(ButtonAutoExposureClick);

                buttonGrabImage = UserControlBase.GetButton("Update Image", WidthMarginFull);
                buttonGrabImage.Click += new EventHandler(ButtonGrabImageClick);

                buttonContinousCapture = UserControlBase.GetButton("Start Streaming", WidthMarginFull);
                buttonContinousCapture.Click += new EventHandler(ButtonContinousCaptureClick);

                buttonSaveImage = UserControlBase.GetButton("Save Image", WidthMarginFull);
                buttonSaveImage.Click += new EventHandler(ButtonSaveImageClick);
                // Makes the label match the core's streaming flag from the start, rather than the
                // text given above.
                UpdateButtonContinousCapture();

                // Clearing first means a repeated Init leaves no earlier controls behind; the
                // order of the Add calls sets the order of the buttons in the flow panel.
                this.FlowLayoutPanel1.Controls.Clear();
                this.FlowLayoutPanel1.Controls.Add(buttonAutoExposure);
                this.FlowLayoutPanel1.Controls.Add(buttonGrabImage);
                this.FlowLayoutPanel1.Controls.Add(buttonContinousCapture);
                this.FlowLayoutPanel1.Controls.Add(buttonSaveImage);
                this.FlowLayoutPanel1.SizeChanged += new EventHandler(FlowLayoutPanel1SizeChanged);
            }
        }

        /// <summary>
        /// UpdateWidthMargins runs first so that WidthMarginFull reflects the new panel size before
        /// it is copied to each button.
        /// </summary>
        private void FlowLayoutPanel1SizeChanged(object sender, EventArgs e)
        {
            this.UpdateWidthMargins();
            this.buttonAutoExposure.Width = WidthMarginFull;
            this.buttonGrabImage.Width = WidthMarginFull;
            this.buttonContinousCapture.Width = WidthMarginFull;
            this.buttonSaveImage.Width = WidthMarginFull;
        }

        /// <summary>
        /// The message box is shown as soon as the core call returns; no result is checked here.
        /// </summary>
        private void ButtonAutoExposureClick(object sender, EventArgs e)
        {
            if (this.theMeldatroCore != null)
            {
                this.theMeldatroCore.CalculateCentroidAndRunAutoExposureAsync();
                MessageBox.Show("Auto Exposure Complete");
            }
        }

        private void ButtonSaveImageClick(object sender, EventArgs e)
        {
            if (this.theMeldatroCore != null)
            {
                this.theMeldatroCore.SaveImage();
            }
        }

        /// <summary>
        /// Chooses stop or start from the core's current flag, then rereads the flag for the label.
        /// The text therefore follows what the core reports, not what was requested.
        /// </summary>
        private void ButtonContinousCaptureClick(object sender, EventArgs e)
        {
            if (this.theMeldatroCore != null)
            {
                if (this.theMeldatroCore.CameraContinousCapture)
                {
                    this.theMeldatroCore.CameraStopContinousCapture();
                }
                else
                {
                    this.theMeldatroCore.CameraStartContinousCapture();
                }
            }
            this.UpdateButtonContinousCapture();
        }


        private void UpdateButtonContinousCapture()
        {
            if (this.theMeldatroCore != null)
            {
                if (this.theMeldatroCore.CameraContinousCapture)
                {
                    this.buttonContinousCapture.Text = "Stop Streaming";
                }
                else
                {
                    this.buttonContinousCapture.Text = "Start Streaming";
                }
            }
        }

        #endregion "Private functions"

        #region "Internal event handlers"

        /// <summary>
        /// Empty: no core event changes this control.
        /// </summary>
        protected override void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
        }


        #endregion

        #region "Public functions"

        private void ButtonGrabImageClick(object sender, EventArgs e)
        {
            if (this.theMeldatroCore != null)
            {
                this.theMeldatroCore.CameraCaptureImage();
            }
        }
        #endregion
    }
}
