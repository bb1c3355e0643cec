using System;

namespace Ellavan.Common.Compression.Zlib.Deflate
{
	/// <summary>
	/// Callers loop: give input, call Deflate until IsNeedingInput, then Finish and keep calling
	/// Deflate until IsFinished.
	/// </summary>
	public interface IDeflater : IDisposable
	{
        /// <summary>
        /// Finished the deflation process
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// Needs input from client/source
        /// </summary>
		bool IsNeedingInput { get; }

        /// <summary>
        /// Sets input data to be deflated.
        /// </summary>
        /// <param name="input">Input data</param>
		void SetInput(byte[] input);

        /// <summary>
        /// Sets input data to be deflated.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <param name="offset">the data index to start reading from</param>
        /// <param name="count">Length to read. Count of elements to read formed from byte array.</param>
		void SetInput(byte[] input, int offset, int count);

        /// <summary>
        /// Deflates the data
        /// </summary>
        /// <param name="output">Output buffer</param>
        /// <returns>Count of bytes written</returns>
        int Deflate(byte[] output);

        /// <summary>
        /// Deflates the data
        /// </summary>
        /// <param name="output">Output buffer</param>
        /// <param name="outputOffset">the data index to start writing from</param>
        /// <param name="outputCount">Count of bytes to write</param>
        /// <returns>Count of bytes written</returns>
        int Deflate(byte[] output, int outputOffset, int outputCount);

        /// <summary>
        /// Finalizes the deflater and flush any unwritten buffer.
        /// 
        /// A call of Finish() implies a call of Flush().
        /// </summary>
		void Finish();

        /// <summary>
        /// Flushes any unwritten buffer.
        /// </summary>
        void Flush();

        /// <summary>
        /// Resets the deflater
        /// </summary>
		void Reset();

        /// <summary>
        /// Sets dictionary for the deflater.
        /// </summary>
        /// <param name="dictionary">Dictionary data</param>
        void SetDictionary(byte[] dictionary);

        /// <summary>
        /// Sets dictionary for the deflater.
        /// </summary>
        /// <param name="dictionary">Dictionary data</param>
        /// <param name="index">the data index to start reading from</param>
        /// <param name="count">Length to read. Count of elements to read formed from byte array.</param>
		void SetDictionary(byte[] dictionary, int index, int count);
	}
}
