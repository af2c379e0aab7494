/*
 * Maps a double parameter onto an integer TrackBar whose positions 0..steps stand for minValue +
 * position * stepSize, and keeps the stored value, the value label and the track bar in step. User
 * moves arrive through TrackBarValueChanged and set values arrive through Value; both end in
 * ShowValue and OnParameterChanged. The range, step and width only take effect on the track bar
 * when UpdateSliderScale runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GuiTools.ToolBox
{
    /// <summary>
    /// A named slider for one numeric parameter between MinValue and MaxValue in steps of
    /// StepSize. The value is shown multiplied by DisplayNumberFactor in ValueStringFormat. Call
    /// UpdateSliderScale after changing the range or the width. The registered callback gets every
    /// new value, also one set through Value.
    /// </summary>
    public class ImbadaSlider : UserControl
    {
        private readonly Label labelName;
        private readonly Label labelValue;
        private readonly TrackBar trackBar;
        private ParameterChangedCallback parameterChangedCallback;
        private double minValue;
        private double maxValue = 100;
        private double stepSize = 1;
        private double value;
        private double displayNumberFactor = 1;
        private string valueStringFormat = "0";
        /// <summary>
        /// True while this control writes trackBar itself, so TrackBarValueChanged ignores the
        /// event instead of recomputing value from a position.
        /// </summary>
        private bool updatingTrackBar;

        public ImbadaSlider()
        {
            labelName = new Label { AutoSize = true, Location = new Point(3, 3) };
            labelValue = new Label { AutoSize = true, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            trackBar = new TrackBar { Location = new Point(3, 22), TickStyle = TickStyle.BottomRight };
            trackBar.ValueChanged += TrackBarValueChanged;
            SuspendLayout();
            Controls.Add(labelName);
            Controls.Add(labelValue);
            Controls.Add(trackBar);
            Size = new Size(361, 85);
            ResumeLayout(false);
            // Scales the track bar for the default range 0..100 with step 1, which gives positions
            // 0..100.
            UpdateSliderScale();
        }

        public string ParameterNameLabelText
        {
            get { return labelName.Text; }
            set { labelName.Text = value; }
        }

        public double MinValue
        {
            get { return minValue; }
            // Only stored: the track bar keeps its old scale, and value is not re-clamped until
            // the next Value set.
            set { minValue = value; }
        }

        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        public double StepSize
        {
            get { return stepSize; }
            set { stepSize = value; }
        }

        public double DisplayNumberFactor
        {
            get { return displayNumberFactor; }
            set { displayNumberFactor = value; ShowValue(); }
        }

        public string ValueStringFormat
        {
            get { return valueStringFormat; }
            set { valueStringFormat = value; ShowValue(); }
        }

        /// <summary>
        /// Values outside the range are clamped to it.
        /// </summary>
        public double Value
        {
            get { return value; }
            set
            {
                // Clamps first, so the label, the position and the callback all see the same
                // number; with range 0..100, 150 becomes 100.
                this.value = Math.Max(minValue, Math.Min(maxValue, value));
                ShowValue();
                int position = ValueToPosition(this.value);
                if (trackBar.Value != position)
                {
                    // Without the flag, ValueChanged would snap an off-step value such as 2.4
                    // (step 1) to 2 and fire the callback a second time.
                    updatingTrackBar = true;
                    trackBar.Value = position;
                    updatingTrackBar = false;
                }
                // Fires even when the value did not change.
                OnParameterChanged();
            }
        }

        public void RegisterParameterChangedCallback(ParameterChangedCallback aParameterChangedCallback)
        {
            // Replaces any earlier callback, because only one is held.
            parameterChangedCallback = aParameterChangedCallback;
        }

        /// <summary>
        /// Fits the track bar to the range, the step size and the current width.
        /// </summary>
        public void UpdateSliderScale()
        {
            // Range 0..1 with step 0.05 gives 20 positions; a step of zero or less gives the
            // single position 0.
            int steps = stepSize > 0 ? (int)Math.Round((maxValue - minValue) / stepSize) : 0;
            // Changing Minimum, Maximum or Value can raise ValueChanged, and the flag keeps those
            // events from overwriting value.
            updatingTrackBar = true;
            trackBar.Minimum = 0;
            trackBar.Maximum = Math.Max(0, steps);
            // Ticks and page moves are a tenth of the steps and at least 1, so 20 steps give 2.
            trackBar.TickFrequency = Math.Max(1, steps / 10);
            trackBar.LargeChange = Math.Max(1, steps / 10);
            trackBar.Width = Math.Max(10, ClientSize.Width - 6);
            trackBar.Value = ValueToPosition(Math.Max(minValue, Math.Min(maxValue, value)));
            updatingTrackBar = false;
            // Right-aligns the value label 3 pixels from the edge.
            labelValue.Location = new Point(Math.Max(0, ClientSize.Width - labelValue.Width - 3), 3);
            ShowValue();
        }

        private int ValueToPosition(double aValue)
        {
            // Rounds to the nearest step and clamps into the track bar's current range, e.g. 2.6
            // with min 0 and step 1 gives 3.
            int position = stepSize > 0 ? (int)Math.Round((aValue - minValue) / stepSize) : 0;
            return Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, position));
        }

        private void TrackBarValueChanged(object sender, EventArgs e)
        {
            if (updatingTrackBar) return;
            // User moves always land exactly on min + n * step.
            value = minValue + trackBar.Value * stepSize;
            ShowValue();
            OnParameterChanged();
        }

        private void ShowValue()
        {
            // Only the shown number is scaled; value and the callback stay in parameter units, so
            // 0.25 with factor 100 and format "0" shows 25.
            labelValue.Text = (value * displayNumberFactor).ToString(valueStringFormat);
        }

        private void OnParameterChanged()
        {
            if (parameterChangedCallback != null)
            {
                parameterChangedCallback(value);
            }
        }
    }
}
