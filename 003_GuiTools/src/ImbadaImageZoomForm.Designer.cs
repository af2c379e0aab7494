namespace GuiTools
{
	partial class ImbadaImageZoomForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.groupBoxZoom = new System.Windows.Forms.GroupBox();
			this.buttonZoomIncrease = new System.Windows.Forms.Button();
			this.labelZoom = new System.Windows.Forms.Label();
			this.buttonZoomDecrease = new System.Windows.Forms.Button();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.groupBoxZoom.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.IsSplitterFixed = true;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.flowLayoutPanel1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Resize += new System.EventHandler(this.SplitContainer1Panel2Resize);
			this.splitContainer1.Size = new System.Drawing.Size(807, 590);
			this.splitContainer1.SplitterDistance = 74;
			this.splitContainer1.TabIndex = 0;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.groupBoxZoom);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(72, 588);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// groupBoxZoom
			// 
			this.groupBoxZoom.Controls.Add(this.buttonZoomIncrease);
			this.groupBoxZoom.Controls.Add(this.labelZoom);
			this.groupBoxZoom.Controls.Add(this.buttonZoomDecrease);
			this.groupBoxZoom.Location = new System.Drawing.Point(3, 3);
			this.groupBoxZoom.Name = "groupBoxZoom";
			this.groupBoxZoom.Size = new System.Drawing.Size(65, 63);
			this.groupBoxZoom.TabIndex = 4;
			this.groupBoxZoom.TabStop = false;
			this.groupBoxZoom.Text = "Zoom";
			// 
			// buttonZoomIncrease
			// 
			this.buttonZoomIncrease.Location = new System.Drawing.Point(34, 16);
			this.buttonZoomIncrease.Name = "buttonZoomIncrease";
			this.buttonZoomIncrease.Size = new System.Drawing.Size(25, 23);
			this.buttonZoomIncrease.TabIndex = 0;
			this.buttonZoomIncrease.Text = "+";
			this.buttonZoomIncrease.UseVisualStyleBackColor = true;
			this.buttonZoomIncrease.Click += new System.EventHandler(this.ButtonZoomIncreaseClick);
			// 
			// labelZoom
			// 
			this.labelZoom.AutoSize = true;
			this.labelZoom.Location = new System.Drawing.Point(17, 42);
			this.labelZoom.Name = "labelZoom";
			this.labelZoom.Size = new System.Drawing.Size(27, 13);
			this.labelZoom.TabIndex = 2;
			this.labelZoom.Text = "N/A";
			// 
			// buttonZoomDecrease
			// 
			this.buttonZoomDecrease.Location = new System.Drawing.Point(4, 16);
			this.buttonZoomDecrease.Name = "buttonZoomDecrease";
			this.buttonZoomDecrease.Size = new System.Drawing.Size(25, 23);
			this.buttonZoomDecrease.TabIndex = 1;
			this.buttonZoomDecrease.Text = "-";
			this.buttonZoomDecrease.UseVisualStyleBackColor = true;
			this.buttonZoomDecrease.Click += new System.EventHandler(this.ButtonZoomDecreaseClick);
			// 
			// ImbadaImageZoomForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(807, 590);
			this.Controls.Add(this.splitContainer1);
			this.Name = "ImbadaImageZoomForm";
			this.Text = "ImbadaImageZoomForm";
			this.Resize += new System.EventHandler(this.ImbadaImageZoomFormResize);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.groupBoxZoom.ResumeLayout(false);
			this.groupBoxZoom.PerformLayout();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.GroupBox groupBoxZoom;
		private System.Windows.Forms.Button buttonZoomIncrease;
		private System.Windows.Forms.Label labelZoom;
		private System.Windows.Forms.Button buttonZoomDecrease;
	}
}
