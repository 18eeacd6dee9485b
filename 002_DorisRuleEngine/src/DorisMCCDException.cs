/*
 * Declares an Exception subclass whose constructors only forward the message and inner exception
 * to Exception.
 */
using System;

namespace DorisRuleEngine
{
    public class DorisMCCDException : Exception
    {
        public DorisMCCDException() : base() {}

        public DorisMCCDException(string message) : base(message) { }

        public DorisMCCDException(string message, Exception inner) : base(message, inner) { }
    }
}
