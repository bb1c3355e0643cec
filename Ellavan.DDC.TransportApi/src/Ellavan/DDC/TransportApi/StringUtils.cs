namespace Ellavan.DDC.TransportApi
{
    using System;
    using System.Linq;

    /// <summary>
    /// Provides utility methods for string and byte conversion operations.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Converts a byte array to its hexadecimal string representation.
        /// </summary>
        /// <param name="bytes">The byte array to convert.</param>
        /// <returns>Hexadecimal string representation of the byte array.</returns>
        public static string ToHexString(this byte[] bytes)
        {
            // BitConverter gives uppercase pairs joined by dashes, such as "0A-FF", which become
            // "0AFF". An empty array gives an empty string.
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        /// <summary>
        /// Converts a hexadecimal string to its byte array representation.
        /// </summary>
        /// <param name="hex">The hexadecimal string to convert.</param>
        /// <returns>Byte array representation of the hexadecimal string.</returns>
        public static byte[] HexStringToByteArray(string hex)
        {
            // Each even index begins a two character pair, so "0aFF" gives {10, 255}. Either
            // letter case is accepted. An odd length throws on the last Substring.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
