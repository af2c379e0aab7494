/*
 * Wraps the designer's NPlot PlotSurface2D: assigning a drawable to Plot replaces what the surface
 * shows, and PlotTitle is passed on to the surface's title.
 */
using NPlot;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GuiTools
{
	public partial class ImbadaPlot : UserControl
	{
		private NPlot.IDrawable plot;
		private string plotTitle = "Imbada Plot";
		
 		public ImbadaPlot()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			init();
		}

		public NPlot.Windows.PlotSurface2D PlotSurface2D1 {
			get { return plotSurface2D1; }
			set{ plotSurface2D1 = value;}
		}

		/// <summary>
		/// The surface is cleared first so that only one plot is shown. Assigning null stores null
		/// but leaves the surface's content as it was.
		/// </summary>
		public NPlot.IDrawable Plot {
			get {return plot; }
			set { plot = value;
				if (plot != null) {
					plotSurface2D1.Clear();
					plotSurface2D1.Add(plot);
				}
			}
		}

		public string PlotTitle {
			get { return plotTitle; }
			set { plotTitle = value; plotSurface2D1.Title = plotTitle; }
		}
		
		private void init()
		{
		}
	}
}
