/*
 * Converts hex text to bytes, two characters per byte.
 */
using System;

namespace Pcsc
{
    public static class Util
    {
        public static byte[] StringToBytes(string HexString)
        {
            int length = HexString.Length;
            byte[] bytes = new byte[length / 2];

            // "0002" gives {0x00, 0x02}; with an odd length the last Substring runs past the end
            // and throws.
            for (int i = 0; i < length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
