/*
 * Describes how a set of points looks from one centre point, as the angle and distance to each of
 * them. The profile can be turned by an angle offset and is resampled by linear interpolation on a
 * fixed angle grid. The constructor computes the raw angles and distances once, and OffsetByAngle
 * re-runs only the resampling. CompareTo compares two profiles sample by sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;

namespace ImageProcessing.PointPatternMatching
{
  public class WorldViewVector
  {
    const float twoPi = (float)(2 * Math.PI);

    /// <summary>
    /// Shared grid from 0 in 1 degree steps; every instance resamples onto it, so Compare always
    /// gets arrays of equal length.
    /// </summary>
    static float[] interpAngles = MathHelper.GetLinearVector(
        0f, 1f * (float)Math.PI / 180f, 360);

    /// <summary>
    /// X holds the angle and Y the distance from pointC to each point of pointsD; it is never
    /// rotated, so offsets do not accumulate.
    /// </summary>
    Vector2D[] anglesMagnitudes;
    Vector2D[] interpAnglesMagnitudes;
    Vector2D pointC;
    Vector2D[] pointsD;
    float angleOffset;

    public WorldViewVector(Vector2D pointC, Vector2D[] pointsD)
    {
      this.pointC = pointC;
      this.pointsD = pointsD;
      ComputeWorldViewVector();
      InterpolateWorldVieVector();
    }

    private void ComputeWorldViewVector()
    {
      int n = pointsD.Length;
      anglesMagnitudes = new Vector2D[n];

      for (int k=0; k < n; k++)
      {
         Vector2D pd = pointsD[k];
         Vector2D vecD = pd - pointC;
         anglesMagnitudes[k].X = vecD.Angle;
         anglesMagnitudes[k].Y = vecD.Magnitude;        
      }
 
    }
    /// <summary>
    /// Needs at least one point in pointsD, since WrappedAngleVector reads the first and last
    /// entries.
    /// </summary>
    private void InterpolateWorldVieVector()
    {
      // copy concept
      Vector2D[] offsetAnglesMagnitudes = new Vector2D[anglesMagnitudes.Length];
      for (int k = 0; k < offsetAnglesMagnitudes.Length; k++)
      {
        offsetAnglesMagnitudes[k] = anglesMagnitudes[k];

        // Shifted angles are wrapped into [0, 2π); e.g. -0.5 rad becomes about 5.783 rad.
        float offsetAngle = offsetAnglesMagnitudes[k].X + angleOffset;
        while (offsetAngle < 0) offsetAngle += twoPi;
        while (offsetAngle >= twoPi) offsetAngle -= twoPi;
        offsetAnglesMagnitudes[k].X = offsetAngle;
      }

      List<Vector2D> angleMag = new List<Vector2D>(offsetAnglesMagnitudes);
      angleMag.Sort(Vector2D.CompareVector2DByXonly);

      Vector2D[] anglesMagWrapped = WrappedAngleVector(angleMag);

      float[] xvals, yvals;
      Vector2D.Vector2DArrayToArrays(anglesMagWrapped, out xvals, out yvals);

      float[] interpMag = InterPolateLinear.GetInterPolateLinear(xvals, yvals, interpAngles);

      interpAnglesMagnitudes = Vector2D.ArraysToVector2DArray(interpAngles, interpMag);
    }

    /// <summary>
    /// Pads the sorted profile with its last entry moved down by 2π and its first entry moved up by
    /// 2π, so that samples near 0 and near 2π interpolate across the seam; e.g. sorted angles 1 and
    /// 5 gain 5-2π and 1+2π at the ends.
    /// </summary>
    private static Vector2D[] WrappedAngleVector(IEnumerable<Vector2D> inVector)
    {
      List<Vector2D> inVectorList = new List<Vector2D>(inVector);
      // get the first element
      Vector2D firstElem = new Vector2D(inVectorList.First());
      Vector2D lastElem = new Vector2D(inVectorList.Last());

      firstElem.X += twoPi;
      lastElem.X -= twoPi;

      inVectorList.Insert(0, lastElem);
      inVectorList.Add(firstElem);

      return inVectorList.ToArray();
    }

    public double CompareTo(WorldViewVector wvvB)
    {
      return Compare(this, wvvB);
    }

    /// <summary>
    /// Sums squared distance differences over all sample angles; 0 means identical profiles at the
    /// current offsets.
    /// </summary>
    private static unsafe double Compare(WorldViewVector wvvA, WorldViewVector wvvB)
    {
      Vector2D[] an1 = wvvA.interpAnglesMagnitudes;
      Vector2D[] an2 = wvvB.interpAnglesMagnitudes;



      int n = an1.Length;
      double cost = 0;
      fixed (Vector2D* pA = an2)
      fixed (Vector2D* pB = an1)
      {
        Vector2D* pA2 = pA;
        Vector2D* pB2 = pB;


        for (int k = 0; k < n; k++)
        {
          double dif = (*pA2).Y - (*pB2).Y;
          cost = cost + dif * dif;
          pA2++;
          pB2++;
        }
      }
      return cost;
    }
    private static double CompareSafe(WorldViewVector wvvA, WorldViewVector wvvB)
    {
      Vector2D[] an1 = wvvA.interpAnglesMagnitudes;
      Vector2D[] an2 = wvvB.interpAnglesMagnitudes;

      int n = an1.Length;
      double cost = 0;
      for (int k = 0; k < n; k++)
      {
        double dif = an1[k].Y - an2[k].Y;
        cost = cost + dif * dif;
      }

      return cost;
    }

    /// <summary>
    /// Replaces the previous offset rather than adding to it.
    /// </summary>
    public void OffsetByAngle(float anAngleOffset)
    {
      angleOffset = anAngleOffset;
      InterpolateWorldVieVector();
    }
  }
}
