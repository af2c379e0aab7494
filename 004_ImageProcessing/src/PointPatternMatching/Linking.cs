/*
 * Holds point pairs matched between point sets A and B and summarizes their shifts. MatchedPair
 * stores both positions, their indices and a link error. It recomputes PositionShift from
 * PositionA to PositionBrot whenever PositionBrot is assigned. LinkStats takes a list of pairs and
 * computes the mean and standard deviation of those shifts on each axis, so PositionBrot should be
 * set on every pair before the stats are built.
 */
using System.Collections.Generic;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;

namespace ImageProcessing.PointPatternMatching
{
    public class LinkStats
    {
        private Vector2D meanShift;
        private Vector2D stdShift;

        public LinkStats(List<MatchedPair> someLinks)
        {
            // The x and y shift components are split into separate arrays so each axis gets its
            // own mean and deviation.
            float[] xs = new float[someLinks.Count];
            float[] ys = new float[someLinks.Count];

            for (int i = 0; i < someLinks.Count; ++i)
            {
                MatchedPair linkRow = someLinks[i];
                xs[i] = linkRow.PositionShift.X;
                ys[i] = linkRow.PositionShift.Y;

            }

            meanShift.X = MathHelper.Average(xs);
            meanShift.Y = MathHelper.Average(ys);

            stdShift.X = (float)MathHelper.StandardDeviation(xs);
            stdShift.Y = (float)MathHelper.StandardDeviation(ys);
        }

        public Vector2D MeanShift
        {
            get
            {
                return meanShift;
            }
        }

        public Vector2D StdShift
        {
            get
            {
                return stdShift;
            }
        }
    }

    public class MatchedPair
    {

        private Vector2D positionA;
        private Vector2D positionB;
        /// <summary>
        /// Set only through PositionBrot; the shift is measured from positionA to this point, not
        /// to positionB.
        /// </summary>
        private Vector2D positionBrot;
        private Vector2D positionShift;
        private int indexInA;
        private int indexInB;
        private double linkError;

        public MatchedPair(Vector2D positionA, Vector2D positionB,
            int indexInA, int indexInB, double linkError)
            {

            this.positionA = positionA;
            this.positionB = positionB;
            this.indexInA = indexInA;
            this.indexInB = indexInB;
            this.linkError = linkError;
           
            }

        public Vector2D PositionA
            {
            get { return positionA; }
        }

        public Vector2D PositionB
            {
            get { return positionB; }
        }

        public int IndexInA
            {
            get { return indexInA; }
            }

        public int IndexInB
            {
            get { return indexInB; }
            }

        public double LinkError
            {
            get { return linkError; }
        }


        public Vector2D PositionBrot
        {
            get { return positionBrot; }
            set 
            { 
                positionBrot = value;
                // Example: A at (2,3) and PositionBrot at (5,1) give a shift of (3,-2).
                positionShift = positionBrot - positionA;
            }
        }

        public Vector2D PositionShift
        {
            get { return positionShift; }
        }

        /// <summary>
        /// Lists the A index and position, the B index and position, then the link error.
        /// </summary>
        public override string ToString()
        {
            return "Aid: " + indexInA + "[" + positionA + "] " +
                   "Bid: " + indexInB + "[" + positionB + "] " +
                   "Error: " + linkError;
                   
        }
    }
}
