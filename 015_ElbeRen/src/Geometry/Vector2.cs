/*
 * A mutable two-component vector of doubles that converts from and to PointF. ToString produces
 * the form [x,y].
 */
using System.Drawing;

namespace ElbeRen.Geometry
{
  public struct Vector2
  {
    #region variables

    private double x;
    private double y;

    #endregion variables

    #region constructors

    public Vector2(double x, double y)
    {
      this.x = x;
      this.y = y;
    }

    public Vector2(PointF aPointF)
    {
      x = aPointF.X;
      y = aPointF.Y;
    }

    #endregion constructors

    #region properties

    public double X
    {
      get { return x; }
      set { x = value; }
    }

    public double Y
    {
      get { return y; }
      set { y = value; }
    }

    #endregion properties

    #region methods

    /// <summary>
    /// Each coordinate is narrowed to float, so precision beyond float is lost.
    /// </summary>
    public PointF ToPointF()
    {
      return new PointF((float) x, (float) y);
    }

    public override string ToString()
    {
      // Doubles are formatted with the current culture, so a comma decimal separator can appear
      // inside the brackets.
      return "[" + x + "," + y + "]";
    }

    #endregion methods
  }
}
