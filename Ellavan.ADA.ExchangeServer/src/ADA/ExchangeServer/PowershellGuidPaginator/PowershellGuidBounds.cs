/*
 * Holds a closed range of 32-bit values and renders its ends as GUID strings. Split cuts the range
 * into consecutive pieces, and each piece can report whether it reaches either extreme and give
 * its ends as GUID text through ToGuid.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.ADA.ExchangeServer.PowershellGuidPaginator
{
    public class PowershellGuidBounds
    {
        private UInt32 m_Lower;
        private UInt32 m_Upper = UInt32.MaxValue;

        /// <summary>
        /// The whole range, from the lowest to the highest GUID.
        /// </summary>
        public PowershellGuidBounds()
        {
        }

        public PowershellGuidBounds(UInt32 lower, UInt32 upper)
        {
            m_Lower = lower;
            m_Upper = upper;
        }

        public List<PowershellGuidBounds> Split(UInt32 count)
        {
            // Zero and one are rejected, so two is the smallest accepted count.
            if (count < 2)
            {
                throw new ArgumentException("The split count should be more than 2", "count");
            }

            var result = new List<PowershellGuidBounds>();
            // The width is computed as ulong because the whole range 0 to UInt32.MaxValue holds
            // 2^32 values, one more than UInt32 can store.
            var size = (ulong)m_Upper - (ulong)m_Lower + 1;
            size = size / count;

            var l = m_Lower;
            for (int i = 1; i < count; i++)
            {
                // Each piece ends where the next begins, so neighbours share a boundary. For the
                // whole range split four ways, the size is 1073741824, giving [0, 1073741824],
                // [1073741824, 2147483648], and so on.
                result.Add(new PowershellGuidBounds(l, (UInt32)(l + size)));
                l += (UInt32)size;
            }
            // The last piece runs to the original upper end, which absorbs any remainder from the
            // integer division.
            result.Add(new PowershellGuidBounds(l, m_Upper));

            return result;
        }

        public bool IsLeftLowerBound()
        {
            return m_Lower == 0;
        }

        public string GetLeftBound()
        {
            return ToGuid(m_Lower);
        }

        public bool IsRightHigher()
        {
            return m_Upper == UInt32.MaxValue;
        }

        public string GetRightBound()
        {
            return ToGuid(m_Upper);
        }

        private static void BytesSwap(byte[] bytes, int i, int j)
        {
            byte Temp = bytes[i];
            bytes[i] = bytes[j];
            bytes[j] = Temp;
        }

        private static string ToGuid(UInt32 ShortGuid)
        {
            byte[] GuidBytes = new byte[16];
            using (var MemStream = new MemoryStream(GuidBytes))
            using (var BinWriter = new BinaryWriter(MemStream))
            {
                BinWriter.Write(ShortGuid);
                // Only the maximum value fills all 16 bytes with 0xFF. Any other value leaves the
                // last twelve bytes zero.
                if (ShortGuid == 0xFFFFFFFF)
                {
                    BinWriter.Write(ShortGuid);
                    BinWriter.Write(ShortGuid);
                    BinWriter.Write(ShortGuid);
                }
                BinWriter.Flush();

                // The swaps reverse the four bytes that were written little-endian. The Guid
                // constructor reads them as a little-endian field, so 0x12345678 renders as
                // 78563412-0000-0000-0000-000000000000.
                BytesSwap(GuidBytes, 0, 3);
                BytesSwap(GuidBytes, 1, 2);
            }
            return new Guid(GuidBytes).ToString();
        }
    }
}
