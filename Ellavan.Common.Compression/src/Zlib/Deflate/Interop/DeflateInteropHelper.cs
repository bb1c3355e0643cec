using System;
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Resources;

namespace Ellavan.Common.Compression.Zlib.Deflate.Interop
{
    /// <summary>
    /// Helper functions to make it easier to use the interop functions. The native calls are wrapped, the operation result is checked
    /// for errors and all pointers are protected.
    /// </summary>
    internal static class DeflateInteropHelper
    {
        /// <summary>
        /// 15 is zlib's largest window, 32 KB. A negative value selects raw deflate with no header
        /// or checksum.
        /// </summary>
        private const int DEFAULT_WINDOW_BITS = 15;

        /// <summary>
        /// Helper method for initializing inflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        /// <param name="mode">Inflate mode to use</param>
        internal static void inflateInit2_(UnmanagedMemoryWrapper<z_stream> zStreamWrapper, DeflateMode mode)
        {
            // Only null is checked here; the name does not match what the check does.
            ThrowIfInteropOperationFailed(zStreamWrapper);
            // Writes a zeroed z_stream so zalloc, zfree and opaque are null and zlib uses its
            // default allocators.
            ThrowIfStructureSizeMismatch(zStreamWrapper);

            OperationReturnValue(
                InflateNativeInterop.inflateInit2_(
                    zStreamWrapper.Pointer,
                    InflationWindowBitsFrom(mode),
                    ZlibModuleVersion.VersionPtr,
                    Marshal.SizeOf(typeof (z_stream))));
        }

        /// <summary>
        /// Helper method for inflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        /// <param name="input">Input buffer</param>
        /// <param name="inputOffset">Offset in buffer</param>
        /// <param name="inputCount">Valid byte count after offset</param>
        /// <param name="output">Output buffer</param>
        /// <param name="outputOffset">Offset in buffer</param>
        /// <param name="outputCount">Output byte count after offset</param>
        /// <param name="availableInput">Number of input bytes consumed</param>
        /// <param name="availableOutput">Number of output bytes written</param>
        /// <returns>Operation code indication the result of operation</returns>
        internal static DeflateOperationCode inflate(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            byte[] input,
            int inputOffset,
            int inputCount,
            byte[] output,
            int outputOffset,
            int outputCount,
            out int availableInput,
            out int availableOutput)
        {
            ThrowIfInteropOperationFailed(zStreamWrapper);
            ThrowIfArgumentInvalid(input, inputOffset, inputCount);
            ThrowIfArgumentInvalid(output, outputOffset, outputCount);

            DeflateOperationCode operationReturnValue;

            // Both arrays stay pinned only while the native call runs; the z_stream pointers into
            // them go stale once the using blocks exit.
            using (var pinnedInput = new SafeHandleBuffer(input))
            {
                using (var pinnedOutput = new SafeHandleBuffer(output))
                {
                    LinkNativeBuffersWithStream(
                        zStreamWrapper,
                        pinnedInput[inputOffset],
                        inputCount,
                        pinnedOutput[outputOffset],
                        outputCount);

                    // Flush value 0 is Z_NO_FLUSH. Z_OK, Z_STREAM_END, Z_NEED_DICT and Z_BUF_ERROR
                    // pass; any other code throws.
                    operationReturnValue = InflationOperationReturnValueChecks(InflateNativeInterop.inflate(zStreamWrapper.Pointer, 0));
                }
            }

            // The output values are the bytes consumed and written, not the bytes remaining. For
            // example, avail_in 30 of 100 gives 70.
            UpdateDeflateMarshalledStreamProperties(zStreamWrapper, inputCount, outputCount, out availableInput, out availableOutput);

            return operationReturnValue;
        }

        /// <summary>
        /// Set the inflation dictionary.  Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        /// <param name="dictionary">Dictionary buffer</param>
        /// <param name="offset">Offset in buffer</param>
        /// <param name="count">Valid byte count after offset</param>
        internal static void inflateSetDictionary(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            byte[] dictionary,
            int offset,
            int count)
        {
            ThrowIfArgumentInvalid(dictionary, offset, count);

            using (var pinnedDictionary = new SafeHandleBuffer(dictionary))
            {
                // The native call's result is checked here, while the dictionary is still pinned.
                var returnValue = InflateNativeInterop.inflateSetDictionary(zStreamWrapper.Pointer, pinnedDictionary[offset], (uint) count);
                if(returnValue == 0)
                    return;
                OperationReturnValue(returnValue);
            }
        }

