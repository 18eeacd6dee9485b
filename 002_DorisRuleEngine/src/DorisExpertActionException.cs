/*
 * A plain Exception subclass offering the three conventional constructors, each forwarding its
 * arguments to the base class.
 */
using System;

namespace DorisRuleEngine
{
    public class DorisExpertActionException : Exception
    {
        public DorisExpertActionException() : base() {}

        public DorisExpertActionException(string message) : base(message) { }

        /// <summary>
        /// Wraps a lower-level failure, keeping it as InnerException.
        /// </summary>
        public DorisExpertActionException(string message, Exception inner) : base(message, inner) { }
    }
}
