/*
 * A mutable single-precision 2D vector used as a value type, with arithmetic operators,
 * conversions to and from System.Drawing points, and a NaN pair that marks no vector. Rotate and
 * Normalize change the instance they are called on, so calling them on a copy, such as a list
 * element or a property result, leaves the stored vector unchanged. The static helpers sort, split
 * and join vector arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Interfaces;

namespace ElbeRen.Geometry
{
  /// <summary>
  /// Single-precision 2D vector (a value type). Angles are in radians, counter-clockwise from the
  /// x axis.
  /// </summary>
  public struct Vector2D : IVector2D
  {
    #region variables

    private float x;
    private float y;

    /// <summary>
    /// Marks "no vector"; both coordinates are NaN.
    /// </summary>
    public static readonly Vector2D Empty = new Vector2D(float.NaN, float.NaN);

    #endregion variables

    #region constructors

    public Vector2D(float x, float y)
    {
      this.x = x;
      this.y = y;
    }

    /// <summary>
    /// Narrows each coordinate to float, so precision beyond about seven significant digits is
    /// lost.
    /// </summary>
    public Vector2D(double x, double y)
      : this((float) x, (float) y)
    {
    }

    public Vector2D(Vector2D aVector)
      : this(aVector.x, aVector.y)
    {
    }

    public Vector2D(PointF aPointF)
      : this(aPointF.X, aPointF.Y)
    {
    }

    public Vector2D(Point aPoint)
      : this(aPoint.X, aPoint.Y)
    {
    }

    #endregion constructors

    #region properties

    public float X
    {
      get { return x; }
      set { x = value; }
    }

    public float Y
    {
      get { return y; }
      set { y = value; }
    }

    public float Magnitude
    {
      // Squares and sums in float before the square root; (3,4) gives 5.
      get { return (float) Math.Sqrt(x * x + y * y); }
    }

    public float Angle
    {
      // Ranges from -π to π; (0,-1) gives -π/2, and the zero vector gives 0.
      get { return (float) Math.Atan2(y, x); }
    }

    #endregion properties

    #region methods

    /// <summary>
    /// Rotates this vector in place by the angle in radians.
    /// </summary>
    public void Rotate(float anAngle)
    {
      var cos = Math.Cos(anAngle);
      var sin = Math.Sin(anAngle);
      // Both results are computed from the old x and y before either is stored; writing x first
      // would rotate y with the new x. Example: (1,0) rotated by π/2 gives about (0,1).
      var newX = (float) (x * cos - y * sin);
      var newY = (float) (x * sin + y * cos);
      x = newX;
      y = newY;
    }

    /// <summary>
    /// The vector turned by 90 degrees counter-clockwise.
    /// </summary>
    public Vector2D Perpendicular()
    {
      // (1,0) becomes (0,1), and (0,1) becomes (-1,0).
      return new Vector2D(-y, x);
    }

    /// <summary>
    /// Scales this vector in place to length 1; a zero vector stays zero.
    /// </summary>
    public void Normalize()
    {
      var magnitude = Magnitude;
      // Skips the zero vector to avoid dividing by zero; a NaN magnitude also fails this test, so
      // NaN vectors are left as they are.
      if (magnitude > 0.0f)
      {
        x /= magnitude;
        y /= magnitude;
      }
    }

    public override string ToString()
    {
      return "[" + x + "," + y + "]";
    }

    /// <summary>
    /// With aRounded the coordinates are given to whole units, e.g. "[12,7]".
    /// </summary>
    public string ToString(bool aRounded)
    {
      // Math.Round rounds halves to even, so 2.5 prints as 2 and 3.5 as 4.
      return aRounded ? "[" + Math.Round(x) + "," + Math.Round(y) + "]" : ToString();
    }

    public override bool Equals(object obj)
    {
      // Uses the exact coordinate test of ==, so a vector holding NaN, Empty included, equals
      // nothing, not even itself; IsEmpty is the test for Empty.
      return obj is Vector2D && this == (Vector2D) obj;
    }

    public override int GetHashCode()
    {
      // Shifting y's hash keeps (a,b) and (b,a) from always colliding.
      return x.GetHashCode() ^ (y.GetHashCode() << 1);
    }

    #endregion methods

    #region static helpers

    public static bool IsEmpty(Vector2D aVector)
    {
      return float.IsNaN(aVector.x) && float.IsNaN(aVector.y);
    }

    /// <summary>
    /// Unlike IsEmpty, one NaN coordinate is enough: (NaN,3) counts as NaN here but not as empty.
    /// </summary>
    public static bool IsNan(Vector2D aVector)
    {
      return float.IsNaN(aVector.x) || float.IsNaN(aVector.y);
    }

    public static Vector2D FromPoint(Point aPoint)
    {
      return new Vector2D(aPoint);
    }

    public static Vector2D FromPointF(PointF aPointF)
    {
      return new Vector2D(aPointF);
    }

    /// <summary>
    /// Orders by x only, for sorting; vectors with equal x compare as equal whatever their y.
    /// </summary>
    public static int CompareVector2DByXonly(Vector2D a, Vector2D b)
    {
      return a.x.CompareTo(b.x);
    }

    public static int CompareVector2DArrayByLengthLongestFirst(Vector2D[] a, Vector2D[] b)
    {
      // Comparing b to a reverses the order, so longer arrays sort first.
      return b.Length.CompareTo(a.Length);
    }

    public static void Vector2DArrayToArrays(Vector2D[] vectors, out float[] xValues, out float[] yValues)
    {
      xValues = new float[vectors.Length];
      yValues = new float[vectors.Length];
      for (var i = 0; i < vectors.Length; i++)
      {
        xValues[i] = vectors[i].x;
        yValues[i] = vectors[i].y;
      }
    }

    public static Vector2D[] ArraysToVector2DArray(float[] xValues, float[] yValues)
    {
      // Takes the length of the shorter array; the surplus values of the longer one are ignored.
      var result = new Vector2D[Math.Min(xValues.Length, yValues.Length)];
      for (var i = 0; i < result.Length; i++)
      {
        result[i] = new Vector2D(xValues[i], yValues[i]);
      }
      return result;
    }

    #endregion static helpers

    #region operators

    public static Vector2D operator +(Vector2D a, Vector2D b)
    {
      return new Vector2D(a.x + b.x, a.y + b.y);
    }

    public static Vector2D operator -(Vector2D a, Vector2D b)
    {
      return new Vector2D(a.x - b.x, a.y - b.y);
    }

    public static Vector2D operator -(Vector2D a)
    {
      return new Vector2D(-a.x, -a.y);
    }

    /// <summary>
    /// Element-wise product.
    /// </summary>
    public static Vector2D operator *(Vector2D a, Vector2D b)
    {
      return new Vector2D(a.x * b.x, a.y * b.y);
    }

    public static Vector2D operator *(Vector2D a, float factor)
    {
      return new Vector2D(a.x * factor, a.y * factor);
    }

    public static Vector2D operator *(float factor, Vector2D a)
    {
      return new Vector2D(a.x * factor, a.y * factor);
    }

    /// <summary>
    /// Multiplies in double and narrows back to float through the double constructor.
    /// </summary>
    public static Vector2D operator *(Vector2D a, double factor)
    {
      return new Vector2D(a.x * factor, a.y * factor);
    }

    public static Vector2D operator /(Vector2D a, float divisor)
    {
      return new Vector2D(a.x / divisor, a.y / divisor);
    }

    public static Vector2D operator /(Vector2D a, double divisor)
    {
      return new Vector2D(a.x / divisor, a.y / divisor);
    }

    public static bool operator ==(Vector2D a, Vector2D b)
    {
      return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2D a, Vector2D b)
    {
      return !(a == b);
    }

    public static implicit operator PointF(Vector2D a)
    {
      return new PointF(a.x, a.y);
    }

    public static explicit operator Point(Vector2D a)
    {
      // Rounds each coordinate to the nearest whole number, halves to even, before the cast to
      // int.
      return new Point((int) Math.Round(a.x), (int) Math.Round(a.y));
    }

    public static implicit operator Vector2D(PointF aPointF)
    {
      return new Vector2D(aPointF);
    }

    public static explicit operator Vector2D(Point aPoint)
    {
      return new Vector2D(aPoint);
    }

    #endregion operators
  }
}
