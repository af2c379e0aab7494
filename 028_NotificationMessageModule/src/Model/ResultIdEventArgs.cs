/*
 * Event data carrying an optional integer id result.
 */
using System;

namespace NotificationMessageModule.Model
{
    public class ResultIdEventArgs : EventArgs
    {
        public int? Result { get; set; }
    }
}
