/*
 * Estimates the rotation between two 2D point sets and pairs their points. The constructor runs
 * the whole search at once. Each candidate angle from angleSearch is applied to the angle and
 * distance profiles of set B, and the angle whose profiles best fit those of set A is kept. Every
 * point of A is then linked to its best-fitting point of B, and the links are thinned twice by
 * shift statistics. The results stay in fields (angle offset, rotated B points, links, link
 * statistics), and FindMoreLinks later reads them to add links among points still unmatched,
 * storing each call's result in extraLinks.
 */
using System;
using System.Collections.Generic;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;
using ElbeRen;

namespace ImageProcessing.PointPatternMatching
{
  public class PointPatternMatching
  {
    static float[] angleSearchDefault = MathHelper.GetLinearVector(-5f * (float)Math.PI / 180f, 0.05f * (float)Math.PI / 180f, 201);

    /// <summary>
    /// Stays NaN only until the constructor's search sets it; the setter changes the stored value
    /// but nothing here re-runs the matching with it.
    /// </summary>
    private double angleOffset = Double.NaN;
    private Vector2D[] pointsA;
    private Vector2D[] pointsB;
    /// <summary>
    /// Points of B turned by the negative of the chosen offset, indexed like pointsB; every link's
    /// PositionBrot is taken from here.
    /// </summary>
    private Vector2D[] pointsBrot;
    private float[] angleSearch;
    private WorldViewVectors worldViewVectorsA;
    private WorldViewVectors worldViewVectorsB;
    private List<MatchedPair> initialLinks;
    private LinkStats linkStats;

    /// <summary>
    /// Links found by FindMoreLinks, keyed by the multiplier passed in; their indices count as
    /// taken, so later calls only work on points still left over.
    /// </summary>
    Dictionary<Vector2D,List<MatchedPair>> extraLinks = new Dictionary<Vector2D,List<MatchedPair>>(); 

    /// <summary>
    /// All matching happens during construction, so the arrays must be filled before the call; the
    /// properties only expose the stored results.
    /// </summary>
    public PointPatternMatching(Vector2D[] pointsA, Vector2D[] pointsB, float[] angleSearch)
    {
      this.pointsA = pointsA;
      this.pointsB = pointsB;
      this.angleSearch = angleSearch;
      FindBestTransformation();
    }

    public Vector2D[] PointsA { get { return pointsA; } }

    public Vector2D[] PointsB { get { return pointsB; } }

    public float[] AngleSearch { get { return angleSearch; } }

    public List<MatchedPair> InitialLinks { get { return initialLinks; } }

    public Vector2D[] PointsBrot { get { return pointsBrot; } }

    /// <summary>
    /// Replacing the stats changes the mean and spread that FindMoreLinks filters against.
    /// </summary>
    public LinkStats LinkStats { get { return linkStats; } set { linkStats = value; } }

    public double AngleOffset { get { return angleOffset; } set { angleOffset = value; } }

    /// <summary>
    /// Fills angleOffset, pointsBrot, linkStats and initialLinks in order of dependency: the best
    /// angle is needed for the pairs, the pairs for the stats, and the stats for the filtering.
    /// </summary>
    private void FindBestTransformation()
    {
      worldViewVectorsA = new WorldViewVectors(pointsA);
      worldViewVectorsB = new WorldViewVectors(pointsB);

      double minError = Double.MaxValue;
      float chosenOffset = Single.NaN;
      string errorComment = "";
      foreach(float offset in angleSearch)
      {
        float currentOffset = (float) offset;
        // Sets the offset rather than adding to it, because each profile is rebuilt from its
        // unrotated angles, so the order of angleSearch does not affect the errors.
        worldViewVectorsB.OffsetByAngle(currentOffset);

        double compareError = WorldViewVectors.CompareTwoSets(worldViewVectorsA, worldViewVectorsB);
        // Strict comparison keeps the first angle on ties; an empty angleSearch leaves
        // chosenOffset as NaN.
        if (compareError < minError)
        {
          minError = compareError;
          chosenOffset = currentOffset;
        }

        errorComment += "[" + (currentOffset / Math.PI * 180).ToString("G5") + ":" + compareError.ToString("G5") + "]";
      }

      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "[Angle offset in deg: error] " + errorComment);

      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Minimum angle offset: " + chosenOffset.ToString("G5") + " rad or " + (chosenOffset / Math.PI * 180).ToString("G5") + " deg, error = " + minError.ToString("G5"));

