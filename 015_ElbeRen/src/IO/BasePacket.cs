/*
 * Abstract packet that collects incoming chunks: addData appends them to rawData. Subclasses
 * implement the full-packet check and return leftover data, using leftOvers to hold it.
 */
using System.Collections.Generic;
using ElbeRen.Interfaces;
using ElbeRen;
using System.Collections ;

namespace ElbeRen.IO
{
	public abstract class BasePacket : IBasePacket
	{
		protected ArrayList rawData;
        protected ArrayList leftOvers;
		public BasePacket()
		{
			rawData = new ArrayList();
            leftOvers = new ArrayList();
		}

		public abstract bool FullPackageReceived(ArrayList data);

		public virtual void addData(ArrayList data)
		{
			rawData.AddRange(data);
		}

        public abstract ArrayList getLeftOverData();

    }
}
