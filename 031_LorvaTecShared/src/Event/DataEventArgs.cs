using System;

namespace LorvaTec.Shared.Event
{
    /// <summary>
    /// Event arguments that carry a single value of any type; the value can be replaced after
    /// construction.
    /// </summary>
    public class DataEventArgs<TData> : EventArgs
    {
        private TData _Data;

        /// <summary>
        /// Event arguments that carry a single data value.
        /// </summary>
        /// <param name="data"></param>
        public DataEventArgs(TData data)
        {
            Data = data;
        }

        /// <summary>
        /// Returns the Data
        /// </summary>
        public TData Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
    }
}
