/*
 * Signals failed validation, carrying the combined error text as its message.
 */
using System;

namespace ValvaRex.Validation
{
    class ValidationException : Exception
    {
        public ValidationException(string errorMessage)
            : base(errorMessage)
        { }
    }
}
