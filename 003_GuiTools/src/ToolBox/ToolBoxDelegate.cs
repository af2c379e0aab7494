using NPlot;
using System.Windows.Forms;

namespace GuiTools.ToolBox {
	#region PhotoTool

	//used for setting parameters
	public delegate void ParameterChangedCallback(double aValue);

	#endregion PhotoTool
}
