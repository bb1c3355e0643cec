using System;

namespace Ellavan.Common.Compression.Zlib.Deflate
{
    /// <summary>
    /// If IsNeedingDictionary turns true, Inflate cannot go on until SetDictionary is given the
    /// same dictionary the compressor used.
    /// </summary>
    public interface IInflater : IDisposable
	{
        /// <summary>
        /// Finished the inflation process
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// Needs dictionary for decompressing
        /// </summary>
		bool IsNeedingDictionary { get; }
        
        /// <summary>
        /// Need more input for decompressing
        /// </summary>
		bool IsNeedingInput { get; }

        /// <summary>
        /// Inflates the compressed stream
        /// </summary>
        /// <param name="buffer">Output buffer for the decompressed data</param>
        /// <returns>The count of written bytes</returns>
        int Inflate(byte[] buffer);

        /// <summary>
        /// Inflates the compressed stream
        /// </summary>
        /// <param name="buffer">Output buffer for the decompressed data</param>
        /// <param name="index">the data index to start writing from</param>
        /// <param name="count">Count of bytes to write</param>
        /// <returns>The count of written bytes</returns>
        int Inflate(byte[] buffer, int index, int count);

        /// <summary>
        /// Sets input data for decompression
        /// </summary>
        /// <param name="buffer">The compressed data</param>
        void SetInput(byte[] buffer);

        /// <summary>
        /// Sets input data for decompression
        /// </summary>
        /// <param name="buffer">The compressed data</param>
        /// <param name="index">the data index to start reading from</param>
        /// <param name="count">Length to read. Count of elements to read formed from byte array.</param>
        void SetInput(byte[] buffer, int index, int count);

        /// <summary>
        /// Resets the inflater
        /// </summary>
		void Reset();

        /// <summary>
        /// Sets the dictionary which should be used in the inflate process.
        /// </summary>
        /// <param name="buffer">The dictionary data</param>
        void SetDictionary(byte[] buffer);

        /// <summary>
        /// Sets the dictionary which should be used in the inflate process.
        /// </summary>
        /// <param name="buffer">The dictionary data</param>
        /// <param name="index">the data index to start reading from</param>
        /// <param name="count">Length to read. Count of elements to read formed from byte array.</param>
		void SetDictionary(byte[] buffer, int index, int count);
	}
}
