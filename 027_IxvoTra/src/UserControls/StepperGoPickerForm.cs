/*
 * Dialog that lets the user enter a step count and a direction and returns them as a
 * StepperCommand. The label under the text box previews the command and is refreshed on every text
 * or direction change. ShowDialog hides the Form method. After the modal loop ends it also waits
 * on a reset event that OK, Cancel and closing all set, then returns the result stored by the
 * clicked button.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

#endregion

namespace IxvoTra.UserControls {
	/// <summary>
	/// Description of StepperGoPickerForm.
	/// </summary>
	public class StepperGoPickerForm : Form {
		#region Fields
		/// <summary>
		/// Stays DialogResult.None when the form is closed without OK or Cancel, since only the
		/// button handlers assign it.
		/// </summary>
		private DialogResult theDialogResult;
		/// <summary>
		/// Starts unset and is never reset; OnClosing sets it too, so the wait in ShowDialog finds
		/// it set once the modal loop has ended.
		/// </summary>
		private readonly ManualResetEvent waitForButtonClick = new ManualResetEvent(false);
		private IContainer components;
		private GuiTools.ToolBox.NumericTextBox numericTextBox1;
		private Panel panel2;
		private Label labelInteger;
		private Button buttonCancel;
		private Button buttonOk;
		private GroupBox groupBox1;
		private RadioButton radioButtonCCW;
		private RadioButton radioButtonCW;
		#endregion

		#region Constructor
		public StepperGoPickerForm() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			// The text is set before the handler is attached, so UpdateValues is called once
			// explicitly to fill the preview.
			numericTextBox1.AllowDecimal = false;
			numericTextBox1.Text = "0";
			numericTextBox1.TextChanged += NumericTextBox1TextChanged;
			UpdateValues();
		}
		#endregion

		#region Methods
		void UpdateValues() {
			labelInteger.Text = TheStepperCommand().ToString();
		}

		void NumericTextBox1TextChanged(object sender, EventArgs e) {
			UpdateValues();
		}

		public StepperCommand TheStepperCommand() {
			// The cast truncates any fraction. CW checked gives Clockwise and anything else
			// CounterClockwise, so 250 with CCW selected yields StepperCommand(250,
			// CounterClockwise).
			int steps = (int)numericTextBox1.DecimalValue;
			StepperMotor.Directions aStepperDirection = (radioButtonCW.Checked) ? StepperMotor.Directions.Clockwise : StepperMotor.Directions.CounterClockwise;

			return new StepperCommand(steps, aStepperDirection);
		}

		public new DialogResult ShowDialog() {
			base.ShowDialog();
			waitForButtonClick.WaitOne();
			Close();
			return theDialogResult;
		}
		#endregion

		#region Event Handlers
		void ButtonOkClick(object sender, EventArgs e) {
			theDialogResult = DialogResult.OK;
			waitForButtonClick.Set();
			Close();
		}

		void ButtonCancelClick(object sender, EventArgs e) {
			theDialogResult = DialogResult.Cancel;
			waitForButtonClick.Set();
			Close();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			waitForButtonClick.Set();
			base.OnClosing(e);
		}

		#endregion

		#region Windows Forms Designer generated code
		/// <summary>
		/// Both radio buttons share one group box, so this CW handler also fires when CCW is chosen
		/// and covers both directions.
		/// </summary>
		private void RadioButtonCwCheckedChanged(object sender, EventArgs e) {
			UpdateValues();
		}
		
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.numericTextBox1 = new GuiTools.ToolBox.NumericTextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.labelInteger = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonCCW = new System.Windows.Forms.RadioButton();
			this.radioButtonCW = new System.Windows.Forms.RadioButton();
			this.panel2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// numericTextBox1
			// 
			this.numericTextBox1.AllowDecimal = false;
			this.numericTextBox1.AllowSeparator = false;
			this.numericTextBox1.Location = new System.Drawing.Point(6, 8);
			this.numericTextBox1.Name = "numericTextBox1";
			this.numericTextBox1.Size = new System.Drawing.Size(100, 20);
			this.numericTextBox1.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.labelInteger);
			this.panel2.Controls.Add(this.numericTextBox1);
			this.panel2.Location = new System.Drawing.Point(10, 4);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(190, 56);
			this.panel2.TabIndex = 9;
			// 
			// labelInteger
			// 
			this.labelInteger.AutoSize = true;
			this.labelInteger.Location = new System.Drawing.Point(3, 33);
			this.labelInteger.Name = "labelInteger";
			this.labelInteger.Size = new System.Drawing.Size(40, 13);
			this.labelInteger.TabIndex = 0;
			this.labelInteger.Text = "Integer";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(93, 66);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.ButtonCancelClick);
			// 
			// buttonOk
			// 
			this.buttonOk.Location = new System.Drawing.Point(10, 66);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 7;
			this.buttonOk.Text = "Ok";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.ButtonOkClick);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButtonCCW);
			this.groupBox1.Controls.Add(this.radioButtonCW);
			this.groupBox1.Location = new System.Drawing.Point(206, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(163, 76);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Direction";
			// 
			// radioButtonCCW
			// 
			this.radioButtonCCW.AutoSize = true;
			this.radioButtonCCW.Location = new System.Drawing.Point(7, 47);
			this.radioButtonCCW.Name = "radioButtonCCW";
			this.radioButtonCCW.Size = new System.Drawing.Size(136, 17);
			this.radioButtonCCW.TabIndex = 1;
			this.radioButtonCCW.Text = "Counter Clockwise (Up)";
			this.radioButtonCCW.UseVisualStyleBackColor = true;
			// 
			// radioButtonCW
			// 
			this.radioButtonCW.AutoSize = true;
			this.radioButtonCW.Checked = true;
			this.radioButtonCW.Location = new System.Drawing.Point(7, 20);
			this.radioButtonCW.Name = "radioButtonCW";
			this.radioButtonCW.Size = new System.Drawing.Size(110, 17);
			this.radioButtonCW.TabIndex = 0;
			this.radioButtonCW.TabStop = true;
			this.radioButtonCW.Text = "Clockwise (Down)";
			this.radioButtonCW.UseVisualStyleBackColor = true;
			this.radioButtonCW.CheckedChanged += new System.EventHandler(this.RadioButtonCwCheckedChanged);
			// 
			// StepperGoPickerForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(381, 102);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.Name = "StepperGoPickerForm";
			this.Text = "IntegerPickerForm";
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
