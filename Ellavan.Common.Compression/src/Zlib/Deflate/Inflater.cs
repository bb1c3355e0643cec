/*
 * Decompresses through a native zlib stream whose z_stream lives in unmanaged memory. SetInput
 * copies the caller's bytes into a private leftover buffer; each Inflate hands that whole buffer
 * to native inflate, then keeps only the bytes it did not consume. IsFinished and IsNeedingInput
 * are derived from the last result code, the bytes last written and what input is left. Dispose
 * ends the native stream before freeing its memory.
 */
using System;
using Ellavan.Common.Compression.Zlib.Deflate.Interop;

namespace Ellavan.Common.Compression.Zlib.Deflate
{
    public class Inflater : IInflater
    {
        /// <summary>
        /// Bytes written by the last Inflate; -1 means no Inflate has run since construction or
        /// Reset.
        /// </summary>
        private int _internalAvailOut;
        private bool _isDisposed;
        /// <summary>
        /// Private copy of the input not yet consumed by native inflate.
        /// </summary>
        private byte[] _leftOverBuffer;
        private DeflateOperationCode? _lastOperation;
        private DeflateMode _mode;
        private UnmanagedMemoryWrapper<z_stream> _unmanagedZStreamWrapper;

        public static readonly DeflateMode DefaultDeflateMode = DeflateMode.ZLIB_DEFLATE;

        public Inflater(DeflateMode mode)
        {
            _mode = mode;
            _internalAvailOut = -1;

            //Allocate unmanaged memory to the z_stream object
            _unmanagedZStreamWrapper = new UnmanagedMemoryWrapper<z_stream>();

            // The stream is initialised at once, with window bits chosen from the mode.
            DeflateInteropHelper.inflateInit2_(_unmanagedZStreamWrapper, mode);
        }

        public bool IsFinished
        {
            // Finished also when the last call wrote zero bytes while input remained, not only
            // when zlib reported Z_STREAM_END.
            get { return (_lastOperation == DeflateOperationCode.Z_STREAM_END) || (_internalAvailOut == 0 && _leftOverBuffer != null && _leftOverBuffer.Length > 0); }
        }

        public bool IsNeedingInput
        {
            // Needs input only while not finished and no unconsumed bytes remain.
            get { return !IsFinished && (_leftOverBuffer == null || (_leftOverBuffer.Length == 0)); }
        }

        public bool IsNeedingDictionary
        {
            get
            {
                // Raw deflate carries no dictionary marker, so this question is refused in that
                // mode.
                if (_mode == DeflateMode.RAW_DEFLATE)
                    throw new NotSupportedException(Resources.CompressionResource.UnableToDetermineDictionaryInRawMode);
                return (_lastOperation == DeflateOperationCode.Z_NEED_DICT);
            }
        }

        public int Inflate(byte[] output)
        {
            ThrowIfDisposed();
            return Inflate(output, 0, output.Length);
        }

        public int Inflate(byte[] output, int outputOffset, int outputCount)
        {
            ThrowIfDisposed();

            if (outputCount <= 0)
                throw new ArgumentException(string.Format(Resources.CompressionResource.InvalidArgumentValue, outputCount), "outputCount");

            // SetInput must have been called since construction or Reset, because the leftover
            // buffer and its length are read here.
            int availOut, availIn;
            _lastOperation = DeflateInteropHelper.inflate(
                _unmanagedZStreamWrapper,
                _leftOverBuffer,
                0,
                _leftOverBuffer.Length,
                output,
                outputOffset,
                outputCount,
                out availIn,
                out availOut);

            // The helper's availIn is the number of bytes consumed. If 100 bytes were left and 60
            // were consumed, SetInput(buffer, 60, 40) keeps the last 40 for the next call.
            SetInput(_leftOverBuffer, availIn, _leftOverBuffer.Length - availIn);
            _internalAvailOut = availOut;
            // Returns the bytes written. A result of 0 while input remains makes IsFinished true.
            return availOut;
        }

        public void Reset()
        {
            ThrowIfDisposed();
            // Resets the native stream, then clears the result code, the write count and the
            // leftover input, so the object reads as fresh.
            DeflateInteropHelper.inflateReset(_unmanagedZStreamWrapper);
            _lastOperation = null;
            _internalAvailOut = -1;
            _leftOverBuffer = null;
        }

        public void SetDictionary(byte[] dictionary)
        {
            ThrowIfDisposed();
            SetDictionary(dictionary, 0, dictionary.Length);
        }

        public void SetDictionary(byte[] dictionary, int dictionaryOffset, int dictionaryCount)
        {
            ThrowIfDisposed();
            DeflateInteropHelper.inflateSetDictionary(_unmanagedZStreamWrapper, dictionary, dictionaryOffset, dictionaryCount);
        }

        public void SetInput(byte[] input)
        {
            ThrowIfDisposed();
            SetInput(input, 0, input.Length);
        }

        public void SetInput(byte[] input, int inputOffset, int inputCount)
        {
            ThrowIfDisposed();
            _leftOverBuffer = DeflateInteropHelper.SliceBuffer(input, inputOffset, inputCount);
        }

		public void Dispose()
        {
            // A second Dispose does nothing. inflateEnd must run before the memory holding the
            // z_stream is freed.
            if (_isDisposed)
                return;

            //Release all resources held by the decompressor
            DeflateInteropHelper.inflateEnd(_unmanagedZStreamWrapper);
            _unmanagedZStreamWrapper.Dispose();
            _isDisposed = true;
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(null);
        }
    }
}
