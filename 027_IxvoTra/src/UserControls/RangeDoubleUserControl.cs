/*
 * Group box with one slider that edits a single numeric camera parameter. The second constructor
 * copies the parameter's limits, step and current value into the slider. It then sends each slider
 * change to the MeldatroCore's camera under the parameter's name. Resizing keeps the slider sized
 * to the group box minus a fixed margin.
 */
#region

using System.Windows.Forms;
using GuiTools.ToolBox;
using IxvoTra.Camera;
using uEyeCamera;
using ElbeRen.Async;

#endregion

namespace IxvoTra.UserControls
{
    public partial class RangeDoubleUserControl : UserControl
    {
        /// <summary>
        /// Parameter name from the constructor; it is used as the group box title and decides how
        /// SetValueParameter sends the value.
        /// </summary>
        private string devicePropertyName;
        /// <summary>
        /// Pixels subtracted from the group box width to size the slider, e.g. 373 − 10 = 363.
        /// </summary>
        private int sliderMargin = 10;
        private MeldatroCore theMeldatroCore;

        public RangeDoubleUserControl()
        {
            InitializeComponent();

            imbadaSlider1.Name = "Value";
            groupBox1.Text = "Unknown";
        }

        public RangeDoubleUserControl(DeviceParameterDoubleRange aDeviceParameter, MeldatroCore theMeldatroCore)
        {
            this.theMeldatroCore = theMeldatroCore;
            devicePropertyName = aDeviceParameter.Name;

            InitializeComponent();

            imbadaSlider1.Name = "Value";
            imbadaSlider1.Size = new System.Drawing.Size(groupBox1.Width - sliderMargin, imbadaSlider1.Height);
            imbadaSlider1.UpdateSliderScale();
            groupBox1.Text = aDeviceParameter.Name;

            ParseDeviceParameter(aDeviceParameter);

            imbadaSlider1.RegisterParameterChangedCallback(ParameterSliderChanged);

            this.theMeldatroCore.TheMeldatroCoreEventHandler += theMeldatroCore_TheMeldatroCoreEventHandler;
          
        }

        private void theMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            
        }

        private void ParseDeviceParameter(DeviceParameterDoubleRange aDeviceParameter)
        {
            // The callback is set to null while the limits and starting value are written and is
            // restored at the end, so the camera's current value is not sent back to it through
            // ParameterSliderChanged during setup.
            imbadaSlider1.RegisterParameterChangedCallback(null);
           
            imbadaSlider1.MinValue = aDeviceParameter.Min;
            imbadaSlider1.MaxValue = aDeviceParameter.Max;
            imbadaSlider1.StepSize = aDeviceParameter.Increment;
            // The scale is rebuilt once the range and step are set and before Value is written,
            // then again after the width changes.
            imbadaSlider1.UpdateSliderScale();
            imbadaSlider1.Value = aDeviceParameter.Value;

            imbadaSlider1.Size = new System.Drawing.Size(groupBox1.Width - sliderMargin, imbadaSlider1.Height);
            imbadaSlider1.UpdateSliderScale();
            
            imbadaSlider1.RegisterParameterChangedCallback(ParameterSliderChanged);
        }

        public void UpdateScale()
        {
            // Resize events can arrive before InitializeComponent has created the slider; in that
            // case nothing is done.
            if (imbadaSlider1 != null)
            {
                imbadaSlider1.Size = new System.Drawing.Size(groupBox1.Width - sliderMargin, imbadaSlider1.Height);
                imbadaSlider1.UpdateSliderScale();
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            UpdateScale();
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateScale();
        }

        private void ParameterSliderChanged(double aValue)
        {
            SetValueParameter(aValue);
        }

        private void SetValueParameter(double aValue)
        {
            // Only this camera type acts on the value; for any other type the slider change is
            // dropped. Exposure is set in ms directly; any other parameter by its name.
            if (theMeldatroCore.TheMicroscopeCamera.CameraType == MicroscopeCamera.CameraTypes.UEyeUi149xLeC)
            {
                // The cast relies on the camera-type check above. Other parameters go through
                // SetValueParameter as an int, so 12.7 becomes 12.
                if (devicePropertyName == DeviceLib.uEye.UEyeCameraDevice.UEYE_PAR_EXPOSURE)
                    ((DeviceLib.uEye.UEyeCameraDevice) theMeldatroCore.TheMicroscopeCamera.CameraDevice)
                        .SetExposureParameter(aValue);
                else
                    theMeldatroCore.TheMicroscopeCamera.SetValueParameter((int) aValue, devicePropertyName);
            }
        }
    }
}
