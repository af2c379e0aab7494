/*
 * Holds an integer minimum and maximum as a plain pair; the constructor and setters store the
 * values as given, without checking that Min is at most Max.
 */
using System;

namespace ImageProcessing.ColorFilter
{
    public class Range
    {
        #region localvariables

        private int min;
        private int max;
		
		#endregion

		#region publicProperties
        public int Min
        {
            get { return min; }
            set { min = value; }
        }
        public int Max
        {
            get { return max; }
            set { max = value; }
        }
		#endregion
		
		#region constructors

        public Range(int min, int max)
        {
            this.min = min;
            this.max = max;
        }
		#endregion
		
		#region methods

		#endregion
    }
}
