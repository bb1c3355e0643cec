using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.Compression.Zlib.Checksum
{
    /// <summary>
    /// The CRC32 class. Provides calculation of CRC32 checksum.
    /// </summary>
    public class Crc32 : IChecksum
    {
        /// <summary>
        /// Gets or sets the current value of checksum.
        /// </summary>
        public long Value
        {
            get { return checksum; }
            set
            {
                // Only the low 32 bits are kept; higher bits of the long are dropped.
                checksum = (uint)value;
            }
        }
        private uint checksum;

        #region zlib methods declarations
        [DllImport("zLibArchiver.dll", EntryPoint = "crc32")]
        private static extern uint crc32_wa(uint checksum, IntPtr buffer, uint bufferSize);
        #endregion

        /// <summary>
        /// Resets checksum value to initial state.
        /// </summary>
        public void Reset()
        {
            checksum = 0;
        }

        /// <summary>
        /// Updates the checksum with specified value as sequence of 2 bytes.
        /// </summary>
        /// <param name="value">Value to update checksum.</param>
        public void Update(int value)
        {
            // Only the low two bytes of the value are fed, low byte first; 0x1234 feeds 0x34 then
            // 0x12.
            byte[] buffer = new byte[] { (byte)value, (byte)(value >> 8) };
            Update(buffer);
        }

        /// <summary>
        /// Updates the checksum with specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public  void Update(byte[] buffer)
        {
            Update(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Updates the checksum with specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public void Update(byte[] buffer, int offset, int count)
        {
            // Pins the whole buffer and passes the address of element offset, so count bytes are
            // read from there.
            using (SafeHandleBuffer handle = new SafeHandleBuffer(buffer))
            {
                // Passing the running checksum lets calls be chained; after Reset the start value
                // is 0.
                checksum = crc32_wa(checksum, handle[offset], (uint)count);
            }
        }
    }
}
