/*
 * A text control whose output is routed through its own ConsoleEvent. writeToConsole echoes a
 * message to standard output, stamps it with the time and raises a "WriteLine" event. The
 * constructor subscribes ConsoleEventHappened, which appends those messages to the inner text box,
 * moving to the control's thread when needed. ReadFromConsole raises "ReadLine" and polls until
 * some listener raises "ReadLineReturn" carrying the line. Listeners added with AddEventListner
 * receive the same events.
 */
using System;
using System.Windows.Forms;
using Interfaces;

namespace GuiTools.Consols
{
    /// <summary>
    /// Summary description for ConsoleControl.
    /// </summary>
    public class ConsoleControl : System.Windows.Forms.RichTextBox, IConsoleControl
    {
        /// <summary>
        /// Timestamp format for written lines, e.g. 14:03:07.125.
        /// </summary>
        public const string DATE_TIME_FORMAT = "HH:mm:ss.fff";

        private System.Windows.Forms.TextBox ConsoelTextBox;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public event ConsoleEventHandler ConsoleEvent;

        public ConsoleControl()
        {
            // This call is required by the Windows.Forms Form Designer.
            InitializeComponent();
            // Without this subscription, written lines would never reach the text box.
            AddEventListner(new ConsoleEventHandler(this.ConsoleEventHappened));
        }

        public void AddEventListner(ConsoleEventHandler aConsoleEventHandler)
        {
            this.ConsoleEvent += new ConsoleEventHandler(aConsoleEventHandler);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            System.Threading.Thread.Sleep(500);

            if (disposing)
            {
                if (components != null)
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
            this.ConsoelTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // ConsoelTextBox
            // 
            this.ConsoelTextBox.AcceptsReturn = true;
            this.ConsoelTextBox.AutoSize = false;
            this.ConsoelTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ConsoelTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConsoelTextBox.Location = new System.Drawing.Point(0, 0);
            this.ConsoelTextBox.MaxLength = 3276700;
            this.ConsoelTextBox.Multiline = true;
            this.ConsoelTextBox.Name = "ConsoelTextBox";
            this.ConsoelTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ConsoelTextBox.Size = new System.Drawing.Size(416, 320);
            this.ConsoelTextBox.TabIndex = 1;
            this.ConsoelTextBox.Text = "";
            this.Controls.Add(this.ConsoelTextBox);
            this.Name = "ConsoleControl";
            this.Size = new System.Drawing.Size(416, 320);
            this.ResumeLayout(false);
        }
        #endregion
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                int curline = this.GetLineFromCharIndex(this.SelectionStart);
                if (curline < this.Lines.Length)
                {
                    string curlinetext = this.Lines[curline];
                }
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Runs every subscriber synchronously on the caller's thread; with no subscribers nothing
        /// happens.
        /// </summary>
        public void FireConsoleEvent(ConsoleEventArgs e)
        {
            if (ConsoleEvent != null)
                ConsoleEvent(this, e);
        }

        public void writeToConsole(string aConsoleString)
        {
            Console.WriteLine(aConsoleString);
            ConsoleEventArgs e = new ConsoleEventArgs();
            e.EventType = "WriteLine";
            // E.g. "done" written at 09:15:02.250 becomes "[09:15:02.250] done".
            e.EventMessage = "[" + DateTime.Now.ToString(DATE_TIME_FORMAT) + "] " + aConsoleString;
            FireConsoleEvent(e);
        }

        private string ReadFromConsole()
        {
            string line = "";
            // Reset before raising the event, so a flag left over from an earlier read cannot end
            // this wait at once.
            this.readLineReturn = false;
            ConsoleEventArgs e = new ConsoleEventArgs();
            e.EventType = "ReadLine";
            FireConsoleEvent(e);
            // Polls every 100 ms with no timeout, blocking the calling thread until a
            // ReadLineReturn event sets the flag.
            while (!this.readLineReturn)
            {
                System.Threading.Thread.Sleep(100);
            }
            line = readLineReturnValue;
            return line;
        }


        /// <summary>
        /// Set by ConsoleEventHappened on ReadLineReturn and read by the wait loop in
        /// ReadFromConsole.
        /// </summary>
        bool readLineReturn;
        string readLineReturnValue;
        public void ConsoleEventHappened(object sender, ConsoleEventArgs e)
        {
            // Event types other than these two are ignored.
            switch (e.EventType)
            {
                case "ReadLineReturn":
                    readLineReturn = true;
                    readLineReturnValue = e.EventMessage;
                    break;

                case "WriteLine":
                    AddText(e.EventMessage);
                    break;
            }
        }

        private delegate void DisposeCallback(bool disposing);
        private delegate void SetTextCallback(string text);

        private void AddText(string text)
        {
            // Events may be raised on worker threads; in that case the append is queued to the
            // control's thread with BeginInvoke, without waiting for it.
            if (ConsoelTextBox.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(this.AddTextDelegate);
                this.BeginInvoke(d, new object[] { text });
            }
            else
            {
                this.AddTextDelegate(text);
            }
        }

        private void AddTextDelegate(string text)
        {
            try
            {
                // Each message becomes its own line.
                this.ConsoelTextBox.AppendText(text + "\r\n");
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                Console.Write(objectDisposedException);
            }
        }
    }
}
