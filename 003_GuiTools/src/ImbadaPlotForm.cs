using System.Windows.Forms;

namespace GuiTools
{
    /// <summary>
    /// A form around one ImbadaPlot, used to show histograms. Set Plot and PlotTitle, then call
    /// RefreshAndShow.
    /// </summary>
    public class ImbadaPlotForm : Form
    {
        private readonly ImbadaPlot imbadaPlot;

        public ImbadaPlotForm()
        {
            imbadaPlot = new ImbadaPlot { Dock = DockStyle.Fill };
            SuspendLayout();
            ClientSize = new System.Drawing.Size(470, 331);
            Controls.Add(imbadaPlot);
            Text = imbadaPlot.PlotTitle;
            ResumeLayout(false);
        }

        public NPlot.Windows.PlotSurface2D PlotSurface2D1
        {
            get { return imbadaPlot.PlotSurface2D1; }
        }

        public NPlot.IDrawable Plot
        {
            get { return imbadaPlot.Plot; }
            set { imbadaPlot.Plot = value; }
        }

        /// <summary>
        /// The title is shown above the plot and in the caption bar.
        /// </summary>
        public string PlotTitle
        {
            get { return imbadaPlot.PlotTitle; }
            set { imbadaPlot.PlotTitle = value; Text = value; }
        }

        public void RefreshAndShow()
        {
            PlotSurface2D1.Refresh();
            Show();
        }
    }
}
