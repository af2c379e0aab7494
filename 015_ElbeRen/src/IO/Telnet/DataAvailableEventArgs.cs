/*
 * Event arguments that carry one received text string, set in the constructor and read-only
 * afterwards.
 */
using System;

namespace ElbeRen.IO.Telnet
{
    public class DataAvailableEventArgs : EventArgs
    {
        string data;

        public DataAvailableEventArgs(string output)
        {
            data = output;
        }
        public string Data
        {
            get { return data; }
        }
    }
}
