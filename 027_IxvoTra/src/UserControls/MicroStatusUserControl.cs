/*
 * Shows the status of a connected micro controller as a panel of labels, and lets the user request
 * a status update or change four stored configuration values. Until a MeldatroCore is assigned the
 * panel stays empty. Assigning one builds a button and fourteen labels and subscribes to the
 * core's event. Core events of interest are each mapped to a label update handed to Async.UI with
 * this control, and the label helpers set both the text and a bold or regular font. Label widths
 * follow the panel width and are recomputed on every resize.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GuiTools;
using ElbeRen.Async;

#endregion

namespace IxvoTra.UserControls {
	/// <summary>
	/// Description of MicroStatusUserControl.
	/// </summary>
	public class MicroStatusUserControl : UserControl {
		#region Constants
		/// <summary>
		/// Label prefixes shared by label creation and by the helpers that rewrite the text, so a
		/// label keeps the same prefix after every update.
		/// </summary>
		const string StrEnd1Step = "End1 step.: ";
		const string StrEnd2 = "End2: ";
		const string StrEnd3LinAct = "End3 lin.: ";
		const string StrStatusLed = "Status LED: ";
		const string StrIllLed = "Illumination Led: ";
		const string StrPower = "Power: "; 
		#endregion

		#region Fields
		/// <summary>
		/// Core the control reads events from and sends commands to; it is null until
		/// TheMeldatroCore is set, and every command path checks for null first.
		/// </summary>
		private MeldatroCore theMeldatroCore;
		private Button GetStatus;
		private Label labelApp;
		private Label labelVersion;
		private Label labelTemp;
		private Label labelPower;
		private Label labelStatusLed;
		private Label labelIlluminationLed;
		private Label labelEndSwitch1Stepper;
		private Label labelEndSwitch2;
		private Label labelEndSwitch3LinAct;
		private Label labelPushButtons;
		private Label labelMicroConfigW1;
		private Label labelMicroConfigW2;
		private Label labelMicroConfigCameraOffset;
		private Label labelMicroConfigEjectOffset;
		/// <summary>
		/// Font pair for the on/off highlighting, derived from labelApp's font in Init; the label
		/// helpers need both, so they must not run before a core has been assigned.
		/// </summary>
		private Font defaultFont;
		private Font boldFont;
		/// <summary>
		/// Widths for labels spanning the full, half or third of the panel, each minus 6 pixels;
		/// UpdateWidthMargins recomputes them from the panel width.
		/// </summary>
		protected int  WidthMarginFull;
		protected int  WidthMarginHalf;
		protected int  WidthMarginThird; 
		#endregion

		#region Constructor
		public MicroStatusUserControl() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			
			// Runs after InitializeComponent because the margins read flowLayoutPanel1.Width,
			// which exists only once the designer code has run.
			Init();
		} 
		#endregion

		#region Methods
		/// <summary>
		/// Runs once from the constructor and again whenever TheMeldatroCore is set. Without a core
		/// only the paint styles and margins are applied. The button, labels and their handlers are
		/// created only once a core is present, so every handler that touches a label is wired
		/// after that label exists.
		/// </summary>
		void Init() {
			// Double buffering, with all painting done in WM_PAINT and by the control itself,
			// reduces flicker when many labels change at once.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);

			UpdateWidthMargins();

			if (theMeldatroCore != null) {
				theMeldatroCore.TheMeldatroCoreEventHandler += theMeldatroCore_TheMeldatroCoreEventHandler;

				// With the designer panel width of 365 the button is 359 pixels wide, while App
				// and Version get 355 here and 359 after the first resize.
				GetStatus = UserControlBase.GetButton("Get status", flowLayoutPanel1.Width - 6);
				GetStatus.Click += GetStatusClick;

				labelApp = UserControlBase.GetLabel("App: ", flowLayoutPanel1.Width - 10);
				labelVersion = UserControlBase.GetLabel("Version: ", flowLayoutPanel1.Width - 10);
				labelTemp = UserControlBase.GetLabel("Temp: ", WidthMarginHalf);
				labelPower = UserControlBase.GetLabel(StrPower, WidthMarginHalf); 
				labelStatusLed = UserControlBase.GetLabel(StrStatusLed, flowLayoutPanel1.Width / 2 - 6);
				labelIlluminationLed = UserControlBase.GetLabel(StrIllLed, flowLayoutPanel1.Width / 2 - 6);
				labelEndSwitch1Stepper = UserControlBase.GetLabel(StrEnd1Step, flowLayoutPanel1.Width / 3 - 6);
				labelEndSwitch2 = UserControlBase.GetLabel(StrEnd2, flowLayoutPanel1.Width / 3 - 6);
				labelEndSwitch3LinAct = UserControlBase.GetLabel(StrEnd3LinAct, flowLayoutPanel1.Width / 3 - 6);
				labelPushButtons = UserControlBase.GetLabel("Push buttons: ", WidthMarginFull);
				labelMicroConfigW1 = UserControlBase.GetLabel("W1: ", WidthMarginThird);
				labelMicroConfigW2 = UserControlBase.GetLabel("W2: ", WidthMarginThird);
				labelMicroConfigCameraOffset = UserControlBase.GetLabel("Camera offset: ", WidthMarginThird);
				labelMicroConfigEjectOffset = UserControlBase.GetLabel("Eject offset: ", WidthMarginThird);

				// Clearing first removes the controls an earlier Init put in the panel; the order
				// of the adds sets the flow order on screen.
				flowLayoutPanel1.Controls.Clear();
				flowLayoutPanel1.Controls.Add(GetStatus);
				flowLayoutPanel1.Controls.Add(labelApp);
				flowLayoutPanel1.Controls.Add(labelVersion);
				flowLayoutPanel1.Controls.Add(labelTemp);
				flowLayoutPanel1.Controls.Add(labelPower);
				flowLayoutPanel1.Controls.Add(labelStatusLed);
				flowLayoutPanel1.Controls.Add(labelIlluminationLed);
				flowLayoutPanel1.Controls.Add(labelEndSwitch1Stepper);
				flowLayoutPanel1.Controls.Add(labelEndSwitch2);
				flowLayoutPanel1.Controls.Add(labelEndSwitch3LinAct);
				flowLayoutPanel1.Controls.Add(labelPushButtons);
				flowLayoutPanel1.Controls.Add(labelMicroConfigW1);
				flowLayoutPanel1.Controls.Add(labelMicroConfigW2);
				flowLayoutPanel1.Controls.Add(labelMicroConfigCameraOffset);
				flowLayoutPanel1.Controls.Add(labelMicroConfigEjectOffset);

				// The fonts are derived only after the labels exist, because they copy labelApp's
				// font.
				boldFont = new Font(labelApp.Font, FontStyle.Bold);
				defaultFont = new Font(labelApp.Font, FontStyle.Regular);

				labelMicroConfigW1.DoubleClick += LabelMicroConfigW1DoubleClick;
				labelMicroConfigW2.DoubleClick += LabelMicroConfigW2DoubleClick;
				labelMicroConfigCameraOffset.DoubleClick += LabelMicroConfigCameraOffsetDoubleClick;
				labelMicroConfigEjectOffset.DoubleClick += LabelMicroConfigEjectOffsetDoubleClick;
				// Resize handling is wired last, once every control it resizes exists.
				flowLayoutPanel1.SizeChanged += FlowLayoutPanel1SizeChanged;
			}
		}

		/// <summary>
		/// Uses integer division, so a panel width of 365 gives Full 359, Half 182 - 6 = 176 and
		/// Third 121 - 6 = 115.
		/// </summary>
		void UpdateWidthMargins() {
			WidthMarginFull = flowLayoutPanel1.Width - 6;
			WidthMarginHalf = flowLayoutPanel1.Width / 2 - 6;
			WidthMarginThird = flowLayoutPanel1.Width / 3 - 6;
		}
		
		/// <summary>
		/// Only wired after Init has created every control, so none of the fields below is null
		/// here; the LED labels get WidthMarginHalf, the same value Init computed for them.
		/// </summary>
		void FlowLayoutPanel1SizeChanged(object sender, EventArgs e) {
			UpdateWidthMargins();

			GetStatus.Width = WidthMarginFull;
			labelApp.Width = WidthMarginFull;
			labelVersion.Width = WidthMarginFull;
			labelTemp.Width = WidthMarginHalf;
			labelPower.Width = WidthMarginHalf;
			labelStatusLed.Width = WidthMarginHalf;
			labelIlluminationLed.Width = WidthMarginHalf;
			labelEndSwitch1Stepper.Width = WidthMarginThird;
			labelEndSwitch2.Width = WidthMarginThird;
			labelEndSwitch3LinAct.Width = WidthMarginThird;
			labelPushButtons.Width = WidthMarginFull;

			labelMicroConfigW1.Width = WidthMarginThird;
			labelMicroConfigW2.Width = WidthMarginThird;
			labelMicroConfigCameraOffset.Width = WidthMarginThird;
			labelMicroConfigEjectOffset.Width = WidthMarginThird;
		}

		/// <summary>
		/// Asks for an integer and sends it to the core only when the dialog returns OK and a core
		/// is still set; the label text is not changed here and is only rewritten by
		/// SetConfigLabel.
		/// </summary>
		void LabelMicroConfigCameraOffsetDoubleClick(object sender, EventArgs e) {
			IntegerPickerForm ipf = new IntegerPickerForm();
			ipf.Text = "Camera offset [micro steps]";

			if (ipf.ShowDialog() == DialogResult.OK && theMeldatroCore != null) {
				theMeldatroCore.SetMicroConfigCameraOffset(ipf.TheInteger());
			}
		}

		void LabelMicroConfigEjectOffsetDoubleClick(object sender, EventArgs e) {
			IntegerPickerForm ipf = new IntegerPickerForm();
			ipf.Text = "Eject offset [micro steps]";

			if (ipf.ShowDialog() == DialogResult.OK && theMeldatroCore != null) {
				theMeldatroCore.SetMicroConfigEjectOffset(ipf.TheInteger());
			}
		}

		/// <summary>
		/// Same pattern as the offset handlers, sending the well 2 position.
		/// </summary>
		void LabelMicroConfigW2DoubleClick(object sender, EventArgs e) {
			IntegerPickerForm ipf = new IntegerPickerForm();
			ipf.Text = "Well 2 location [micro steps]";

			if (ipf.ShowDialog() == DialogResult.OK && theMeldatroCore != null) {
				theMeldatroCore.SetMicroConfigWell2Pos(ipf.TheInteger());
			}
		}

		void LabelMicroConfigW1DoubleClick(object sender, EventArgs e) {
			IntegerPickerForm ipf = new IntegerPickerForm();
			ipf.Text = "Well 1 location [micro steps]";
		
			if (ipf.ShowDialog() == DialogResult.OK && theMeldatroCore != null) {
				theMeldatroCore.SetMicroConfigWell1Pos(ipf.TheInteger());
			}
		}

		/// <summary>
		/// Touches no label directly; every label change is wrapped in Async.UI with this control.
		/// Event types not listed, and the listed cases with no body, change nothing.
		/// </summary>
		void theMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args) {

			switch (args.EventType) {
				case MeldatroCoreEventArgs.EventTypes.MicroConnected:

					break;
				case MeldatroCoreEventArgs.EventTypes.MicroDisconnected:

					break;
				case MeldatroCoreEventArgs.EventTypes.MicroReady:
					break;
				case MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo:
					// A received info refreshes nearly every label at once through ParseMicroInfo.
					Async.UI(() => { ParseMicroInfo(args.MicroInfo); }, this);
					break;
				case MeldatroCoreEventArgs.EventTypes.EndSwitch1StepperChanged:
					// args.SwitchValue follows SwitchLabel's rule: a value above 0 reads off, 0 or
					// below reads on.
					Async.UI(() => { SwitchLabel(labelEndSwitch1Stepper, StrEnd1Step, args.SwitchValue); }, this);
					break;
				case MeldatroCoreEventArgs.EventTypes.HitEndSwitch1Stepper:
					break;
				case MeldatroCoreEventArgs.EventTypes.EndSwitch2:
					Async.UI(() => { SwitchLabel(labelEndSwitch2, StrEnd2, args.SwitchValue); }, this);
					break;
				case MeldatroCoreEventArgs.EventTypes.EndSwitch3LinActChanged:
					Async.UI(() => { SwitchLabel(labelEndSwitch3LinAct, StrEnd3LinAct, args.SwitchValue); }, this);
					break;
				case MeldatroCoreEventArgs.EventTypes.HitEndSwitch3LinActChanged:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedGoHomeCassetteCommand:
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedGoHomeCameraCommand:
					break;
				// Finished and manual LED changes share one update; the status LED only shows on
				// or off, so any LedValue above 0 counts as on, while the illumination LED below
				// shows the number itself.
				case MeldatroCoreEventArgs.EventTypes.FinishedSetStatusLed:
				case MeldatroCoreEventArgs.EventTypes.ManualSetStatusLed:
					Async.UI(() => { LedLabelOnOff(labelStatusLed, StrStatusLed, args.LedValue > 0); }, this);
					break;
				case MeldatroCoreEventArgs.EventTypes.FinishedSetIlluminationLed:
				case MeldatroCoreEventArgs.EventTypes.ManualSetIlluminationLed:
					Async.UI(() => { LedLabel(labelIlluminationLed, StrIllLed, args.LedValue); }, this);
					break;
				case MeldatroCoreEventArgs.EventTypes.EasyDriverPowerChanged:
					Async.UI(() => { PowerLabelOnOff (labelPower, StrPower, args.EasyDriverPower); }, this);
					break;
				// The config labels are refreshed from the config carried with the event rather
				// than from a new info.
				case MeldatroCoreEventArgs.EventTypes.FinishedSetMicroConfigAndSaveToEeprom:
					Async.UI(() => { SetConfigLabel(args.MircoEepromConfig); }, this);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A null info leaves App and Version at unknown, Temp and Push buttons at their bare
		/// prefixes, and every other label unchanged. Otherwise it fills every label, including the
		/// four config labels through SetConfigLabel.
		/// </summary>
		void ParseMicroInfo(IxvoTra.Micro.MicroInfo aMicroInfo) {

			string versionString = "Version: unknown";
			string appString = "App: unknown";
			string tempString = "Temp: ";
			string pushButtonsString = "Push buttons:  ";

			if (!(aMicroInfo == null)) {
				appString = "App: " + aMicroInfo.MicroAppName + " SN: " + aMicroInfo.SerialNumber;
				versionString = "Fw: " + aMicroInfo.FirmwareVersion.ToString() + " " + aMicroInfo.SvnString + " PCB: " + aMicroInfo.PcbVersion;
				tempString += aMicroInfo.Temperature.ToString() + "C";
				
				// The same power label is also rewritten by EasyDriverPowerChanged events in the
				// handler.
				PowerLabelOnOff (labelPower, StrPower, aMicroInfo.LinActPower);
				LedLabelOnOff(labelStatusLed, StrStatusLed, aMicroInfo.StatusLed);
				LedLabel(labelIlluminationLed, StrIllLed, aMicroInfo.IllLed);
				SwitchLabel(labelEndSwitch1Stepper, StrEnd1Step, aMicroInfo.End1Stepper);
				SwitchLabel(labelEndSwitch2, StrEnd2, aMicroInfo.End2);
				SwitchLabel(labelEndSwitch3LinAct, StrEnd3LinAct, aMicroInfo.End3LinAct);

				// Push buttons use the same inverted reading as the end switches: Sw1 = 1 gives "1
				// : off", and Sw1 = 0 gives "1 : on".
				pushButtonsString += "   1 : " + (aMicroInfo.Sw1 > 0 ? "off" : "on");
				pushButtonsString += "    2 : " + (aMicroInfo.Sw2 > 0 ? "off" : "on");

				SetConfigLabel(aMicroInfo.MircoEepromConfig);

			}

			labelApp.Text = appString;
			labelVersion.Text = versionString;
			labelTemp.Text = tempString;
			labelPushButtons.Text = pushButtonsString;

		}

		/// <summary>
		/// A null config resets all four labels to their bare prefixes.
		/// </summary>
		void SetConfigLabel(IxvoTra.Micro.MircoEepromConfig aMircoEepromConfig) {
			string w1String = "W1: ";
			string w2String = "W2: ";
			string cameraOffsetString = "Camera offset: ";
			string ejectOffsetString = "Eject offset: ";

			if (!(aMircoEepromConfig == null)) {
				w1String += aMircoEepromConfig.MicroStepsWell1.ToString();
				w2String += aMircoEepromConfig.MicroStepsWell2.ToString();
				cameraOffsetString += aMircoEepromConfig.MicroStepsCameraOffset.ToString();
				// Int32.MinValue marks an eject offset with no value and is shown as NAN; any
				// other value, including negatives, is printed as is.
				if (aMircoEepromConfig.MicroStepsEjectOffset > Int32.MinValue) {
					ejectOffsetString += aMircoEepromConfig.MicroStepsEjectOffset.ToString();
				} else {
					ejectOffsetString += "NAN";
				}
			}

			labelMicroConfigW1.Text = w1String;
			labelMicroConfigW2.Text = w2String;
			labelMicroConfigCameraOffset.Text = cameraOffsetString;
			labelMicroConfigEjectOffset.Text = ejectOffsetString;

		}

		/// <summary>
		/// Values above 0 read off in the regular font, and 0 or below read on in bold; for example
		/// SwitchLabel(labelEndSwitch2, StrEnd2, 0) gives a bold "End2: on".
		/// </summary>
		void SwitchLabel(Label aLabel, string aText, int aValue) {
			aLabel.Text = aText + (aValue > 0 ? "off" : "on");
			aLabel.Font = aValue > 0 ? defaultFont : boldFont;
		}

		/// <summary>
		/// On is shown in bold, off in the regular font.
		/// </summary>
		void LedLabelOnOff(Label aLabel, string aText, bool aValue) {
			aLabel.Text = aText + (aValue ? "on" : "off");
			aLabel.Font = aValue ? boldFont : defaultFont;
		}

		/// <summary>
		/// The opposite highlighting to LedLabelOnOff: off is bold and on is regular.
		/// </summary>
		void PowerLabelOnOff(Label aLabel, string aText, bool aValue) {
			aLabel.Text = aText + (aValue ? "on" : "off");
			aLabel.Font = aValue ? defaultFont : boldFont;
		}

		/// <summary>
		/// Shows the raw value after an extra space, so 128 gives "Illumination Led:  128" in bold;
		/// 0 and below are regular.
		/// </summary>
		void LedLabel(Label aLabel, string aText, int aValue) {
			aLabel.Text = aText + " " + aValue.ToString();
			aLabel.Font = aValue > 0 ? boldFont  : defaultFont;
		}


		#endregion

		#region Properties
		/// <summary>
		/// Setting the core rebuilds the panel; Init is handed to Async.UI with this control rather
		/// than called directly, since it creates and adds controls.
		/// </summary>
		public MeldatroCore TheMeldatroCore {
			get { return theMeldatroCore; }
			set { theMeldatroCore = value;
				Async.UI(() => {Init();}, this);
		    }
		} 
		#endregion

		#region Event handlers
		/// <summary>
		/// Only sends the request; labels change when a later core event reaches the handler.
		/// </summary>
		void GetStatusClick(object sender, EventArgs e) {
			if (theMeldatroCore != null) {
				theMeldatroCore.RequestStatus();
			}
		} 
		#endregion

		#region Dispose
		/// <summary>
		/// Stops receiving core events when the window handle goes away, so the handler no longer
		/// updates labels of a destroyed control.
		/// </summary>
		protected override void DestroyHandle() {
			if (theMeldatroCore != null) {
				theMeldatroCore.TheMeldatroCoreEventHandler -= theMeldatroCore_TheMeldatroCoreEventHandler;
			}
			base.DestroyHandle();
		}

		/// <summary>
		/// Lets an owner unsubscribe explicitly, with the same effect as DestroyHandle.
		/// </summary>
		public void RemoveEventLister() {
			if (theMeldatroCore != null) {
				theMeldatroCore.TheMeldatroCoreEventHandler -= theMeldatroCore_TheMeldatroCoreEventHandler;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Dock Fill on both the group box and the panel makes the panel follow the control's size,
		/// which is what raises the SizeChanged handler.
		/// </summary>
		private void InitializeComponent() {
			this.groupBoxMicroStatus = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.groupBoxMicroStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxMicroStatus
			// 
			this.groupBoxMicroStatus.Controls.Add(this.flowLayoutPanel1);
			this.groupBoxMicroStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxMicroStatus.Location = new System.Drawing.Point(0, 0);
			this.groupBoxMicroStatus.Name = "groupBoxMicroStatus";
			this.groupBoxMicroStatus.Size = new System.Drawing.Size(371, 251);
			this.groupBoxMicroStatus.TabIndex = 0;
			this.groupBoxMicroStatus.TabStop = false;
			this.groupBoxMicroStatus.Text = "Status";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(365, 232);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// MicroStatusUserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxMicroStatus);
			this.Name = "MicroStatusUserControl";
			this.Size = new System.Drawing.Size(371, 251);
			this.groupBoxMicroStatus.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Variable declaration
		private IContainer components;
		private GroupBox groupBoxMicroStatus;
		private FlowLayoutPanel flowLayoutPanel1;
		#endregion
	}
}
