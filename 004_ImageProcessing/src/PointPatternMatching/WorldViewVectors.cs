/*
 * Builds one WorldViewVector per point, each seeing all the other points of the same set, and
 * compares two such sets. OffsetByAngle turns every profile at once. CompareTwoSets scores how
 * well the sets fit, and GeTMatchedPairs turns the same best-fit search into point pairs.
 */
using System;
using System.Collections.Generic;
using ElbeRen.Geometry;

namespace ImageProcessing.PointPatternMatching
{
  public class WorldViewVectors
  {
    List<WorldViewVector> wVV;
    Vector2D[] pointsC;
    float angleOffset;

    public WorldViewVectors(Vector2D[] pointsC)
    {
      this.pointsC = pointsC;
      ComputeWorldViewVectors();
    }

    private void ComputeWorldViewVectors()
    {
      wVV = new List<WorldViewVector>();
      int n = pointsC.Length;
      for (int k = 0; k < n; k++)
      {
        Vector2D pc = pointsC[k];

        // Copying the list and removing the centre leaves only the other points, so each set needs
        // at least two points for WorldViewVector to resample.
        List<Vector2D> pointsCn = new List<Vector2D>(pointsC);
        pointsCn.RemoveAt(k);
        wVV.Add(new WorldViewVector(pc, pointsCn.ToArray()));
      }
    }

    public void OffsetByAngle(float anOffsetAngle)
    {
      angleOffset = anOffsetAngle;
      foreach (WorldViewVector wvv in wVV)
      {
        wvv.OffsetByAngle(angleOffset);
      }
    }

    /// <summary>
    /// For each A profile, takes the smallest error against any B profile and sums these minima;
    /// one B profile may serve several A profiles, and the work is A count times B count
    /// comparisons.
    /// </summary>
    public static double CompareTwoSets(WorldViewVectors wvvsA, WorldViewVectors wvvsB)
    {
      List<double> errors = new List<double>();
      double errorSum = 0;
      foreach (WorldViewVector wvvA in wvvsA.wVV)
      {
        double minError = Double.MaxValue;
        foreach (WorldViewVector wvvB in wvvsB.wVV)
        {
          double error = wvvA.CompareTo(wvvB);
          if (error < minError) minError = error;
        }
        errors.Add(minError);
        errorSum += minError;
      }
      return errorSum;
    }

    /// <summary>
    /// Gives one pair per A point, with its best B point's index and error; strict comparison keeps
    /// the first B on ties, and different A points may pick the same B.
    /// </summary>
    public static List<MatchedPair> GeTMatchedPairs(WorldViewVectors wvvsA, WorldViewVectors wvvsB)
    {
      // find matching components
      List<double> errors = new List<double>();
      List<MatchedPair> allPairs = new List<MatchedPair>();
      double errorSum = 0;
      int offset1 = 0;
      for (int n = 0; n < wvvsA.wVV.Count; n++)
      {
        WorldViewVector wvvA = wvvsA.wVV[n];
        double minError = Double.MaxValue;

        for (int m = 0; m < wvvsB.wVV.Count; m++)
        {
          WorldViewVector wvvB = wvvsB.wVV[m];
          double error = wvvA.CompareTo(wvvB);
          if (error < minError)
          {
            minError = error;
            offset1 = m;
          }
        }
        errors.Add(minError);

        // build pairwise matching result
        MatchedPair pair = new MatchedPair(wvvsA.pointsC[n], wvvsB.pointsC[offset1], n, offset1, minError);
        allPairs.Add(pair);
        errorSum += minError;
      }

      return allPairs;
    }
  }
}
