using System;

namespace NorvoVio.Helpers
{
    /// <summary>
    /// Event data carrying the ID and email of the picked staff member, fixed at construction.
    /// </summary>
    public class StaffSelectedEventArgs : EventArgs
    {
        private int _StaffId;
        private string _StaffEmail;
        public int StaffId { get { return _StaffId; } }
        public string StaffEmail { get { return _StaffEmail; } }

        public StaffSelectedEventArgs(int StaffId, string StaffEmail)
        {
            _StaffId = StaffId;
            _StaffEmail = StaffEmail;
        }
    }
}
