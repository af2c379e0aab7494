namespace ImageProcessing.ColorFilter
{
    /// <summary>
    /// Byte-to-byte table indexed by an int; an index outside 0..count-1 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public class LookUpTable
    {

        #region localVariables

        byte[] table;
        int count;

        #endregion

        #region constructors
		/// <summary>
		/// create empty lookup (all values set to 0)
		/// </summary>
		/// <param name="count">count(index range)</param>
        public LookUpTable(int count)
        {
            createLookUp(count,0);
        }
		/// <summary>
		/// create lookup with all values set to aValue
		/// </summary>
		/// <param name="count">count(index range)</param>
		/// <param name="aValue">hold this for all values</param>
        public LookUpTable(int count, byte aValue)
        {
            createLookUp(count,aValue);
        }

        private void createLookUp(int aCount,byte aValue)
        {
            count = aCount;
            table = new byte[aCount];
            //initialize the table
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = aValue;
            }
        }

		/// <summary>
		/// set values between start and end index to value
		/// </summary>
		/// <param name="startIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="aValue"></param>
		public void setRange(int startIndex,int endIndex,byte aValue)
		{
			// Both ends are inclusive: setRange(10, 20, v) writes 11 entries.
			for (int i = startIndex; i < (endIndex+1); i++)
			{
				table[i] = aValue;
			}
		}
        /// <summary>
        /// constructor from existing array
        /// </summary>
        /// <param name="table"></param>
        public LookUpTable(byte[] table)
        {
            // The array is kept by reference, not copied, so later changes to it show through this
            // table.
            this.table = table;
            this.count = table.Length;
        }

        /// <summary>
        /// get value at index
        /// </summary>
        /// <param name="anIndex">index</param>
        /// <returns>returns value</returns>
        public byte valueAt(int anIndex)
        {
            return table[anIndex];
        }
        #endregion

    }
}
