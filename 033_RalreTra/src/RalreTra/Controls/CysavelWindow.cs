namespace RalreTra.Controls
{
	/// <summary>
	/// The lab program's window base under its RalreTra name: the chromeless window of
	/// ObvoTia.Controls with nothing added.
	/// </summary>
	public class CysavelWindow : ObvoTia.Controls.CysavelWindow
	{
	}
}
