/*
 * Holds one calibration pass: blob statistics recorded per motor step position, plus derived
 * center, error and scale values. GetStartEnd and GetStartEndUeye pick a blob with the smallest
 * area and return the step positions of its neighbours as a narrowed search range. GetSortedList
 * gives an area-ordered copy without changing the recorded order.
 */
using System;
using System.Collections.Generic;
using ElbeRen;
using ImageProcessing;

namespace IxvoTra
{
	public class CalibrationResult
	{
		public bool CenterFound;
		public int SearchSteps;
		public float CenterError;
		public long CenterPos;

		public double StepsPerPixel;

		public int SearchCount = 30;
		List<BlobStatsSteps> blobList = new List<BlobStatsSteps>();

		public List<BlobStatsSteps> BlobList{ get { return blobList; } }

		public int MinBlobThresh = 5000;

		public List<BlobStatsSteps> GetSortedList()
		{
			// Sorting a copy keeps BlobList in recording order, which the start/end methods rely
			// on because they scan it by index.
			List<BlobStatsSteps> theCopy = new List<BlobStatsSteps>(blobList);
			theCopy.Sort(Comparison);
			return theCopy;
		}

		public int[] GetStartEnd()
		{
			int smallestMin = Int32.MaxValue;
			int smallestMinIndex = 0;
			// Only the first falling run counts, because the loop stops at the first area that is
			// not smaller. For example, areas 900, 500, 700, 300 give index 1 and the range
			// steps[0]..steps[2]; the deeper 300 is ignored.
			for (int i = 0; i < BlobList.Count; i++) {
				BlobStatsSteps bssA = BlobList[i];
				if (bssA.Area < smallestMin) {//is falling
					smallestMin = bssA.Area;
					smallestMinIndex = i;
				} else {
					break;
				}
			}
			// Neighbour indices are clamped to the list bounds, so a minimum at either end yields
			// its own step as one side of the range.
			int s = (int)BlobList[Math.Max(smallestMinIndex - 1, 0)].Steps;
			int e = (int)BlobList[Math.Min(smallestMinIndex + 1, blobList.Count - 1)].Steps;
			return new[]{s, e};
		}

		public int[] GetStartEndUeye()
		{
			int smallestMin = Int32.MaxValue;
			List<int> minimasList = new List<int>();
			List<int> minimasIndexList = new List<int>();
			bool isFalling = false;
			int smallestMinIndex = 0;
			// smallestMin is never reset, so each new overall low is recorded once, when the next
			// area is not lower. For example, areas 900, 500, 700, 300, 400 record 500 at index 1
			// and then 300 at index 3.
			for (int i = 0; i < BlobList.Count; i++) {
				BlobStatsSteps bssA = BlobList[i];
				if (bssA.Area < smallestMin) {//is falling
					smallestMin = bssA.Area;
					smallestMinIndex = i;
					isFalling = false;
				} else if (!isFalling) {
					minimasList.Add(smallestMin);
					minimasIndexList.Add(smallestMinIndex);
					isFalling = true;
				}
			}
			// A minimum still falling at the end of the list is never recorded in the loop, so it
			// is added here.
			if (!isFalling) {
				minimasList.Add(smallestMin);
				minimasIndexList.Add(smallestMinIndex);
			}
			var sortedMinimas = new List<int>(minimasList);
			sortedMinimas.Sort();
			// After an ascending sort, the first entry is the smallest recorded low; IndexOf maps
			// it back to its first position in recording order. In the example, 300 gives si = 3
			// and the range steps[2]..steps[4].
			int smallestMinimasValue = sortedMinimas[0];
			int sortedIndex = minimasList.IndexOf(smallestMinimasValue);
			if (sortedIndex < 0) {
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.All,
				                                     "GetStartEndUeye() smallestMinIndex: " + sortedIndex +
				                                     " minimums: " + minimasList);
			}
			int si = minimasIndexList[sortedIndex];
			int s = (int)BlobList[Math.Max(si - 1, 0)].Steps;
			int e = (int)BlobList[Math.Min(si + 1, BlobList.Count - 1)].Steps;
			return new[]{s, e};
		}

		/// <summary>
		/// Orders blobs by ascending area.
		/// </summary>
		private int Comparison(BlobStatsSteps blobStatsSteps, BlobStatsSteps statsSteps)
		{
			return blobStatsSteps.Area.CompareTo(statsSteps.Area);
		}

		public override string ToString()
		{
			string retVal = "";
			retVal += "CenterFound: " + CenterFound;
			retVal += " CenterError: " + CenterError + "[pixel]";
			retVal += " CenterPos: " + CenterPos + "[steps]";
			retVal += " SearchSteps: " + SearchSteps;
			retVal += " SearchCount: " + SearchCount;
			retVal += " MinBlobThresh: " + MinBlobThresh + "[pixel]";
			retVal += " StepsPerPixel: " + StepsPerPixel.ToString("F4");
			retVal += " BlobList: ".AddNewLine();
			// Each blob is listed on its own line, prefixed with its index.
			for (int i = 0; i < blobList.Count; i++) {
				BlobStats blobStats = blobList[i];
				retVal += i + ": " + blobStats.ToString().AddNewLine();
			}
			return retVal;
		}
	}
}
