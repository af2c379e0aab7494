namespace IxvoTra.UserControls
{
    partial class DeviceParameterUserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.imbadaSliderValue = new GuiTools.ToolBox.ImbadaSlider();
            this.checkBoxAuto = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxAuto);
            this.groupBox1.Controls.Add(this.imbadaSliderValue);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(400, 162);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // imbadaSliderValue
            // 
            this.imbadaSliderValue.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.imbadaSliderValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.imbadaSliderValue.Location = new System.Drawing.Point(7, 20);
            this.imbadaSliderValue.MaxValue = 100;
            this.imbadaSliderValue.MinValue = 0;
            this.imbadaSliderValue.Name = "imbadaSliderValue";
            this.imbadaSliderValue.ParameterNameLabelText = null;
            this.imbadaSliderValue.Size = new System.Drawing.Size(387, 85);
            this.imbadaSliderValue.StepSize = 1;
            this.imbadaSliderValue.TabIndex = 0;
            this.imbadaSliderValue.Value = 0;
            this.imbadaSliderValue.ValueStringFormat = "0.000";
            // 
            // checkBoxAuto
            // 
            this.checkBoxAuto.AutoSize = true;
            this.checkBoxAuto.Location = new System.Drawing.Point(7, 112);
            this.checkBoxAuto.Name = "checkBoxAuto";
            this.checkBoxAuto.Size = new System.Drawing.Size(48, 17);
            this.checkBoxAuto.TabIndex = 1;
            this.checkBoxAuto.Text = "Auto";
            this.checkBoxAuto.UseVisualStyleBackColor = true;
            // 
            // DeviceParameterUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "DeviceParameterUserControl";
            this.Size = new System.Drawing.Size(400, 162);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private GuiTools.ToolBox.ImbadaSlider imbadaSliderValue;
        private System.Windows.Forms.CheckBox checkBoxAuto;
    }
}
