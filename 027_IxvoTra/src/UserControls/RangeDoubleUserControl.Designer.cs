namespace IxvoTra.UserControls
{
    partial class RangeDoubleUserControl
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
            this.imbadaSlider1 = new GuiTools.ToolBox.ImbadaSlider();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.imbadaSlider1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(373, 150);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // imbadaSlider1
            // 
            this.imbadaSlider1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.imbadaSlider1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.imbadaSlider1.Location = new System.Drawing.Point(6, 19);
            this.imbadaSlider1.MaxValue = 100D;
            this.imbadaSlider1.MinValue = 0D;
            this.imbadaSlider1.Name = "imbadaSlider1";
            this.imbadaSlider1.ParameterNameLabelText = null;
            this.imbadaSlider1.Size = new System.Drawing.Size(361, 85);
            this.imbadaSlider1.StepSize = 1D;
            this.imbadaSlider1.TabIndex = 0;
            this.imbadaSlider1.Value = 0D;
            this.imbadaSlider1.ValueStringFormat = "0.000";
            // 
            // RangeDoubleUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "RangeDoubleUserControl";
            this.Size = new System.Drawing.Size(373, 150);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private GuiTools.ToolBox.ImbadaSlider imbadaSlider1;
    }
}
