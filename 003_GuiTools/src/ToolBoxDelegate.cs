/*
 * Declares three delegate signatures: two internal, taking nothing or one string, and one public,
 * taking a PointF array.
 */
using System;
using System.Drawing;
using NPlot;
using System.Windows.Forms;

namespace GuiTools
{
	internal delegate void SplashShowCloseDelegate();

	internal delegate void StringParameterDelegate(String text);

	#region GuiTools

	/// <summary>
	/// Receives the whole set of points in one array rather than one call per point.
	/// </summary>
	public delegate void PointsSelectedCallback(PointF[] aPointArray);

	#endregion GuiTools
}
