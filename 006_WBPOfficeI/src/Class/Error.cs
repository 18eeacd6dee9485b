/*
 * Pairs the left and right error codes of one measurement as public fields.
 */
using System;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public class Error
    {
        public Enum.Error LeftError;
        public Enum.Error RightError;
    }
}
