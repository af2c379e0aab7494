using System.Collections.Generic;
using System.Windows.Forms;

using ElbeRen;
using ElbeRen.Async;

namespace GuiTools.Consols
{
    public partial class ImbadaMinMessageForm : Form
    {
        private delegate void SetTextCallback(string text);
        bool closing;

        public ImbadaMinMessageForm()
        {
            InitializeComponent();
            // Trim limit used by AddTextNow.
            richTextBox1.MaxLength = 500000;
            richTextBox1.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.RichTextBox1LinkClicked);

            //Forcing a windows handle to be created.
            this.Show();
            this.Hide();

            // This subscription stays until OnFormClosing removes it.
            MessageHandler.Instance.MessageEvents += InstanceMessageEvents;
        }

        private void InstanceMessageEvents(object sender, MessageEventsArgs args)
        {
            // Messages that arrive after closing has begun or after disposal are dropped, so
            // torn-down controls are never touched.
            if (this.IsDisposed || closing)
                return;
            string mystring = args.ToString();
            AddText(mystring);

            Async.UI(UpdateStatusLabels
                , statusStrip2
                , true);
        }

        private void RichTextBox1LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(e.LinkText);
        }

        public void AddText(string text)
        {
            Async.UI(() => AddTextNow(text), richTextBox1, true);
        }

        void AddTextNow(string text)
        {
            // When fewer than 1000 characters of room remain, the oldest 100 lines (or all, if fewer) are dropped
            // first. For example, at 499,100 characters with a limit of 500,000, the trim runs.
            if ((richTextBox1.TextLength + 1000) > richTextBox1.MaxLength)
            {
                List<string> list = new List<string>(richTextBox1.Lines);
                list.RemoveRange(0, System.Math.Min(100, list.Count));
                richTextBox1.Lines = list.ToArray();
            }

            richTextBox1.AppendText(text.AddNewLine());

            // Keeps the newest message in view.
            richTextBox1.ScrollToCaret();
        }

        #region labels
        /// <summary>
        /// The counts come from MessageHandler rather than the shown text, so trimming lines does
        /// not change them.
        /// </summary>
        private void UpdateStatusLabels()
        {
            if (closing)
                return;

            this.toolStripStatusLabelExceptions.Text = string.Concat(MessageHandler.Instance.MessageTypeCountException, " Exceptions");
            this.toolStripStatusLabelErrors.Text = string.Concat(MessageHandler.Instance.MessageTypeCountError, " Errors");
            this.toolStripStatusLabelWarnings.Text = string.Concat(MessageHandler.Instance.MessageTypeCountWarning, " Warnings");
            this.toolStripStatusLabelRedirectedFromConsol.Text = string.Concat(MessageHandler.Instance.MessageTypeCountRedirectedFromConsol, " RedirectedFromConsol");
        }
        #endregion

        #region From/minimizing/closing
        /// <summary>
        /// A user close only hides the form, so it keeps its contents. Other close reasons proceed.
        /// </summary>
        private void ImbadaMinMessageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Runs on every close request, including a user close that the handler above turns into a
        /// hide. After such a hide the form keeps receiving messages and label updates.
        /// </summary>
        protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel)
                return;
            closing = true;
            MessageHandler.Instance.MessageEvents -= InstanceMessageEvents;
        }
        #endregion
    }
}
