/*
 * Exception type carrying a message and, optionally, the inner exception that caused it.
 */
using System;

namespace FecpakG2DataSync.Helpers
{
    public class OfflineSyncException : Exception
    {
        public OfflineSyncException(string message)
            : base(message)
        { }

        public OfflineSyncException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
