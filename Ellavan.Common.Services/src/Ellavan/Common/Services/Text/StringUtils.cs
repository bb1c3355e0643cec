using System;

namespace Ellavan.Common.Services.Text
{
    /// <summary>
    /// Missing from the tree; written from its callers (the cookies of 101 and 106, 017, 023): bytes
    /// as hexadecimal text and back. Callers use both the static and the extension form.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Two upper-case hexadecimal digits per byte, no separators.
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        /// <summary>
        /// Reads two hexadecimal digits per byte, either case; an odd length throws.
        /// </summary>
        public static byte[] HexStringToByteArray(this string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("The hexadecimal string has an odd length.");

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