      // The loop left B at the last angle tried, so the chosen angle has to be applied again
      // before pairing.
      angleOffset = (chosenOffset);
      worldViewVectorsB.OffsetByAngle(chosenOffset);

      // Each A point gets exactly one B point, so several A points may share a B index; the next
      // step keeps only the lowest-error link per B index.
      List<MatchedPair> links = WorldViewVectors.GeTMatchedPairs(worldViewVectorsA , worldViewVectorsB);
      List<MatchedPair> linksNew = RemoveDoubleDestinationLinksKeepSmallestError(links);

      AffineTransform2D rotInv = AffineTransform2D.GetRotationTransformationRad(-chosenOffset);
      pointsBrot = rotInv.ForwardTransformation(pointsB);

      foreach (MatchedPair pair in linksNew)
      {
        pair.PositionBrot = pointsBrot[pair.IndexInB];
      }
      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Found " + linksNew.Count + " matches.");

      // compute stats
      LinkStats lstat = new LinkStats(linksNew);

      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Mean shift: " + lstat.MeanShift.X.ToString("G5")
        + " , " + lstat.MeanShift.Y.ToString("G5") + " and std: " + lstat.StdShift.X.ToString("G5")
        + " , " + lstat.StdShift.Y.ToString("G5"));

      // Keeps links whose shift lies within one standard deviation of the mean in X and two in Y;
      // e.g. mean (5,1) and std (2,3) allow X shifts from 3 to 7 and Y shifts from -5 to 7.
      List<MatchedPair> linksFiltered1 = RemoveLongLinks(linksNew, lstat.MeanShift, lstat.StdShift*new Vector2D(1,2));
      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Found " + linksFiltered1.Count + " matches.");

