/*
 * Writes and reads fixed 58-byte UTF-16 name fields in packet buffers, holding up to 29 characters
 * each.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    public static class ProfileStrings
    {
        public const int MaxNameLength = 29;
        public const int MaxLengthInBytes = MaxNameLength * sizeof(ushort); // 29 chars of 2 bytes each.

        public static byte[] SetString(byte[] buffer, int index, string name)
        {
            UnicodeEncoding enc = new UnicodeEncoding();
            // The whole field is zeroed first, so a shorter or empty name leaves zero padding;
            // longer names are cut to 29 UTF-16 code units.
            Array.Clear(buffer, index, MaxLengthInBytes);
            if (!string.IsNullOrEmpty(name))
            {
                if (name.Length > MaxNameLength)
                    name = name.Substring(0, MaxNameLength);
                enc.GetBytes(name).CopyTo(buffer, index);
            }
            return buffer;
        }

        public static string GetString(byte[] data, int index)
        {
            UnicodeEncoding enc = new UnicodeEncoding();
            // Reads the full 58 bytes and strips NUL and U+FFFF characters from both ends.
            return enc.GetString(data, index, MaxLengthInBytes).Trim('\0', '\xFFFF');
        }
    }
}
