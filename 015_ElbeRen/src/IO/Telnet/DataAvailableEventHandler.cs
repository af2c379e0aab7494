/*
 * Event handler signature passing a sender and DataAvailableEventArgs to subscribers.
 */
using ElbeRen.IO.Telnet;

namespace ElbeRen.IO.Telnet
{
    public delegate void DataAvailableEventHandler(object sender, DataAvailableEventArgs e);

}
