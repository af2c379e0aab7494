/*
 * A modal dialog that lets the user type a whole number and reports whether it was confirmed. The
 * text box rejects decimals, and each text change copies its current value into the label.
 * ShowDialog returns the result set by the Ok or Cancel handler, and TheInteger reads the entered
 * value afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GuiTools;
using GuiTools.ToolBox;

namespace IxvoTra.UserControls {
  public class IntegerPickerForm : Form {
    private DialogResult theDialogResult;
    private IContainer components;
    private NumericTextBox numericTextBox1;
    private Panel panel2;
    private Label labelInteger;
    private Button buttonCancel;
    private Button buttonOk;
    private readonly ManualResetEvent waitForButtonClick = new ManualResetEvent(false);

    public IntegerPickerForm() {
      InitializeComponent();
      numericTextBox1.AllowDecimal = false;
      numericTextBox1.TextChanged += NumericTextBox1TextChanged;
      UpdateValues();
    }

    private void UpdateValues() {
      labelInteger.Text = numericTextBox1.TempDecimalValue.ToString();
    }

    private void NumericTextBox1TextChanged(object sender, EventArgs e) {
      UpdateValues();
    }

    public int TheInteger() {
      return (int)numericTextBox1.DecimalValue;
    }

    /// <summary>
    /// base.ShowDialog blocks until the form closes, and every close runs OnClosing, which sets the
    /// event, so WaitOne then returns at once. Closing without either button leaves theDialogResult
    /// at its default, None.
    /// </summary>
    public new DialogResult ShowDialog() {
      base.ShowDialog();
      waitForButtonClick.WaitOne();
      Close();
      return theDialogResult;
    }

    private void ButtonOkClick(object sender, EventArgs e) {
      theDialogResult = DialogResult.OK;
      waitForButtonClick.Set();
      Close();
    }

    private void ButtonCancelClick(object sender, EventArgs e) {
      theDialogResult = DialogResult.Cancel;
      waitForButtonClick.Set();
      Close();
    }

    protected override void OnClosing(CancelEventArgs e) {
      waitForButtonClick.Set();
      base.OnClosing(e);
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      numericTextBox1 = new NumericTextBox();
      panel2 = new Panel();
      labelInteger = new Label();
      buttonCancel = new Button();
      buttonOk = new Button();
      panel2.SuspendLayout();
      SuspendLayout();
      // 
      // numericTextBox1
      // 
      numericTextBox1.AllowDecimal = false;
      numericTextBox1.AllowSeparator = false;
      numericTextBox1.Location = new Point(211, 7);
      numericTextBox1.Name = "numericTextBox1";
      numericTextBox1.Size = new Size(100, 20);
      numericTextBox1.TabIndex = 0;
      // 
      // panel2
      // 
      panel2.Controls.Add(labelInteger);
      panel2.Controls.Add(numericTextBox1);
      panel2.Location = new Point(10, 13);
      panel2.Name = "panel2";
      panel2.Size = new Size(314, 35);
      panel2.TabIndex = 9;
      // 
      // labelInteger
      // 
      labelInteger.AutoSize = true;
      labelInteger.Location = new Point(3, 10);
      labelInteger.Name = "labelInteger";
      labelInteger.Size = new Size(40, 13);
      labelInteger.TabIndex = 0;
      labelInteger.Text = "Integer";
      // 
      // buttonCancel
      // 
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new Point(249, 54);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new Size(75, 23);
      buttonCancel.TabIndex = 8;
      buttonCancel.Text = "Cancel";
      buttonCancel.UseVisualStyleBackColor = true;
      buttonCancel.Click += ButtonCancelClick;
      // 
      // buttonOk
      // 
      buttonOk.Location = new Point(10, 54);
      buttonOk.Name = "buttonOk";
      buttonOk.Size = new Size(75, 23);
      buttonOk.TabIndex = 7;
      buttonOk.Text = "Ok";
      buttonOk.UseVisualStyleBackColor = true;
      buttonOk.Click += ButtonOkClick;
      // 
      // IntegerPickerForm
      // 
      AcceptButton = buttonOk;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = buttonCancel;
      ClientSize = new Size(336, 89);
      Controls.Add(panel2);
      Controls.Add(buttonCancel);
      Controls.Add(buttonOk);
      Name = "IntegerPickerForm";
      Text = "IntegerPickerForm";
      panel2.ResumeLayout(false);
      panel2.PerformLayout();
      ResumeLayout(false);
    }
  }
}
