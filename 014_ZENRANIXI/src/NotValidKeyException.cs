/*
 * An exception that carries only a message, passed to Exception.
 */
using System;

namespace ZENRANIX_I
{
    class NotValidKeyException: Exception
    {
        public NotValidKeyException(string message) : base(message)
        {
        }
    }
}
