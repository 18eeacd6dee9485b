/*
 * An exception type that carries only a message, passed unchanged to the base Exception.
 */
namespace WBP_Office_Vascular.VascularException
{
    using System;

    internal class WrongSettingException : Exception
    {
        public WrongSettingException(string message) : base(message) { }
    }
}
