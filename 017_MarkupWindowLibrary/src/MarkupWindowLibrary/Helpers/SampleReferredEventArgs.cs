/*
 * Event data that holds the reason a sample was referred. The reason is set in the constructor and
 * is read-only afterwards.
 */
using System;

namespace MarkupWindowLibrary.Helpers
{
    public class SampleReferredEventArgs : EventArgs
    {
        private string _Reason;
        public string Reason
        {
            get { return _Reason; }
        }

        public SampleReferredEventArgs(string reason)
        {
            this._Reason = reason;
        }
    }
}