        /// <summary>
        /// Helper method for inflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        internal static void inflateReset(UnmanagedMemoryWrapper<z_stream> zStreamWrapper)
        {
            OperationReturnValue(InflateNativeInterop.inflateReset(zStreamWrapper.Pointer));
        }

        /// <summary>
        /// Helper method for inflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        internal static void inflateEnd(UnmanagedMemoryWrapper<z_stream> zStreamWrapper)
        {
            OperationReturnValue(InflateNativeInterop.inflateEnd(zStreamWrapper.Pointer));
        }

        /// <summary>
        /// Helper method for initializing deflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        /// <param name="compressionLevel">Level of compression to apply</param>
        /// <param name="mode">Deflate mode to use</param>
        internal static void deflateInit2_(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            int compressionLevel,
            DeflateMode mode)
        {
            ThrowIfInteropOperationFailed(zStreamWrapper);
            ThrowIfStructureSizeMismatch(zStreamWrapper);

            OperationReturnValue(
                DeflateNativeInterop.deflateInit2_(
                    zStreamWrapper.Pointer,
                    compressionLevel,
                    8, //Can never be anything other than Z_DEFLATED hence hardcoded
                    InflationWindowBitsFrom(mode),
                    8, // Memory level, must be 1 -> 9. 
                    0, // Only Z_DEFAULT_STRATEGY offered currently
                    ZlibModuleVersion.VersionPtr,
                    Marshal.SizeOf(typeof (z_stream))));
        }

        /// <summary>
        /// Helper method for deflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        /// <param name="input">Input buffer</param>
        /// <param name="inputOffset">Offset in buffer</param>
        /// <param name="inputCount">Valid byte count after offset</param>
        /// <param name="output">Output buffer</param>
        /// <param name="outputOffset">Offset in buffer</param>
        /// <param name="outputCount">Output byte count after offset</param>
        /// <param name="mode">Indicator of how to flush state changes</param>
        /// <param name="availableInput">Number of input bytes consumed</param>
        /// <param name="availableOutput">Number of output bytes written</param>
        /// <returns>Operation code indication the result of operation</returns>
        internal static DeflateOperationCode deflate(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            byte[] input,
            int inputOffset,
            int inputCount,
            byte[] output,
            int outputOffset,
            int outputCount,
            FlushMode mode,
            out int availableInput,
            out int availableOutput)
        {
            ThrowIfInteropOperationFailed(zStreamWrapper);
            ThrowIfArgumentInvalid(input, inputOffset, inputCount);
            ThrowIfArgumentInvalid(output, outputOffset, outputCount);

            DeflateOperationCode operationReturnValue;

            using (var pinnedInput = new SafeHandleBuffer(input))
            {
                using (var pinnedOutput = new SafeHandleBuffer(output))
                {
                    LinkNativeBuffersWithStream(
                        zStreamWrapper,
                        pinnedInput[inputOffset],
                        inputCount,
                        pinnedOutput[outputOffset],
                        outputCount);

                    operationReturnValue = InflationOperationReturnValueChecks(
                        DeflateNativeInterop.deflate(zStreamWrapper.Pointer, (int) mode));
                }
            }

            UpdateDeflateMarshalledStreamProperties(zStreamWrapper, inputCount, outputCount, out availableInput, out availableOutput);

            return operationReturnValue;
        }

        /// <summary>
        /// Set the dictionary to use for deflation.  Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        /// <param name="dictionary">Dictionary buffer</param>
        /// <param name="offset">Offset in buffer</param>
        /// <param name="count">Valid byte count after offset</param>
        internal static void deflateSetDictionary(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            byte[] dictionary,
            int offset,
            int count)
        {
            ThrowIfInteropOperationFailed(zStreamWrapper);
            ThrowIfArgumentInvalid(dictionary, offset, count);

            using(var pinnedDictionary = new SafeHandleBuffer(dictionary))
                OperationReturnValue(
                    DeflateNativeInterop.deflateSetDictionary(zStreamWrapper.Pointer, pinnedDictionary[offset], (uint) count));
        }

        /// <summary>
        /// Helper method for deflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        internal static void deflateReset(UnmanagedMemoryWrapper<z_stream> zStreamWrapper)
        {
            ThrowIfInteropOperationFailed(zStreamWrapper);
            OperationReturnValue(DeflateNativeInterop.deflateReset(zStreamWrapper.Pointer));
        }

