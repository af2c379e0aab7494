namespace GuiTools.Consols
{
    partial class ImbadaMinMessageForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.statusStrip2 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelExceptions = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelErrors = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelWarnings = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelRedirectedFromConsol = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip2.SuspendLayout();
            this.SuspendLayout();
            //
            // richTextBox1
            //
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Location = new System.Drawing.Point(0, 0);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(912, 393);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            //
            // statusStrip2
            //
            this.statusStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelExceptions,
            this.toolStripStatusLabelErrors,
            this.toolStripStatusLabelWarnings,
            this.toolStripStatusLabelRedirectedFromConsol});
            this.statusStrip2.Location = new System.Drawing.Point(0, 393);
            this.statusStrip2.Name = "statusStrip2";
            this.statusStrip2.Size = new System.Drawing.Size(912, 22);
            this.statusStrip2.TabIndex = 2;
            this.statusStrip2.Text = "statusStrip2";
            //
            // toolStripStatusLabelExceptions
            //
            this.toolStripStatusLabelExceptions.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelExceptions.Name = "toolStripStatusLabelExceptions";
            this.toolStripStatusLabelExceptions.Size = new System.Drawing.Size(63, 17);
            this.toolStripStatusLabelExceptions.Text = "Exceptions";
            //
            // toolStripStatusLabelErrors
            //
            this.toolStripStatusLabelErrors.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelErrors.Name = "toolStripStatusLabelErrors";
            this.toolStripStatusLabelErrors.Size = new System.Drawing.Size(40, 17);
            this.toolStripStatusLabelErrors.Text = "Errors";
            //
            // toolStripStatusLabelWarnings
            //
            this.toolStripStatusLabelWarnings.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelWarnings.Name = "toolStripStatusLabelWarnings";
            this.toolStripStatusLabelWarnings.Size = new System.Drawing.Size(56, 17);
            this.toolStripStatusLabelWarnings.Text = "Warnings";
            //
            // toolStripStatusLabelRedirectedFromConsol
            //
            this.toolStripStatusLabelRedirectedFromConsol.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabelRedirectedFromConsol.Name = "toolStripStatusLabelRedirectedFromConsol";
            this.toolStripStatusLabelRedirectedFromConsol.Size = new System.Drawing.Size(119, 17);
            this.toolStripStatusLabelRedirectedFromConsol.Text = "RedirectedFromConsol";
            //
            // ImbadaMinMessageForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(912, 415);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.statusStrip2);
            this.Name = "ImbadaMinMessageForm";
            this.Text = "ImbadaMinMessageForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImbadaMinMessageForm_FormClosing);
            this.statusStrip2.ResumeLayout(false);
            this.statusStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.StatusStrip statusStrip2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelExceptions;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelErrors;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelWarnings;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelRedirectedFromConsol;
    }
}
