using System;
using System.Text;

namespace Quabevel
{
    /// <summary>
    /// ASCII conversions between the camera protocol's bytes and text.
    /// </summary>
    public static class Conversions
    {
        public static byte[] ToBytes(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        public static string ToString(byte[] b)
        {
            return ToString(b, 0, b.Length);
        }

        /// <summary>
        /// Text stops at the first NUL, so a zero-padded field reads back as the text written.
        /// </summary>
        public static string ToString(byte[] b, int offset, int count)
        {
            int end = Array.IndexOf(b, (byte)0, offset, count);
            return Encoding.ASCII.GetString(b, offset, (end < 0 ? offset + count : end) - offset);
        }

        /// <summary>
        /// Bytes as space-separated hex for the debug log, e.g. "C0 00 FF".
        /// </summary>
        public static string FormatBinary(byte[] b)
        {
            return BitConverter.ToString(b).Replace('-', ' ');
        }
    }
}
