/*
 * Event handler signature carrying only a sender and plain EventArgs.
 */
using System;

namespace ElbeRen.IO.Telnet
{
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);

}
