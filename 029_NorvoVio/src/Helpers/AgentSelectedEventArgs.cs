/*
 * Event data carrying one agent's integer ID, which is set once by the constructor and exposed
 * read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalreTra.Controls;
using ObvoTia;

namespace NorvoVio.Helpers
{
    public class AgentSelectedEventArgs : EventArgs
    {
        private int _AgentID;
        public int AgentID { get { return _AgentID; } }
        public AgentSelectedEventArgs(int AgentID)
        {
            _AgentID = AgentID;
        }
    }
}
