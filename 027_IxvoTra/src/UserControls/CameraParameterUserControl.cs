/*
 * Adds a slider panel for the camera's Exposure parameter once the core reports that the camera is
 * ready. The event handler calls CreateExposureUserControl, which reads the camera's parameter
 * list and builds a DeviceParameterUserControl for Exposure. For one camera type it also sets a
 * display factor, a format and a unit on that control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElbeRen;
using ElbeRen.Async;
using IxvoTra.Camera;

using GuiTools.ToolBox;

namespace IxvoTra.UserControls
{
    public class CameraParameterUserControl : UserControlBase
    {

        private DeviceParameterUserControl exposureUserControl;
        private RangeDoubleUserControl uEyeExposureUserControl;

        #region "Constructors"
        public CameraParameterUserControl()
        {
        }
        public CameraParameterUserControl(string aName)
            : base(aName)
        {
        }

        #endregion

        #region "Private functions"
        /// <summary>
        /// Fills the parent before the shared base setup runs.
        /// </summary>
        protected override void Init()
        {
            Dock = DockStyle.Fill;
            Initbase();
        }

        /// <summary>
        /// The Contains check keeps a repeated CameraReady from adding a second exposure control;
        /// that case lands in the error branch, as does a camera without Exposure.
        /// </summary>
        private void CreateExposureUserControl()
        {
            List<String> parameterList = theMeldatroCore.TheMicroscopeCamera.GetParameterList();
            if ((parameterList != null)
                && parameterList.Contains("Exposure")
                && (!FlowLayoutPanel1.Controls.Contains(exposureUserControl)))
            {
                DeviceParameter aDeviceParameter = theMeldatroCore.TheMicroscopeCamera.GetDeviceParameter("Exposure");
                exposureUserControl = new DeviceParameterUserControl(aDeviceParameter, this.theMeldatroCore)
                {
                    Width = WidthMarginFull,
                };
                // For this camera type the slider gets a display factor of 0.001, three decimals
                // and a ms label; other types show whole numbers.
                if (theMeldatroCore.TheMicroscopeCamera.CameraType == MicroscopeCamera.CameraTypes.UEyeUi149xLeC)
                {
                    exposureUserControl.ImbadaSliderValue.DisplayNumberFactor = 0.001;
                    exposureUserControl.ImbadaSliderValue.ValueStringFormat = "0.000";
                    exposureUserControl.ImbadaSliderValue.ParameterNameLabelText = exposureUserControl.ImbadaSliderValue.ParameterNameLabelText + " [ms]";
                }
                else
                {
                    exposureUserControl.ImbadaSliderValue.ValueStringFormat = "0";
                }
                // Fits the slider to the group box width minus its margin after the width and
                // format changes above.
                exposureUserControl.UpdateScale();
                Async.UI(() => FlowLayoutPanel1.Controls.Add(exposureUserControl), this, false);
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Exposure control cannot be created!");
            }
        }

        #endregion

        #region "Internal event handlers"

        protected override void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            if (args.EventType == MeldatroCoreEventArgs.EventTypes.CameraReady)
            {
                CreateExposureUserControl();
            }
        }

        #endregion


    }
}
