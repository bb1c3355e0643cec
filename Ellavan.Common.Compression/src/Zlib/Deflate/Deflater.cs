using System;
using Ellavan.Common.Compression.Zlib.Deflate.Interop;

namespace Ellavan.Common.Compression.Zlib.Deflate
{
    public class Deflater : IDeflater, IDisposable
    {
        /// <summary>
        /// A new Deflater does not apply these defaults itself; callers pass level and mode.
        /// </summary>
        public static readonly int DefaultCompressionLevel = 8;
        public static readonly DeflateMode DefaultDeflateMode = DeflateMode.GZIP;

        #region fields
        private bool disposed;

        private byte[] bufferedDataToCompress;
        private FlushMode flushMode;
        private DeflateOperationCode? operationCode;

        // Deflater uses GZIP by default
        private readonly DeflateMode mode;
        private readonly UnmanagedMemoryWrapper<z_stream> zMem;
        #endregion

        /// <summary>
        /// Allocates the native stream state and initializes it for the given level and mode before
        /// any other call.
        /// </summary>
        public Deflater(int compressionLevel, DeflateMode mode)
        {
            this.mode = mode;

            zMem = new UnmanagedMemoryWrapper<z_stream>();
            DeflateInteropHelper.deflateInit2_(zMem, compressionLevel, this.mode);
        }

        /// <summary>
        /// Gets a value indicating whether the compression has been finished.
        /// </summary>
        public bool IsFinished
        {
            // True only after the last deflate call returned Z_STREAM_END; Reset clears it.
            get { return operationCode == DeflateOperationCode.Z_STREAM_END; }
        }

        /// <summary>
        /// Gets a value indicating whether the input buffer is empty.
        /// </summary>
        public bool IsNeedingInput
        {
            get
            {
                // A finished stream never asks for input, even if data is still buffered.
                if (IsFinished)
                {
                    return false;
                }

                if (bufferedDataToCompress == null)
                {
                    return true;
                }

                return bufferedDataToCompress.Length == 0;
            }
        }


        /// <summary>
        /// Reads data compressed to the specified output.
        /// </summary>
        /// <param name="output">The output buffer to compress.</param>
        /// <returns>Number of bytes compressed.</returns>
        public int Deflate(byte[] output)
        {
            CheckDisposed();
            return this.Deflate(output, 0, output.Length);
        }

        /// <summary>
        /// Reads data compressed to the specified output.
        /// </summary>
        /// <param name="output">The output buffer to compress.</param>
        /// <param name="outputOffset">The output buffer offset where to start compress bytes.</param>
        /// <param name="outputCount">The output count to compress.</param>
        /// <returns>
        /// Number of bytes compressed.
        /// </returns>
        public int Deflate(byte[] output, int outputOffset, int outputCount)
        {
            CheckDisposed();

            int detaAvailOut, inputPos;
            // Input must be set first: with no buffered data the Length reads here throw. Each
            // call passes the whole remaining buffer and the current flush mode.
            operationCode = DeflateInteropHelper.deflate(
                zMem,
                bufferedDataToCompress, 0, bufferedDataToCompress.Length,
                output, outputOffset, outputCount,
                FlushMode,
                out inputPos, out detaAvailOut);

            // Keeps only the bytes deflate did not consume, so the next call resumes where this
            // one stopped; when all are used the buffer becomes empty.
            SetInput(bufferedDataToCompress, inputPos, bufferedDataToCompress.Length - inputPos);
            // A full flush lasts until deflate leaves output space unused, then normal mode resumes.
            if (flushMode == FlushMode.Z_FULL_FLUSH && detaAvailOut < outputCount)
            {
                flushMode = FlushMode.Z_NO_FLUSH;
            }
            // The out value is returned as the number of bytes written to output.
            return detaAvailOut;
        }

        /// <summary>
        /// Finishes compression.
        /// </summary>
        public void Finish()
        {
            CheckDisposed();
            // Once Z_FINISH is set, later Flush calls cannot lower it; only Reset does.
            SetFlushMode(FlushMode.Z_FINISH);
        }

        /// <summary>
        /// Flushes deflater stream.
        /// </summary>
        public void Flush()
        {
            CheckDisposed();
            SetFlushMode(FlushMode.Z_FULL_FLUSH);
        }

        /// <summary>
        /// Resets the deflater. Flushes and fully clear state of the deflater.
        /// Allows to use deflater once more.
        /// </summary>
        public void Reset()
        {
            CheckDisposed();
            // Native state is reset first, then the managed flush mode, input and last result are
            // cleared to match.
            DeflateInteropHelper.deflateReset(zMem);

            flushMode = FlushMode.Z_NO_FLUSH;
            bufferedDataToCompress = null;
            operationCode = null;
        }

        /// <summary>
        /// Sets the dictionary to use by deflater.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public void SetDictionary(byte[] dictionary)
        {
            CheckDisposed();
            SetDictionary(dictionary, 0, dictionary.Length);
        }

        /// <summary>
        /// Sets the dictionary to use by deflater.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="dictionaryOffset">The dictionary offset.</param>
        /// <param name="dictionaryCount">The dictionary count.</param>
        public void SetDictionary(byte[] dictionary, int dictionaryOffset, int dictionaryCount)
        {
            CheckDisposed();
            // Passed straight to zlib, which accepts a dictionary only at the right stream state.
            DeflateInteropHelper.deflateSetDictionary(zMem, dictionary, dictionaryOffset, dictionaryCount);
        }

        /// <summary>
        /// Sets the input buffer to compress.
        /// </summary>
        /// <param name="input">The input buffer.</param>
        public void SetInput(byte[] input)
        {
            CheckDisposed();
            SetInput(input, 0, input.Length);
        }

        /// <summary>
        /// Sets the input buffer to compress.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="inputOffset">The input offset.</param>
        /// <param name="inputCount">The input count.</param>
        public void SetInput(byte[] input, int inputOffset, int inputCount)
        {
            CheckDisposed();
            // Stores a slice of the range, so it replaces any input not yet consumed.
            bufferedDataToCompress = DeflateInteropHelper.SliceBuffer(input, inputOffset, inputCount);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // deflateEnd frees zlib's state before the z_stream memory it lives in is freed.
            DeflateInteropHelper.deflateEnd(zMem);
            zMem.Dispose();
            disposed = true;
        }

        /// <summary>
        /// Gets the flush mode.
        /// </summary>
        private FlushMode FlushMode
        {
            get { return flushMode; }
        }

        /// <summary>
        /// Sets the flush mode.
        /// </summary>
        /// <param name="flushMode">The flush mode to set.</param>
        private void SetFlushMode(FlushMode flushMode)
        {
            // Only full flush and finish are taken; any other mode is ignored.
            if (flushMode != FlushMode.Z_FULL_FLUSH && flushMode != FlushMode.Z_FINISH)
            {
                return;
            }

            // Finish is final: no later mode may replace it before Reset.
            if (this.flushMode == FlushMode.Z_FINISH)
            {
                return;
            }

            this.flushMode = flushMode;
        }

        /// <summary>
        /// Checks that deflater was already disposed.
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
    }
}
