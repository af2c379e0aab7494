using System;

namespace ElbeRen.Geometry
{
  /// <summary>
  /// A 2D affine transform p' = A p + t, with its inverse.
  /// </summary>
  public class AffineTransform2D
  {
    private readonly float a11, a12, a21, a22, tx, ty;

    public AffineTransform2D(float a11, float a12, float a21, float a22, float tx, float ty)
    {
      this.a11 = a11;
      this.a12 = a12;
      this.a21 = a21;
      this.a22 = a22;
      this.tx = tx;
      this.ty = ty;
    }

    /// <summary>
    /// Rotation about the origin by the angle in radians: (x, y) goes to
    /// (x cos a + y sin a, -x sin a + y cos a), counter-clockwise on an image whose y axis points down.
    /// </summary>
    public static AffineTransform2D GetRotationTransformationRad(float anAngle)
    {
      var cos = (float) Math.Cos(anAngle);
      var sin = (float) Math.Sin(anAngle);
      return new AffineTransform2D(cos, sin, -sin, cos, 0.0f, 0.0f);
    }

    public static AffineTransform2D GetRotationTransformationDeg(float anAngle)
    {
      return GetRotationTransformationRad(anAngle * (float) Math.PI / 180.0f);
    }

    public Vector2D ForwardTransformation(Vector2D p)
    {
      return new Vector2D(a11 * p.X + a12 * p.Y + tx, a21 * p.X + a22 * p.Y + ty);
    }

    public Vector2D[] ForwardTransformation(Vector2D[] points)
    {
      var result = new Vector2D[points.Length];
      for (var i = 0; i < points.Length; i++)
        result[i] = ForwardTransformation(points[i]);
      return result;
    }

    public Vector2D InverseTransformation(Vector2D p)
    {
      var det = a11 * a22 - a12 * a21;
      var dx = p.X - tx;
      var dy = p.Y - ty;
      return new Vector2D((a22 * dx - a12 * dy) / det, (-a21 * dx + a11 * dy) / det);
    }

    public Vector2D[] InverseTransformation(Vector2D[] points)
    {
      var result = new Vector2D[points.Length];
      for (var i = 0; i < points.Length; i++)
        result[i] = InverseTransformation(points[i]);
      return result;
    }
  }
}
