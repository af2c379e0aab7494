/*
 * Scrolling text view that keeps only the latest N lines in a fixed-size circular buffer and
 * paints just the visible ones. Lines come from MessageHandler events, queued to the UI thread
 * with BeginInvoke, or from the nested TraceListener. Both paths end in the private Append, which
 * splits the text, measures each line's width and evicts the oldest lines when the buffer is full.
 * After every change, ComputeVirtualSize sets the scroll extent from the widest line and the line
 * count, and keeps a bottom-anchored view at the bottom.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Diagnostics;

using ElbeRen;

namespace GuiTools.Consols
{
    /// <summary>
    /// Scrollable control that shows the messages of the message handler
    /// in a fixed-size buffer of lines.
    /// </summary>
    class MinimalMessageControl : ScrollableControl
    {
        /// <summary>
        /// Capacity in lines used by the parameterless constructor.
        /// </summary>
        private const int kcstrMaxDefault = 100;

        //DisplayLine[] is basically a circular queue ( first in, first out) used for the output of a messages.
        //i.e. oldestLineIndex reference the next message to be removed to make room for a new message.
        DisplayLine[] DisplayLineBuffer;
        int currentNumberOfLines;
        /// <summary>
        /// Buffer slot of the oldest line; logical line i sits at (oldesLineIndex + i) % buffer
        /// length.
        /// </summary>
        int oldesLineIndex;
        int lineWidthMax;  //measured in pixels

        public MinimalMessageControl() : this(kcstrMaxDefault)
        {
        }

        /// <summary>
        /// A line's text with its measured pixel width, cached so the scroll width can be
        /// recomputed without measuring again.
        /// </summary>
        struct DisplayLine
        {
            public readonly string str;
            public readonly int dx;

            public DisplayLine(string str, int dx)
            {
                this.str = str;
                this.dx = dx;
            }
        }

        private delegate void AddListItem(string myString);

        /// <summary>
        /// False after Append without a line break, so the next text continues the last stored
        /// line.
        /// </summary>
        bool startNewLine = true;

        public MinimalMessageControl(int cstrMax)
        {
            // Default to monospace font so that column alignment looks okay.
            this.Font = new System.Drawing.Font(new FontFamily(GenericFontFamilies.Monospace), 8);
            this.BackColor = DefaultBackColor;
            // cstrMax must be positive, because every slot index is taken modulo the buffer
            // length.
            this.DisplayLineBuffer = new DisplayLine[cstrMax];
            this.DoubleBuffered = true;
            MessageHandler.Instance.MessageEvents += new MessageEventHandler(InstanceMessageEvents);
        }

        private void InstanceMessageEvents(object sender, MessageEventsArgs args)
        {
            // BeginInvoke queues AddText on the control's thread and returns without waiting.
            if (!this.IsDisposed)
            {
                string mystring = args.ToString();
                AddListItem method = this.AddText;
                this.BeginInvoke(method, new object[] { mystring });
            }
        }

        public void LogMessages(bool aLogMessages)
        {
            if (aLogMessages)
            {
                // Removing first keeps repeated LogMessages(true) calls from subscribing twice,
                // which would show every message twice.
                MessageHandler.Instance.MessageEvents -= InstanceMessageEvents;
                MessageHandler.Instance.MessageEvents += new MessageEventHandler(InstanceMessageEvents);
            }
            else
                MessageHandler.Instance.MessageEvents -= InstanceMessageEvents;
        }

        private void AddText(string mystring)
        {
            AppendLine(mystring);
        }

        #region Public methods and properties

        public int BufferLines
        {
            get { return this.DisplayLineBuffer.Length; }
            set
            {
                // A new size discards all stored lines; setting the same size keeps them.
                if (value != this.DisplayLineBuffer.Length)
                {
                    this.DisplayLineBuffer = new DisplayLine[value];
                    this.Clear();
                }
            }
        }

        public void Append(string aText)
        {
            Append(aText, false);
        }

        public void AppendLine(string strLine)
        {
            Append(strLine, true);
        }

        public void Clear()
        {
            // Only the counters are reset; old entries stay in the array but can no longer be
            // reached.
            this.oldesLineIndex = this.currentNumberOfLines = 0;
            this.startNewLine = true;
            ComputeVirtualSize(false);
        }

        //Core outputting method
        private void Append(string aText, bool aStartNewLine)
        {
            // Empty pieces are kept, so "a\nb\n" yields "a", "b", "" and ends in an empty line
            // that later text can continue.
            string[] rgstrAppend = aText.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            // The last line is taken out of the count and its text is put in front of the first
            // piece, so it is stored and measured again in the same slot.
            if (!this.startNewLine)
            {
                //Append head of aText to last line of current text.
                int index = (this.oldesLineIndex + --this.currentNumberOfLines) % this.DisplayLineBuffer.Length;
                rgstrAppend[0] = this.DisplayLineBuffer[index].str + rgstrAppend[0];
            }

            // Get the dimensions of each new line and append to buffer.
            using (Graphics g = CreateGraphics())
            {
                for (int i = 0; i < rgstrAppend.Length; i++)
                {
                    // Writes past the capacity overwrite the oldest slots; the count may exceed
                    // the buffer length here and is corrected below.
                    int index = (this.oldesLineIndex + this.currentNumberOfLines++) % this.DisplayLineBuffer.Length;
                    string aLine = rgstrAppend[i];
                    int dx = (int)g.MeasureString(aLine, this.Font).Width;
                    this.DisplayLineBuffer[index] = new DisplayLine(aLine, dx);
                }
            }

            // E.g. capacity 100, oldest 0, 98 lines and 5 new pieces: the count reaches 103, so
            // the oldest index moves to slot 3 and the count is capped at 100.
            this.oldesLineIndex = (this.oldesLineIndex + Math.Max(0, this.currentNumberOfLines - this.DisplayLineBuffer.Length)) % this.DisplayLineBuffer.Length;
            this.currentNumberOfLines = Math.Min(this.currentNumberOfLines, this.DisplayLineBuffer.Length);
            this.startNewLine = aStartNewLine;
            ComputeVirtualSize(false);
        }
        #endregion


        public static Color DefaultBackColor
        {
            get { return SystemColors.Window; }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ComputeVirtualSize(true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;

            int iLine = -this.AutoScrollPosition.Y / this.Font.Height; // first line to display
            int ypDraw = iLine * this.Font.Height;
            // Bottom of the visible area in content coordinates; drawing stops there or at the
            // last stored line.
            int ypMax = -this.AutoScrollPosition.Y + this.Height;
            g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
            using (Brush br = new SolidBrush(this.ForeColor))
            {
                while (ypDraw < ypMax && iLine < this.currentNumberOfLines)
                {
                    // buffer index = (start buffer index + iLine) % length
                    int iStr = (this.oldesLineIndex + iLine++) % this.DisplayLineBuffer.Length;
                    g.DrawString(this.DisplayLineBuffer[iStr].str, this.Font, br, 0, ypDraw);
                    ypDraw += this.Font.Height;
                }
            }
        }

        /// <summary>
        /// Passing true measures every line again, which a font change needs; otherwise the cached
        /// widths are reused.
        /// </summary>
        private void ComputeVirtualSize(bool aMeasureText)
        {
            if (aMeasureText)
                this.lineWidthMax = DxLineMaxMeasured();
            else
                this.lineWidthMax = DxLineMax();

            UpdateScrollBars();
            this.Invalidate();
        }

        private int DxLineMax()
        {
            int maxLineWidth = 0;
            for (int i = 0; i < this.currentNumberOfLines; i++)
            {
                int a = (this.oldesLineIndex + i) % this.DisplayLineBuffer.Length;
                int lineWidth = this.DisplayLineBuffer[a].dx;
                if (lineWidth > maxLineWidth)
                    maxLineWidth = lineWidth;
            }

            return maxLineWidth;
        }

        private int DxLineMaxMeasured()
        {
            int maxLineWidth = 0;
            using (Graphics g = this.CreateGraphics())
            {
                for (int i = 0; i < this.currentNumberOfLines; i++)
                {
                    int a = (this.oldesLineIndex + i) % this.DisplayLineBuffer.Length;
                    string str = this.DisplayLineBuffer[a].str;
                    int lineWidth = (int)g.MeasureString(str, this.Font).Width;
                    // The new width is stored so that later DxLineMax calls use it.
                    this.DisplayLineBuffer[a] = new DisplayLine(str, lineWidth);
                    if (lineWidth > maxLineWidth)
                        maxLineWidth = lineWidth;
                }
            }

            return maxLineWidth;
        }

        private void UpdateScrollBars()
        {
            // Remember if we're scrolled all the way to the end so we can scroll
            // to the next line
            bool fAtEnd = (-this.AutoScrollPosition.Y + this.ClientSize.Height) >= this.AutoScrollMinSize.Height;

            this.AutoScrollMinSize = new Size(this.lineWidthMax, this.Font.Height * this.currentNumberOfLines);

            if (fAtEnd)
            {
                // A view that was at the bottom follows new lines, and one scrolled up stays put;
                // X is negated because AutoScrollPosition reads negative but is set with positive
                // values.
                this.AutoScrollPosition =
                        new Point(-this.AutoScrollPosition.X, this.AutoScrollMinSize.Height - this.ClientSize.Height);
            }
        }

        TraceListener _listener;
        /// <summary>
        /// Returns a TraceListener which will write to this console.
        /// </summary>
        public TraceListener TraceListener
        {
            get
            {
                // Created on first use and reused afterwards.
                if (_listener == null)
                    _listener = new ConsoleTraceListener(this);
                return _listener;
            }
        }

        class ConsoleTraceListener : TraceListener
        {
            MinimalMessageControl _console;
            public ConsoleTraceListener(MinimalMessageControl console)
            {
                _console = console;
            }

            public override void Write(string message)
            {
                // Trace output may come from any thread, so off the control's thread the append is
                // queued; Write continues the current line, while WriteLine ends it.
                if (_console.InvokeRequired)
                    _console.BeginInvoke(new AddListItem(_console.Append), new object[] { message });
                else
                    _console.Append(message);
            }

            public override void WriteLine(string message)
            {
                if (_console.InvokeRequired)
                    _console.BeginInvoke(new AddListItem(_console.AppendLine), new object[] { message });
                else
                    _console.AppendLine(message);
            }
        }
    }
}
