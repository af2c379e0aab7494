/*
 * Event data for progress messages, with a text fixed at construction and step counts that anyone
 * holding the args may change later. Every constructor passes through the three-argument one,
 * leaving any value not given as null.
 */
using System;

namespace FecpakG2DataSync.Helpers
{
    public class MessageEventArgs : EventArgs
    {
        string _message;
        int? _numberOfSteps;
        int? _stepsComplete;
        /// <summary>
        /// Has no setter, so it keeps the value given to the constructor.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }
        public int? NumberOfSteps
        {
            get { return _numberOfSteps; }
            set
            {
                _numberOfSteps = value;
            }
        }
        public int? StepsComplete
        {
            get { return _stepsComplete; }
            set
            {
                _stepsComplete = value;
            }
        }

        public MessageEventArgs(string message, int? numberOfSteps, int? stepsComplete)
        {
            _message = message;
            _numberOfSteps = numberOfSteps;
            _stepsComplete = stepsComplete;
        }
        public MessageEventArgs(string message)
            : this(message, null, null)
        {
        }
        public MessageEventArgs(string message, int? numberOfSteps)
            : this(message, numberOfSteps, null)
        {
        }
        public MessageEventArgs(int? numberOfSteps)
            : this(null, numberOfSteps, null)
        {
        }
        /// <summary>
        /// Count-only form: (10, 3) gives a null Message, NumberOfSteps 10 and StepsComplete 3.
        /// </summary>
        public MessageEventArgs(int? numberOfSteps, int? stepsComplete)
            : this(null, numberOfSteps, stepsComplete)
        {
        }
    }
}
