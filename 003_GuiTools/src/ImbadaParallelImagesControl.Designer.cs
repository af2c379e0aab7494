using System.Windows.Forms;

using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.Async;
using GuiTools.OverlayObjects;
using Interfaces;

namespace GuiTools
{
	partial class ImbadaParallelImagesControl
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Disposes resources used by the control.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				// Outside image controls outlive this control, so they must stop calling it.
				foreach (NorrotraParallelImageControl anImbadaParallelImageControl in theImbadaParallelImageControls) {
					anImbadaParallelImageControl.theParentNorrotraImageControl.RemoveMouseLocationCallBack(ShowSourceMouseLocationInControls);
				}
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// flowLayoutPanel
			// 
			this.flowLayoutPanel.AutoScroll = true;
			this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel.Name = "flowLayoutPanel";
			this.flowLayoutPanel.Size = new System.Drawing.Size(373, 597);
			this.flowLayoutPanel.TabIndex = 0;
			// 
			// ImbadaParallelImagesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel);
			this.Name = "ImbadaParallelImagesControl";
			this.Size = new System.Drawing.Size(373, 597);
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
	}
}