      // recompute stats
      LinkStats lstatFiltered1 = new LinkStats(linksFiltered1);

      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Mean shift: " + lstatFiltered1.MeanShift.X.ToString("G5")
        + " , " + lstatFiltered1.MeanShift.Y.ToString("G5") + " and std: " + lstatFiltered1.StdShift.X.ToString("G5")
        + " , " + lstatFiltered1.StdShift.Y.ToString("G5"));

      // Second pass with statistics recomputed from the survivors, so outliers dropped in the
      // first pass no longer widen the limits.
      List<MatchedPair> linksFiltered2 = RemoveLongLinks(linksFiltered1, lstatFiltered1.MeanShift, lstatFiltered1.StdShift * new Vector2D(1, 2));
      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Found " + linksFiltered2.Count + " matches.");

      // recompute stats
      linkStats = new LinkStats(linksFiltered2);

      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Mean shift: " + linkStats.MeanShift.X.ToString("G5")
        + " , " + linkStats.MeanShift.Y.ToString("G5") + " and std: " + linkStats.StdShift.X.ToString("G5")
        + " , " + linkStats.StdShift.Y.ToString("G5"));
      
      // These final links are the ones FindMoreLinks treats as already matched.
      initialLinks = linksFiltered2;
    }

    /// <summary>
    /// Pairs every unmatched A index with every unmatched B index, where matched means used by
    /// initialLinks or by any earlier FindMoreLinks result; e.g. 3 free A points and 4 free B
    /// points give 12 candidates.
    /// </summary>
    private List<MatchedPair> GetListOfAllPossibleNotMatchedPairs()
    {
      // set up list of indices
      List<int> indA = new List<int>();
      List<int> indB = new List<int>();
      for (int n = 0; n < pointsA.Length; n++)
        indA.Add(n);
      for (int n = 0; n < pointsB.Length; n++)
        indB.Add(n);

      List<MatchedPair> allLinks = new List<MatchedPair>(initialLinks);
      foreach (List<MatchedPair> links in extraLinks.Values)
      {
        allLinks.AddRange(links);
      }

      // remove matched indices
      foreach (MatchedPair pair in allLinks)
      {
        // Removing an index that is already gone does nothing, so an index used by several links
        // causes no error.
        indA.Remove(pair.IndexInA);
        indB.Remove(pair.IndexInB);
      }

      List<MatchedPair> linksList = new List<MatchedPair>();
      foreach (int indAelem in indA)
      {
        foreach (int indBelem in indB)
        {
          Vector2D positionA = pointsA[indAelem];
          Vector2D positionB = pointsB[indBelem];

          // Candidates carry no fit error; FindMoreLinks judges them only by their shift.
          double error = 0;
          MatchedPair pair = new MatchedPair(positionA, positionB, indAelem, indBelem, error);
          pair.PositionBrot = pointsBrot[indBelem];
          linksList.Add(pair);
        }
      }

      return linksList;
    }

    /// <summary>
    /// Needs linkStats from the constructor; stdMultiplier scales its standard deviation per axis,
    /// e.g. (2,2) keeps candidates whose shift lies within two deviations of the mean shift on both
    /// axes.
    /// </summary>
    public List<MatchedPair> FindMoreLinks(Vector2D stdMultiplier)
    {
      List<MatchedPair> links = GetListOfAllPossibleNotMatchedPairs();

      // filter them
      List<MatchedPair> linksFiltered = RemoveLongLinks(links, linkStats.MeanShift, linkStats.StdShift * stdMultiplier);
      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Found " + linksFiltered.Count + " matches with " + stdMultiplier + " multiplier.");

      List<MatchedPair> linksFilteredNoDouble = RemoveDoubleDestinationLinks(linksFiltered);
      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "After removing double links " + linksFilteredNoDouble.Count + " matches remain.");
      // Dictionary.Add throws ArgumentException for a multiplier already used, so each multiplier
      // can be passed once per instance.
      extraLinks.Add(stdMultiplier, linksFilteredNoDouble);
      return linksFilteredNoDouble;

    }

    /// <summary>
    /// Keeps a pair only when both shift components lie within maxShift of the mean shift, bounds
    /// included; e.g. mean X 4 and max X 2 keep an X shift of exactly 6. Input order is kept.
    /// </summary>
    static List<MatchedPair> RemoveLongLinks(List<MatchedPair> links, Vector2D meanShift, Vector2D maxShift)
    {
      List<MatchedPair> linksShortened = new List<MatchedPair>();
      foreach (MatchedPair pair in links)
      {
        if (Math.Abs(pair.PositionShift.X - meanShift.X) <= maxShift.X  &&
            Math.Abs(pair.PositionShift.Y - meanShift.Y) <= maxShift.Y)
        {
          linksShortened.Add(pair);
        }
      }

      return linksShortened;
    }

    /// <summary>
    /// Drops every pair whose B index is shared with another pair and keeps none of them; e.g.
    /// (A0,B1), (A2,B1) and (A3,B4) reduce to (A3,B4). Only B indices are checked, so one A index
    /// may still appear in several kept pairs.
    /// </summary>
    static List<MatchedPair> RemoveDoubleDestinationLinks(List<MatchedPair> links)
    {
      List<MatchedPair> linksShortened = new List<MatchedPair>(links);
      List<MatchedPair> pairsToRemove = new List<MatchedPair>();
      for (int n = 0; n < links.Count; n++)
      {
        pairsToRemove.Clear();
        MatchedPair pair = links[n];

        pairsToRemove.Add(pair);
        for (int m = 0; m < links.Count; m++)
        {
          if (n == m) continue;

          MatchedPair pairm = links[m];
          if (pair.IndexInB == pairm.IndexInB)
          {
            pairsToRemove.Add(pairm);
          }
        }
        // A count of one means pair n is the only link to its B index.
        if(pairsToRemove.Count > 1)
        {
          foreach (MatchedPair pairill in pairsToRemove)
          {
            linksShortened.Remove(pairill);
          }
        }
      }
      return linksShortened;
    }
    /// <summary>
    /// For each B index, finds the pair with the smallest LinkError in that B index's group; e.g.
    /// (A0,B1,error 3) and (A2,B1,error 1) both lead to (A2,B1). The result follows the order in
    /// which the winners first appear.
    /// </summary>
    static List<MatchedPair> RemoveDoubleDestinationLinksKeepSmallestError(List<MatchedPair> links)
    {
      List<MatchedPair> linksFiltered = new List<MatchedPair>();
      List<MatchedPair> illPair = new List<MatchedPair>();
      for (int n = 0; n < links.Count; n++)
      {
        illPair.Clear();
        MatchedPair pair = links[n];

        illPair.Add(pair);
        for (int m = 0; m < links.Count; m++)
        {
          if (n == m) continue;

          MatchedPair pairm = links[m];
          if (pair.IndexInB == pairm.IndexInB)
          {
            illPair.Add(pairm);
          }
        }
     
        double minErrorIllPair = Double.MaxValue;
        MatchedPair choice = illPair[0];
        foreach (MatchedPair pairill in illPair)
        {

          if (pairill.LinkError < minErrorIllPair)
          {            
            minErrorIllPair = pairill.LinkError;
            choice = pairill;
          }
        }

        // add pair
        if (!linksFiltered.Contains(choice))
        {
          // Every member of a group can pick the same winner, so Contains keeps it from being
          // added more than once.
          linksFiltered.Add(choice);
        }
      }

      return linksFiltered;
    }

    /// <summary>
    /// Self-test in which B is A rotated by 3.5 degrees; the 41-value search grid starts at -10
    /// degrees with 0.5 degree spacing.
    /// </summary>
    public static PointPatternMatching LoadTest1()
    {
      Vector2D[] ptsA = new Vector2D[4];
      ptsA[0] = new Vector2D(2, 2);
      ptsA[1] = new Vector2D(1, 3);
      ptsA[2] = new Vector2D(4, 1);
      ptsA[3] = new Vector2D(1, 2.6f);

      AffineTransform2D rotS = AffineTransform2D.GetRotationTransformationDeg(3.5f);

      float[] offSet = MathHelper.GetLinearVector(-10f * (float)Math.PI / 180f, 0.5f * (float)Math.PI / 180f, 41);
      Vector2D[] ptsB = rotS.ForwardTransformation(ptsA);
      return new PointPatternMatching(ptsA, ptsB, offSet);
    }

    /// <summary>
    /// Reads two lines of space-separated numbers, X values on the first and Y values on the
    /// second, and pairs them by position; any further lines are ignored.
    /// </summary>
    public static Vector2D[] ReadDataFromFile(string aFileName)
    {
      List<string> lines = new List<string>();
      try
      {
        using (System.IO.StreamReader sr = new System.IO.StreamReader(aFileName))
        {
          String line;
          while ((line = sr.ReadLine()) != null)
          {
            lines.Add(line);
          }
        }
      }
      catch (Exception ex)
      {
        // Let the user know what went wrong.
        MessageHandler.Instance
          .ExceptionOccured("The file: " + aFileName + " could not be read", ex);
      }

      // A read failure is reported, not thrown; if fewer than two lines were collected, the result
      // is an empty array.
      if (lines.Count < 2)
      {
        return new Vector2D[0];
      }

      string[] xPositionsStrings = lines[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      string[] yPositionsStrings = lines[1].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      // The point count comes from the X line, so the Y line needs at least as many entries;
      // Single.Parse follows the current culture's number format.
      Vector2D[] positions = new Vector2D[xPositionsStrings.Length];
      for (int n = 0; n < xPositionsStrings.Length; n++)
      {
        positions[n].X = Single.Parse(xPositionsStrings[n]);
        positions[n].Y = Single.Parse(yPositionsStrings[n]);
      }
      MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Message1, "Loaded " + xPositionsStrings.Length
        + " points from: " + aFileName);
      return positions;
    }
  }

}
