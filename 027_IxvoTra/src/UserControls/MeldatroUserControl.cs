/*
 * Gives manual control of a cassette and a camera drive reached through the inherited
 * theMeldatroCore. Init builds the buttons and two status labels, subscribes to core events and
 * starts a timer whose ticks copy the cassette and camera state into the labels. Each button calls
 * one core macro command, and only when the core exists. The Take Cassette button sets
 * waitingForCassetteStarted, so the core's start-waiting and finish-waiting events open or close a
 * small topmost dialog that offers Cancel. MicroBusy disables the panel's controls during busy
 * phases but leaves Abort usable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ElbeRen.Async;

namespace IxvoTra.UserControls
{
    public partial class MeldatroUserControl : UserControlBase
    {
        #region Fields (13) 

        /// <summary>
        /// Poll period for the status labels: 100 ms gives about ten label refreshes per second.
        /// </summary>
        private const int RefreshIntervalMs = 100;
        Timer refreshTimer;
        Button buttonHomeCassette;
        Button buttonGoToWell1Cassette;
        Button buttonGoToWell2Cassette;
        Button buttonEjectCassette;
        Label labelCassetteStatus;
        Button buttonCameraHome;
        Button buttonCameraToTop;
        Label labelCameraStatus;
        Button buttonCaptureImages;
        Button buttonAbort;
        Form cancelForm;

        /// <summary>
        /// Set only by the Take Cassette click and cleared whenever the waiting dialog closes, so
        /// waiting events from commands started elsewhere never open the dialog.
        /// </summary>
        bool waitingForCassetteStarted;
        #endregion Fields 

        #region Constructors (2) 

        public MeldatroUserControl()
        {
        }

        public MeldatroUserControl(string aName)
            : base(aName)
        {
        }

        #endregion Constructors 

        #region Methods (19) 

        /// <summary>
        /// Controls, the timer and the resize handler are all created inside the null check, so
        /// without a core the fields stay null and nothing reads them.
        /// </summary>
        protected override void Init()
        {
            Initbase();
            Height = 275;

            if (theMeldatroCore != null)
            {
                theMeldatroCore.TheMeldatroCoreEventHandler += new MeldatroCore.MeldatroCoreEventHandlerDel(TheMeldatroCore_TheMeldatroCoreEventHandler);

                buttonHomeCassette = GetButton("Take Cassette", WidthMarginFull);
                buttonHomeCassette.Click += new System.EventHandler(this.ButtonHomeCassetteClick);

                buttonGoToWell1Cassette = GetButton("Go to well1", WidthMarginHalf);
                buttonGoToWell1Cassette.Click += new System.EventHandler(this.ButtonGoToWell1CassetteClick);

                buttonGoToWell2Cassette = GetButton("Go to well2", WidthMarginHalf);
                buttonGoToWell2Cassette.Click += new System.EventHandler(this.ButtonGoToWell2CassetteClick);

                buttonEjectCassette = GetButton("Eject Cassette", WidthMarginFull);
                buttonEjectCassette.Click += new System.EventHandler(this.ButtonEjectCassetteClick);

                labelCassetteStatus = GetLabel("", WidthMarginFull);

                buttonCameraHome = GetButton("Home Camera", WidthMarginFull);
                buttonCameraHome.Click += new System.EventHandler(this.ButtonCameraHomeClick);

                buttonCameraToTop = GetButton("Camera to top", WidthMarginFull);
                buttonCameraToTop.Click += new System.EventHandler(this.ButtonCameraToTopClick);

                labelCameraStatus = GetLabel("", WidthMarginFull);

                buttonCaptureImages = GetButton("Capture Images", WidthMarginFull);
                buttonCaptureImages.Click += new System.EventHandler(this.ButtonCaptureImagesClick);

                buttonAbort = GetButton("Abort", WidthMarginFull);
                buttonAbort.Click += new System.EventHandler(this.ButtonAbortCassetteClick);

                // Clearing first keeps a repeated Init from stacking duplicate controls, and the
                // order of the adds is the order the controls appear in the panel.
                FlowLayoutPanel1.Controls.Clear();
                FlowLayoutPanel1.Controls.Add(buttonHomeCassette);
                FlowLayoutPanel1.Controls.Add(buttonGoToWell1Cassette);
                FlowLayoutPanel1.Controls.Add(buttonGoToWell2Cassette);
                FlowLayoutPanel1.Controls.Add(buttonEjectCassette);
                FlowLayoutPanel1.Controls.Add(labelCassetteStatus);
                FlowLayoutPanel1.Controls.Add(buttonCameraHome);
                FlowLayoutPanel1.Controls.Add(buttonCameraToTop);
                FlowLayoutPanel1.Controls.Add(labelCameraStatus);
                FlowLayoutPanel1.Controls.Add(buttonCaptureImages);
                FlowLayoutPanel1.Controls.Add(buttonAbort);

                // Disposes any timer from an earlier Init so two timers never tick at once.
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Dispose();
                }
                refreshTimer = new System.Windows.Forms.Timer { Interval = RefreshIntervalMs };
                refreshTimer.Tick += new System.EventHandler(this.RefreshTimerTick);
                refreshTimer.Start();

                FlowLayoutPanel1.SizeChanged += new EventHandler(FlowLayoutPanel1SizeChanged);
            }
        }

        /// <summary>
        /// Recomputes the margin widths and reapplies them to every control, so any control added
        /// in Init must also be listed here to follow resizing.
        /// </summary>
        private void FlowLayoutPanel1SizeChanged(object sender, EventArgs e)
        {
            UpdateWidthMargins();

            buttonHomeCassette.Width = WidthMarginFull;
            buttonGoToWell1Cassette.Width = WidthMarginHalf;
            buttonGoToWell2Cassette.Width = WidthMarginHalf;
            buttonEjectCassette.Width = WidthMarginFull;
            labelCassetteStatus.Width = WidthMarginFull;
            buttonCameraHome.Width = WidthMarginFull;
            buttonCameraToTop.Width = WidthMarginFull;
            labelCameraStatus.Width = WidthMarginFull;
            buttonCaptureImages.Width = WidthMarginFull;
            buttonAbort.Width = WidthMarginFull;
        }
        private void RefreshTimerTick(object sender, System.EventArgs e)
        {
            UpdateFields();
        }
        /// <summary>
        /// Runs on the UI thread because it is driven by a Windows Forms timer. A label whose
        /// device object is null keeps its previous text, which is empty at first.
        /// </summary>
        private void UpdateFields()
        {
            if (theMeldatroCore != null)
            {
                if (theMeldatroCore.TheCassette != null)
                {
                    labelCassetteStatus.Text = "Cassette state: " + theMeldatroCore.TheCassette.State.ToString();
                }
                if (theMeldatroCore.TheCameraDrive != null)
                {
                    labelCameraStatus.Text = "Camera state: " + theMeldatroCore.TheCameraDrive.State.ToString();
                }
            }
        }
        private void ButtonCameraHomeClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandCameraHomeAsync();
            }
        }
        private void ButtonCameraToTopClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandCameraToTipAsync();
            }
        }
        private void ButtonCaptureImagesClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandCameraCaptureImagesAsync();
            }
        }
        private void ButtonEjectCassetteClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandCassetteEjectAsync();
            }
        }
        /// <summary>
        /// Abort is the one command whose button MicroBusy never disables, so it can still be
        /// pressed while the others are locked.
        /// </summary>
        private void ButtonAbortCassetteClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandAbort();
            }
        }

        private void ButtonGoToWell1CassetteClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandCassetteGoToWell1Async();
            }
        }
        private void ButtonGoToWell2CassetteClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.MacroCommandCassetteGoToWell2Async();
            }
        }
        private void ButtonHomeCassetteClick(object sender, System.EventArgs e)
        {
            if (theMeldatroCore != null)
            {
                // The flag is set before the command starts, so a StartedWaitingForCassette event
                // raised while the call is still running already finds it true.
                waitingForCassetteStarted = true;
                theMeldatroCore.MacroCommandCassetteWaitForCassetteAndHomeAsync(); 
            }
        }
        /// <summary>
        /// Only the two waiting events are handled and only while the flag is set. The dialog work
        /// is passed to Async.UI with this control instead of being run inside the handler.
        /// </summary>
        protected override void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            switch (args.EventType)
            {
                case MeldatroCoreEventArgs.EventTypes.StartedWaitingForCassette:
                    if (waitingForCassetteStarted)
                    {
                        Async.UI(new Dlg(ShowWaitingForCassetteMessage), this, true);
                    }
                    break;
                case MeldatroCoreEventArgs.EventTypes.FinishedWaitingForCassette:
                    if (waitingForCassetteStarted)
                    {
                        Async.UI(new Dlg(CloseWaitingForCassetteMessage), this, true);
                    }
                    break;
                default:
                    break;
            }
        }
        private void CloseWaitingForCassetteMessage()
        {
            CloseCancelForm();
        }
        /// <summary>
        /// Builds a new dialog on each start-waiting event and opens it with Show rather than
        /// ShowDialog, so the rest of the panel and the status timer keep running while it is open.
        /// Example: Take Cassette sets the flag, the core reports StartedWaitingForCassette, and
        /// this form appears until the core reports FinishedWaitingForCassette or the user cancels.
        /// </summary>
        private void ShowWaitingForCassetteMessage()
        {
            cancelForm = new Form
            {
                Size = new Size(300, 200),
                Text = "Waiting for Cassette",
                TopMost = true
            };

            var panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown
            };

            Label label = GetLabel("Please insert Cassette", 280);
            label.Height = 40;

            Button button = GetButton("Cancel", 280);
            button.Click += new EventHandler(ButtonCancelFormCancelClick);

            cancelForm.FormClosing += new FormClosingEventHandler(CancelFormFormClosing);

            cancelForm.Controls.Add(panel);
            panel.Controls.Add(label);
            panel.Controls.Add(button);

            cancelForm.Show();
        }
        /// <summary>
        /// FormClosing fires for every way the dialog closes: the Cancel button, CloseCancelForm
        /// and the window's own close box. So each close tells the core to cancel waiting and
        /// clears the flag.
        /// </summary>
        void CancelFormFormClosing(object sender, FormClosingEventArgs e)
        {
            theMeldatroCore.CancelWaitForCassette();
            waitingForCassetteStarted = false;
        }
        /// <summary>
        /// Cancels the wait and then closes the dialog. Because closing raises FormClosing,
        /// CancelWaitForCassette is called a second time on this path.
        /// </summary>
        void ButtonCancelFormCancelClick(object sender, EventArgs e)
        {
            theMeldatroCore.CancelWaitForCassette();
            CloseCancelForm();
        }
        /// <summary>
        /// The IsDisposed check skips a dialog that has already closed, since a form opened with
        /// Show is disposed when it closes. The flag is cleared either way, so later waiting events
        /// will not reopen the dialog.
        /// </summary>
        private void CloseCancelForm()
        {
            if ((cancelForm != null) && (!cancelForm.IsDisposed))
            {
                Async.UI(new Dlg(delegate { cancelForm.Close(); }), this, false);
            }
            waitingForCassetteStarted = false;
        }
        /// <summary>
        /// With true, every control in the panel except Abort is disabled; with false, all of them
        /// are enabled again.
        /// </summary>
        public void MicroBusy(bool b)
        {
            foreach (Control c in FlowLayoutPanel1.Controls)
            {
                if (c != buttonAbort)
                {
                    c.Enabled = !b;
                }
            }
        }

        /// <summary>
        /// Stops the timer before the base disposal so no tick runs against labels that are being
        /// torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Methods 
    }
}