        /// <summary>
        /// Helper method for deflation. Manually makes sure that pinning occurs.
        /// </summary>
        /// <param name="zStreamWrapper">Unmanaged memory wrapper around z_stream</param>
        internal static void deflateEnd(UnmanagedMemoryWrapper<z_stream> zStreamWrapper)
        {
            ThrowIfInteropOperationFailed(zStreamWrapper);
            OperationReturnValue(DeflateNativeInterop.deflateEnd(zStreamWrapper.Pointer));
        }

        /// <summary>
        /// Returns a new copy, so later changes to the caller's array do not affect pending input.
        /// </summary>
        internal static byte[] SliceBuffer(byte[] input, int inputOffset, int inputCount)
        {
            ThrowIfArgumentInvalid(input, inputOffset, inputCount);
            var buffer = new byte[inputCount];
            Buffer.BlockCopy(input, inputOffset, buffer, 0, inputCount);
            return buffer;
        }

        /// <summary>
        /// Initialize the unmanaged memory with a default z_stream structure
        /// </summary>
        /// <param name="zStreamWrapper">Memory containing z_stream info</param>
        private static void ThrowIfStructureSizeMismatch(UnmanagedMemoryWrapper<z_stream> zStreamWrapper)
        {
            var zStreamStruct = new z_stream();
            zStreamWrapper.MarshalToUnmanaged(ref zStreamStruct);
        }

        private static void ThrowIfInteropOperationFailed(UnmanagedMemoryWrapper<z_stream> zStreamWrapper)
        {
            if (zStreamWrapper == null)
                throw new ArgumentException("zStreamWrapper");
        }

        private static void LinkNativeBuffersWithStream(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            IntPtr inputBuffer,
            int inputBufferLength,
            IntPtr outputBuffer,
            int outputBufferLength)
        {
            // Reads the whole struct back first so zlib's internal state pointer and totals are
            // kept when it is written again.
            z_stream zStreamStruct;
            zStreamWrapper.MarshalToManaged(out zStreamStruct);

            zStreamStruct.next_in = inputBuffer;
            zStreamStruct.avail_in = (uint) inputBufferLength;
            zStreamStruct.next_out = outputBuffer;
            zStreamStruct.avail_out = (uint) outputBufferLength;

            zStreamWrapper.MarshalToUnmanaged(ref zStreamStruct);
        }

        private static void UpdateDeflateMarshalledStreamProperties(
            UnmanagedMemoryWrapper<z_stream> zStreamWrapper,
            int inputBufferLength,
            int outputBufferLength,
            out int availableInput,
            out int availableOutput)
        {
            z_stream structMarshalled;
            zStreamWrapper.MarshalToManaged(out structMarshalled);
            
            var numUnusedInputBytes = inputBufferLength - (int) structMarshalled.avail_in;
            var numUnusedOutputBytes = outputBufferLength - (int) structMarshalled.avail_out;

            availableInput = numUnusedInputBytes;
            availableOutput = numUnusedOutputBytes;
        }

        private static void ThrowIfArgumentInvalid(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            // offset may equal Length, which allows an empty range at the end of the buffer.
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentException(string.Format(CompressionResource.InvalidArgumentValue, offset), "offset");

            // offset + count can overflow int for very large values.
            if (count < 0 || offset + count > buffer.Length)
                throw new ArgumentException(string.Format(CompressionResource.InvalidArgumentValue, count), "count");
        }

        private static void OperationReturnValue(int operationCode)
        {
            var code = (DeflateOperationCode) operationCode;
            // Any code other than Z_OK throws, including Z_STREAM_END.
            if (code != DeflateOperationCode.Z_OK)
                throw new DeflateOperationException(code, string.Format(CompressionResource.InvalidOperationReturnCode, operationCode));
        }

        private static DeflateOperationCode InflationOperationReturnValueChecks(int operationCode)
        {
            var code = (DeflateOperationCode) operationCode;
            switch (code)
            {
                case DeflateOperationCode.Z_OK:
                case DeflateOperationCode.Z_STREAM_END:
                case DeflateOperationCode.Z_NEED_DICT:
                case DeflateOperationCode.Z_BUF_ERROR: // no progress possible, not fatal
                    return code;

                default:
                    throw new DeflateOperationException(code, string.Format(CompressionResource.InvalidOperationReturnCode, operationCode));
            }
        }

        private static int InflationWindowBitsFrom(DeflateMode mode)
        {
            switch (mode)
            {
                case DeflateMode.ZLIB_DEFLATE:
                    return DEFAULT_WINDOW_BITS;

                case DeflateMode.RAW_DEFLATE:
                    return -DEFAULT_WINDOW_BITS;

                default:
                    throw new ArgumentException(string.Format(CompressionResource.InvalidArgumentValue, mode), "mode");
            }
        }
    }
}
