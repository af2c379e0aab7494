using System;

namespace NorvoVio.Helpers
{
    /// <summary>
    /// Event data carrying the lab ID of the picked test submission, fixed at construction.
    /// </summary>
    public class TestSubmissionSelectedEventArgs : EventArgs
    {
        private int _LabID;
        public int LabID { get { return _LabID; } }

        public TestSubmissionSelectedEventArgs(int LabID)
        {
            _LabID = LabID;
        }
    }
}
