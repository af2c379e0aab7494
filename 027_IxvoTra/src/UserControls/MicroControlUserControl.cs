/*
 * Panel that switches a status LED and sets an illumination LED level through the shared
 * MeldatroCore. While no core is assigned, Init builds nothing. Once the base class's
 * TheMeldatroCore setter runs Init again, it creates a button and a 0–255 slider and places them
 * in FlowLayoutPanel1. Clicks and slider moves go to the core as requests. The shown state changes
 * only when the core raises events reporting a result, which are handed to Async.UI to update the
 * button text or the slider.
 */
#region

using System;
using System.Windows.Forms;
using GuiTools.ToolBox;
using ElbeRen.Async;
using IxvoTra.Micro;
#endregion

namespace IxvoTra.UserControls
{
    public class MicroControlUserControl:UserControlBase
    {
        private Button buttonStatusLed;
        /// <summary>
        /// Last LED state reported by the core, not the last one requested; each click asks for the
        /// opposite of this value.
        /// </summary>
        private bool statusLedOn;

        private ImbadaSlider imbadaSliderIlluminationLed;
        /// <summary>
        /// Last illumination level reported by the core; it is also the slider's starting value
        /// when Init builds the slider.
        /// </summary>
        private int illuminationLedValue;

        public MicroControlUserControl()
	    {

        }

        public MicroControlUserControl(string aName) : base(aName)
        {
        }

        protected override void Init()
        {
            // Recomputes the width margins from the panel's current size before they are used for
            // the new controls below.
            Initbase();
            Height = 150;

            // With no core yet, as during base construction, no controls are built and the size
            // handler is not attached, so the handlers below never see null controls.
            if (theMeldatroCore != null)
            {
                buttonStatusLed = GetButton("Status Led off", WidthMarginHalf);
                buttonStatusLed.Click += ButtonStatusLedGreenClick;


                imbadaSliderIlluminationLed = new ImbadaSlider
                {
                    ParameterNameLabelText = "Illumnination LED",
                    MaxValue = 255,
                    MinValue = 0,
                    StepSize = 1,
                    Value = illuminationLedValue,
                    ValueStringFormat = "0",
                    Width = WidthMarginFull
                };

                imbadaSliderIlluminationLed.UpdateSliderScale();

                imbadaSliderIlluminationLed.RegisterParameterChangedCallback(IlluminationSliderChanged);

                FlowLayoutPanel1.Controls.Clear();
                FlowLayoutPanel1.Controls.Add(buttonStatusLed);
                FlowLayoutPanel1.Controls.Add(imbadaSliderIlluminationLed);
                FlowLayoutPanel1.SizeChanged += FlowLayoutPanel1_SizeChanged;
            }

        }

        void FlowLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            UpdateWidthMargins();

            imbadaSliderIlluminationLed.Width = WidthMarginFull;
            imbadaSliderIlluminationLed.UpdateSliderScale();
            buttonStatusLed.Width = WidthMarginHalf;
        }

        private void IlluminationSliderChanged(double aValue)
        {
            if (theMeldatroCore != null)
            {
                // The slider's double is truncated to int; with step 1 over 0..255 it is normally
                // a whole number already.
                theMeldatroCore.SetIlluminationLed((int) aValue);
            }
        }

       

        void ButtonStatusLedGreenClick(object sender, EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                // The button text does not change here; it changes only when the core reports back
                // with FinishedSetStatusLed or MicroRecivedInfo.
                theMeldatroCore.SetStatusLed(!statusLedOn);
            }
        }

       

        protected override void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            switch (args.EventType)
            {
                case MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo:

                    if (args.MicroInfo != null)
                    {
                        statusLedOn = args.MicroInfo.StatusLed;
                        Async.UI(UpdateFields, this, false);   
                    }
                    break;

                case MeldatroCoreEventArgs.EventTypes.FinishedSetStatusLed:

                    // A value of int.MinValue is ignored; any other value counts as on when above
                    // zero, e.g. 0 gives off and 128 gives on.
                    if (args.LedValue > int.MinValue)
                    {
                        statusLedOn = (args.LedValue > 0);
                        Async.UI(UpdateStatusLed, this, false);
                    }
                    break;

                case MeldatroCoreEventArgs.EventTypes.FinishedSetIlluminationLed:
                    if (args.LedValue > int.MinValue)
                    {
                        illuminationLedValue = args.LedValue;
                        Async.UI(UpdateIlluminationLed, this, false);
                    }
                    break;
            }
        }

        private void UpdateFields()
        {
            UpdateStatusLed();
        }

        private void UpdateStatusLed()
        {
            buttonStatusLed.Text = statusLedOn ? "Status LED is ON" : "Status LED is OFF";
        }

        private void UpdateIlluminationLed()
        {
            imbadaSliderIlluminationLed.Value = illuminationLedValue;
        }
    }
}
