/*
 * A panel for driving one stepper motor by hand. Once a motor is assigned, Init builds jog
 * buttons, two sleep checkboxes and status labels inside the flow panel, and starts a timer.
 * Button and checkbox handlers call the motor's delegates only when both the motor and that
 * delegate are set, then refresh the labels at once. The timer calls UpdateFields every 50 ms, so
 * the labels and checkboxes keep following the motor's state between clicks. Until a motor is set,
 * Init builds nothing and UpdateFields does nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ElbeRen.Async;

namespace IxvoTra.UserControls {
  public class StepperUserControl : UserControl {
    /// <summary>
    /// At 50 ms the labels refresh about twenty times a second.
    /// </summary>
    private const int RefreshIntervalMs = 50;
    private Timer refreshTimer;
    private StepperMotor theStepperMotor;
    private Button goButton;
    private Button goCwSmallButton;
    private Button goCwMediumButton;
    private Button goCwLargeButton;
    private Button goCcwSmallButton;
    private Button goCcwMediumButton;
    private Button goCcwLargeButton;
    private Button goHomeButton;
    private Button setToZeroButton;
    private CheckBox sleepAfterGo;
    private CheckBox sleepStepperDriver;
    private Label labelCurrentMicroPosition;
    private Label labelCurrentDirection;
    private Label labelCurrentTotalRevs;
    private Label labelAbsolutePositionMicroStep;
    private Label labelMicroSteppingFactor;
    private Label labelMicroStepsPerRev;
    private Label labelStepperDelayUs;
    private IContainer components;
    private GroupBox groupBox1;
    private FlowLayoutPanel flowLayoutPanelStepperMotor;
    /// <summary>
    /// Micro-step count passed to the home command and shown on the Home button; the three move
    /// sizes below are the micro steps sent by the CW and CCW jog buttons.
    /// </summary>
    private int homeMicroSteps = 1000;
    private int smallMove = 1;
    private int mediumMove = 16;
    private int largeMove = 32;

    public StepperUserControl() {
      InitializeComponent();
      // No motor exists yet here, so Init only sets the paint styles; the controls are built when
      // TheStepperMotor is assigned.
      Init();
    }

    public StepperMotor TheStepperMotor {
      get { return theStepperMotor; }

      set {
        theStepperMotor = value;
        // Init and UpdateFields go through Async.UI with this control, since they create controls
        // and a timer and write the labels; the setter itself only stores the motor.
        Async.UI(new Dlg(() => {
          Init();
          UpdateFields();
        }), this, false);
      }
    }

    public int HomeMicroSteps {
      get { return homeMicroSteps; }

      set {
        homeMicroSteps = value;
        // Init runs again so the Home button caption picks up the new count; it rebuilds every
        // button and restarts the timer, and does nothing beyond the paint styles while no motor
        // is set.
        Init();
      }
    }

    private void SetName(string aName) {
      groupBox1.Text = aName;
    }

    /// <summary>
    /// Can run many times: each call clears the flow panel, adds freshly made controls and replaces
    /// the timer.
    /// </summary>
    private void Init() {
      SetStyle(ControlStyles.DoubleBuffer, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.UserPaint, true);

      if (theStepperMotor != null) {
        SetName(theStepperMotor.Name);

        // Labels take the full panel width less 7 and buttons a third less 7; with the designer
        // width of 306 that gives 299 and 102 - 7 = 95, leaving room for three buttons per row.
        var width = flowLayoutPanelStepperMotor.Width - 7;
        var third = flowLayoutPanelStepperMotor.Width / 3 - 7;

        goButton = UserControlBase.GetButton("Go", third);
        goButton.Click += GoButtonClick;
        setToZeroButton = UserControlBase.GetButton("Set to zero", third);
        setToZeroButton.Click += SetToZeroButtonClick;
        goHomeButton = UserControlBase.GetButton("Home" + homeMicroSteps, third);
        goHomeButton.Click += GoHomeButtonClick;
        goCwSmallButton = UserControlBase.GetButton("CW " + smallMove, third);
        goCwSmallButton.Click += GoCwSmallButtonClick;
        goCwMediumButton = UserControlBase.GetButton("CW " + mediumMove, third);
        goCwMediumButton.Click += GoCwMediumButtonClick;
        goCwLargeButton = UserControlBase.GetButton("CW " + largeMove, third);
        goCwLargeButton.Click += GoCwLargeButtonClick;
        goCcwSmallButton = UserControlBase.GetButton("CCW " + smallMove, third);
        goCcwSmallButton.Click += GoCcwSmallButtonClick;
        goCcwMediumButton = UserControlBase.GetButton("CCW " + mediumMove, third);
        goCcwMediumButton.Click += GoCcwMediumButtonClick;
        goCcwLargeButton = UserControlBase.GetButton("CCW " + largeMove, third);
        goCcwLargeButton.Click += GoCcwLargeButtonClick;

        sleepAfterGo = new CheckBox {
          AutoSize = true,
          Text = "Sleep after go",
          Font = new Font(Font.Name, 10),
        };
        sleepAfterGo.CheckedChanged += SleepAfterGoCheckedChanged;

        // Checked is set in the initializer, before the handler is attached below, so building the
        // box sends no sleep command.
        sleepStepperDriver = new CheckBox {
          AutoSize = true,
          Text = "Sleep stepper driver",
          Font = new Font(Font.Name, 10),
          Checked = true,
        };
        sleepStepperDriver.CheckedChanged += SleepStepperDriverCheckedChanged;

        labelStepperDelayUs = UserControlBase.GetLabel("", width);
        labelCurrentMicroPosition = UserControlBase.GetLabel("", width);
        labelCurrentDirection = UserControlBase.GetLabel("", width);
        labelCurrentTotalRevs = UserControlBase.GetLabel("", width);
        labelAbsolutePositionMicroStep = UserControlBase.GetLabel("", width);
        labelMicroSteppingFactor = UserControlBase.GetLabel("", width);
        labelMicroStepsPerRev = UserControlBase.GetLabel("", width);

        flowLayoutPanelStepperMotor.Controls.Clear();
        flowLayoutPanelStepperMotor.Controls.Add(goButton);
        flowLayoutPanelStepperMotor.Controls.Add(setToZeroButton);
        flowLayoutPanelStepperMotor.Controls.Add(goHomeButton);
        flowLayoutPanelStepperMotor.Controls.Add(goCwSmallButton);
        flowLayoutPanelStepperMotor.Controls.Add(goCwMediumButton);
        flowLayoutPanelStepperMotor.Controls.Add(goCwLargeButton);
        flowLayoutPanelStepperMotor.Controls.Add(goCcwSmallButton);
        flowLayoutPanelStepperMotor.Controls.Add(goCcwMediumButton);
        flowLayoutPanelStepperMotor.Controls.Add(goCcwLargeButton);
        flowLayoutPanelStepperMotor.Controls.Add(sleepAfterGo);
        flowLayoutPanelStepperMotor.Controls.Add(sleepStepperDriver);
        flowLayoutPanelStepperMotor.Controls.Add(labelStepperDelayUs);
        flowLayoutPanelStepperMotor.Controls.Add(labelCurrentMicroPosition);
        flowLayoutPanelStepperMotor.Controls.Add(labelCurrentTotalRevs);
        flowLayoutPanelStepperMotor.Controls.Add(labelAbsolutePositionMicroStep);
        flowLayoutPanelStepperMotor.Controls.Add(labelCurrentDirection);
        flowLayoutPanelStepperMotor.Controls.Add(labelMicroSteppingFactor);
        flowLayoutPanelStepperMotor.Controls.Add(labelMicroStepsPerRev);
        // Double-clicking the delay label opens the dialog that sets a new stepper delay.
        labelStepperDelayUs.DoubleClick += LabelStepperDelayUsOnDoubleClick;

        // The old timer is stopped and disposed before a new one is made, so repeated Init calls
        // never leave two timers ticking.
        if (refreshTimer != null) {
          refreshTimer.Stop();
          refreshTimer.Dispose();
        }
        // This is the Windows Forms timer, so Tick, and with it UpdateFields, runs on the UI
        // thread.
        refreshTimer = new Timer { Interval = RefreshIntervalMs };
        refreshTimer.Tick += RefreshTimerTick;
        refreshTimer.Start();
      }
    }

    private void GoHomeButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoHomeCommand(StepperMotor.Directions.Clockwise, homeMicroSteps);
        UpdateFields();
      }
    }

    private void SetToZeroButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null) {
        theStepperMotor.ResetToZero();
        UpdateFields();
      }
    }

    private void SleepStepperDriverCheckedChanged(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.SleepStepperDriver != null) {
        theStepperMotor.SleepStepperDriver(sleepStepperDriver.Checked);
        UpdateFields();
      }
    }

    private void SleepAfterGoCheckedChanged(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.SleepAfterGoDel != null) {
        theStepperMotor.SleepAfterGoDel(sleepAfterGo.Checked);
        UpdateFields();
      }
    }

    private void GoCcwLargeButtonClick(object sender, EventArgs e) {
      // Each jog handler checks the motor and its delegate, sends a fixed step count, then
      // refreshes the labels without waiting for the next tick.
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoCommand(StepperMotor.Directions.CounterClockwise, largeMove);
        UpdateFields();
      }
    }

    private void GoCcwMediumButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoCommand(StepperMotor.Directions.CounterClockwise, mediumMove);
        UpdateFields();
      }
    }

    private void GoCcwSmallButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoCommand(StepperMotor.Directions.CounterClockwise, smallMove);
        UpdateFields();
      }
    }

    private void GoCwLargeButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoCommand(StepperMotor.Directions.Clockwise, largeMove);
        UpdateFields();
      }
    }

    private void GoCwMediumButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoCommand(StepperMotor.Directions.Clockwise, mediumMove);
        UpdateFields();
      }
    }

    private void GoCwSmallButtonClick(object sender, EventArgs e) {
      if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
        theStepperMotor.GoCommand(StepperMotor.Directions.Clockwise, smallMove);
        UpdateFields();
      }
    }

    private void GoButtonClick(object sender, EventArgs e) {
      var form = new StepperGoPickerForm {Text = "Micro steps to go"};
      // The command is sent only on OK and only if the motor and its GoCommand are set.
      if (form.ShowDialog() == DialogResult.OK) {
        if (theStepperMotor != null && theStepperMotor.GoCommand != null) {
          var command = form.TheStepperCommand();
          theStepperMotor.GoCommand(command.Direction, command.MicroSteps);
        }
      }
      // Runs whether the dialog was confirmed or cancelled.
      UpdateFields();
    }

    private void LabelStepperDelayUsOnDoubleClick(object sender, EventArgs e) {
      var form = new IntegerPickerForm {Text = "Stepper delay in [us]"};
      // The entered value goes to SetStepperDelay only on OK; the label then shows the motor's
      // StepDelayUs on the next UpdateFields.
      if (form.ShowDialog() == DialogResult.OK) {
        if (theStepperMotor != null && theStepperMotor.SetStepperDelay != null) {
          theStepperMotor.SetStepperDelay(form.TheInteger());
        }
      }
      UpdateFields();
    }

    private void RefreshTimerTick(object sender, EventArgs e) {
      UpdateFields();
    }

    private void UpdateFields() {
      // labelStepperDelayUs stays null until Init has run with a motor, which also means the other
      // labels and both checkboxes are not yet built.
      if (theStepperMotor == null || labelStepperDelayUs == null) {
        return;
      }
      labelStepperDelayUs.Text = "Current stepper delay [us]: " + theStepperMotor.StepDelayUs;
      labelCurrentMicroPosition.Text = "Current micro position: " + theStepperMotor.CurrentMicroPosition;
      labelCurrentDirection.Text = "Current direction: " + theStepperMotor.CurrentDirection;
      labelCurrentTotalRevs.Text = "Current total revs.: " + theStepperMotor.CurrentTotalRev;
      var text = "Absolute micro position: " + theStepperMotor.CurrentAbsoluteMicroPosition;
      // The millimetre part is added only when the motor reports a number; for example 12.5
      // becomes " [12.500mm]" with three decimals.
      if (!double.IsNaN(theStepperMotor.CurrentAbsolutePositionMm)) {
        text += " [" + theStepperMotor.CurrentAbsolutePositionMm.ToString("F3") + "mm]";
      }
      labelAbsolutePositionMicroStep.Text = text;
      labelMicroSteppingFactor.Text = "Micro stepping factor: " + theStepperMotor.MicroSteppingFactor;
      labelMicroStepsPerRev.Text = "Micro steps per rev: " + theStepperMotor.MicroStepsPerRev;
      // Each handler is detached while its checkbox is set from the motor, so mirroring the state
      // does not call the sleep delegates, which would send a command and call UpdateFields again.
      sleepAfterGo.CheckedChanged -= SleepAfterGoCheckedChanged;
      sleepAfterGo.Checked = theStepperMotor.SleepAfterGo;
      sleepAfterGo.CheckedChanged += SleepAfterGoCheckedChanged;
      sleepStepperDriver.CheckedChanged -= SleepStepperDriverCheckedChanged;
      sleepStepperDriver.Checked = theStepperMotor.Sleeping;
      sleepStepperDriver.CheckedChanged += SleepStepperDriverCheckedChanged;
    }

    public void RemoveEventLister() {
    }

    protected override void Dispose(bool disposing) {
      // Stopping the timer first means no further Tick reaches UpdateFields after disposal.
      if (disposing && refreshTimer != null) {
        refreshTimer.Stop();
        refreshTimer.Dispose();
      }
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Only the group box and the docked flow panel come from here; Init sizes its buttons and
    /// labels from the flow panel's width.
    /// </summary>
    private void InitializeComponent() {
      groupBox1 = new GroupBox();
      flowLayoutPanelStepperMotor = new FlowLayoutPanel();
      groupBox1.SuspendLayout();
      SuspendLayout();
      // 
      // groupBox1
      // 
      groupBox1.Controls.Add(flowLayoutPanelStepperMotor);
      groupBox1.Dock = DockStyle.Fill;
      groupBox1.Location = new Point(0, 0);
      groupBox1.Name = "groupBox1";
      groupBox1.Size = new Size(312, 286);
      groupBox1.TabIndex = 0;
      groupBox1.TabStop = false;
      groupBox1.Text = "Stepper Motor";
      // 
      // flowLayoutPanelStepperMotor
      // 
      flowLayoutPanelStepperMotor.Dock = DockStyle.Fill;
      flowLayoutPanelStepperMotor.Location = new Point(3, 16);
      flowLayoutPanelStepperMotor.Name = "flowLayoutPanelStepperMotor";
      flowLayoutPanelStepperMotor.Size = new Size(306, 267);
      flowLayoutPanelStepperMotor.TabIndex = 0;
      // 
      // StepperUserControl
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(groupBox1);
      Name = "StepperUserControl";
      Size = new Size(312, 286);
      groupBox1.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
