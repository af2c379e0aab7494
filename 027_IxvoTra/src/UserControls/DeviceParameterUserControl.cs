/*
 * Shows one numeric camera parameter as a slider plus an Auto checkbox and keeps both in step with
 * the camera in both directions. User changes go through SetValueParameter or SetAutoParameter.
 * These copy the camera's current parameter, change one field and send it back with
 * SetDeviceParameter. When the core reports a finished SetDeviceParameter command for the same
 * parameter name, ParseDeviceParameter reloads range, value and auto state through Async.UI. While
 * it writes them, the slider callback and checkbox handler are detached.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ElbeRen;
using GuiTools.ToolBox;

using IxvoTra.Camera;

namespace IxvoTra.UserControls
{
    public partial class DeviceParameterUserControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Matched against finished commands and used to look the parameter up again on each
        /// change.
        /// </summary>
        private string devicePropertyName = null;
        private MeldatroCore theMeldatroCore = null;
        /// <summary>
        /// Pixels left between group box and slider: a 400-wide group box gives a 390-wide slider.
        /// </summary>
        private int sliderMargin = 10;

        public DeviceParameterUserControl(DeviceParameter aDeviceParameter, MeldatroCore theMeldatroCore)
        {
            this.theMeldatroCore = theMeldatroCore;
            this.devicePropertyName = aDeviceParameter.ParameterName;
            InitializeComponent();
            this.imbadaSliderValue.Name = "Value";
            this.imbadaSliderValue.Size = new System.Drawing.Size(groupBox1.Width - sliderMargin, this.imbadaSliderValue.Height);
            this.imbadaSliderValue.UpdateSliderScale();
            this.groupBox1.Text = aDeviceParameter.ParameterName;
            // Runs before the callback and checkbox handler are attached here, so writing the
            // first value sends nothing to the camera.
            this.ParseDeviceParameter(aDeviceParameter);
            this.imbadaSliderValue.RegisterParameterChangedCallback(this.ParameterSliderChanged);
            checkBoxAuto.CheckedChanged += new EventHandler(CheckBoxAutoCheckedChanged);

            this.theMeldatroCore.TheMeldatroCoreEventHandler += new MeldatroCore.MeldatroCoreEventHandlerDel(theMeldatroCore_TheMeldatroCoreEventHandler);

        }

        public GuiTools.ToolBox.ImbadaSlider ImbadaSliderValue
        {
            get { return this.imbadaSliderValue; }
        }

        /// <summary>
        /// Reacts only to a finished SetDeviceParameter command whose parameter has this control's
        /// name; every other core event is ignored.
        /// </summary>
        void theMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            if ((args.EventType == MeldatroCoreEventArgs.EventTypes.FinishedCameraCommand)
                && (args.CameraCommand != null)
                && (args.CameraCommand.Type == CameraCommand.Types.SetDeviceParameter)
                && (args.CameraCommand.Parameter != null)
                && (args.CameraCommand.Parameter.ParameterName == this.devicePropertyName))
            {
                ElbeRen.Async.Async.UI(() =>
                {
                    this.ParseDeviceParameter(args.CameraCommand.Parameter);
                }, this, true);
            }
        }

        /// <summary>
        /// Non-numeric parameters leave the control unchanged.
        /// </summary>
        private void ParseDeviceParameter(DeviceParameter aDeviceParameter)
        {
            // NOTE: only show numeric parameters
            if (aDeviceParameter.IsNumericParameter)
            {
                // Unregistered while Min, Max and Value are written, then registered again after
                // the scale update.
                imbadaSliderValue.RegisterParameterChangedCallback(null);
                imbadaSliderValue.MinValue = aDeviceParameter.Min;
                imbadaSliderValue.MaxValue = aDeviceParameter.Max;
                imbadaSliderValue.StepSize = 1;
                imbadaSliderValue.Value = aDeviceParameter.ValueInt;
                this.imbadaSliderValue.Size = new System.Drawing.Size(groupBox1.Width - sliderMargin, this.imbadaSliderValue.Height);

                imbadaSliderValue.UpdateSliderScale();
                imbadaSliderValue.RegisterParameterChangedCallback(this.ParameterSliderChanged);
                // Detached so that setting Checked below raises no CheckedChanged into
                // SetAutoParameter; it is attached again once the auto state is set.
                checkBoxAuto.CheckedChanged -= new EventHandler(CheckBoxAutoCheckedChanged);
                // For this camera type, Auto false disables and clears the checkbox and leaves the
                // slider as it was. Other types use only StatusAutoManual. In both cases a checked
                // box disables the slider.
                if (theMeldatroCore.TheMicroscopeCamera.CameraType == MicroscopeCamera.CameraTypes.UEyeUi149xLeC)
                {
                    if (aDeviceParameter.Auto)
                    {
                        if (aDeviceParameter.StatusAutoManual)
                        {
                            checkBoxAuto.Checked = true;
                            imbadaSliderValue.Enabled = false;
                        }
                        else
                        {
                            checkBoxAuto.Checked = false;
                            imbadaSliderValue.Enabled = true;
                        }
                    }
                    else
                    {
                        checkBoxAuto.Enabled = false;
                        checkBoxAuto.Checked = false;
                    }
                }
                else
                {
                    if (aDeviceParameter.StatusAutoManual)
                    {
                        checkBoxAuto.Checked = true;
                        imbadaSliderValue.Enabled = false;
                    }
                    else
                    {
                        checkBoxAuto.Checked = false;
                        imbadaSliderValue.Enabled = true;
                    }
                }
                checkBoxAuto.CheckedChanged += new EventHandler(CheckBoxAutoCheckedChanged);
            }
        }

        private void CheckBoxAutoCheckedChanged(object sender, EventArgs e)
        {
            this.SetAutoParameter(checkBoxAuto.Checked);
        }

        /// <summary>
        /// Slider width is the group box width minus sliderMargin; the group box fills the control,
        /// so this reruns on each resize.
        /// </summary>
        public void UpdateScale()
        {
            if (this.imbadaSliderValue != null)
            {
                this.imbadaSliderValue.Size = new System.Drawing.Size(groupBox1.Width - sliderMargin, this.imbadaSliderValue.Height);
                imbadaSliderValue.UpdateSliderScale();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.UpdateScale();
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.UpdateScale();
        }

        /// <summary>
        /// The cast truncates: a slider value of 12.7 is sent as 12.
        /// </summary>
        private void ParameterSliderChanged(double avalue)
        {
            this.SetValueParameter((int)avalue);
        }

        /// <summary>
        /// Changes a copy of the camera's current parameter. A value that checkParameterValue
        /// rejects is dropped without sending, and so is any change when the parameter is missing
        /// or not numeric.
        /// </summary>
        private void SetValueParameter(int avalue)
        {
            DeviceParameter currentDeviceParameter = this.theMeldatroCore.TheMicroscopeCamera.GetDeviceParameter(this.devicePropertyName);
            if (currentDeviceParameter != null && currentDeviceParameter.IsNumericParameter)
            {
                DeviceParameter newDeviceParameter = new DeviceParameter(currentDeviceParameter);
                if (newDeviceParameter.checkParameterValue(avalue))
                {
                    newDeviceParameter.ValueInt = avalue;
                    this.theMeldatroCore.TheMicroscopeCamera.SetDeviceParameter(newDeviceParameter);
                    this.theMeldatroCore.TheMicroscopeCamera.GetDeviceParameter(this.devicePropertyName);
                }
            }
        }

        /// <summary>
        /// Same copy-and-send pattern as SetValueParameter, changing only StatusAutoManual and with
        /// no value check.
        /// </summary>
        private void SetAutoParameter(bool avalue)
        {
            DeviceParameter currentDeviceParameter = this.theMeldatroCore.TheMicroscopeCamera.GetDeviceParameter(this.devicePropertyName);
            if (currentDeviceParameter != null && currentDeviceParameter.IsNumericParameter)
            {
                DeviceParameter newDeviceParameter = new DeviceParameter(currentDeviceParameter);
                newDeviceParameter.StatusAutoManual = avalue;
                this.theMeldatroCore.TheMicroscopeCamera.SetDeviceParameter(newDeviceParameter);
                this.theMeldatroCore.TheMicroscopeCamera.GetDeviceParameter(this.devicePropertyName);
            }
        }

        /// <summary>
        /// For the designer: no core is set and no handlers are attached, so the slider and
        /// checkbox send nothing to a camera.
        /// </summary>
        public DeviceParameterUserControl()
        {
            InitializeComponent();
            this.imbadaSliderValue.Name = "Value";
            this.groupBox1.Text = "Unknown";
        }
    }
}
