/*
 * Holds a double-precision minimum and maximum; the constructor and setters store the values as
 * given, so nothing keeps Min at or below Max.
 */
namespace ImageProcessing.ColorFilter
{
    public class RangeD
    {
        #region localvariables

        private double min;
        private double max;
		
		#endregion

		#region publicProperties
        public double Min
        {
            get { return min; }
            set { min = value; }
        }
        public double Max
        {
            get { return max; }
            set { max = value; }
        }
		#endregion
		
		#region constructors

        public RangeD(double min, double max)
        {
            this.min = min;
            this.max = max;
        }
		#endregion
		
		#region methods

		#endregion
    }
}
