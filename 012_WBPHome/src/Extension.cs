/*
 * Array.Resize hands back the byte array cut or zero-padded to newsize, and Add appends an int
 * cast to byte.
 */
using System;
using System.Collections.Generic;

namespace WBP_Home
{
    public static class Extension
    {
        public static byte[] Resize(this byte[] Byte, int newsize)
        {
            Array.Resize(ref Byte, newsize);
            return Byte;
        }

        public static void Add(this List<byte> list, int item)
        {
            list.Add((byte)item);
        }
    }
}
