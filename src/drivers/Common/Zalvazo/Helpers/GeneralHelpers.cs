using System;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// Byte order helpers for the values put into device packets.
    /// </summary>
    public static class GeneralHelpers
    {
        /// <summary>
        /// Returns the two bytes of the value, high byte first when bigEndian is set, else low byte first.
        /// </summary>
        public static byte[] ToByteArray(UInt16 value, bool bigEndian)
        {
            byte high = (byte)(value >> 8);
            byte low = (byte)(value & 0xFF);
            return bigEndian ? new byte[] { high, low } : new byte[] { low, high };
        }

        /// <summary>
        /// Returns the two bytes of the value, high byte first.
        /// </summary>
        public static byte[] ToBigEndianByteArray(UInt16 value)
        {
            return ToByteArray(value, true);
        }
    }
}
