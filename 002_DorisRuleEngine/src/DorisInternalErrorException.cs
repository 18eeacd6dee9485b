/*
 * An Exception subclass with no added state; every constructor just passes its arguments to
 * Exception.
 */
using System;

namespace DorisRuleEngine
{
    public class DorisInternalErrorException : Exception
    {
        public DorisInternalErrorException() : base() {}

        public DorisInternalErrorException(string message) : base(message) { }

        public DorisInternalErrorException(string message, Exception inner) : base(message, inner) { }
    }
}
