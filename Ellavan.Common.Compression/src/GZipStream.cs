using System.IO;
using System;
using Ellavan.Common.Compression.Resources;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// A stream that can compress and decompress using the gzip file format.
	/// </summary>
	/// <remarks>
	/// This stream supports files greater than 4GB.
	/// </remarks>
	public class GZipStream : Stream
	{
		/// <summary>
		/// Initializes a new instance of the GZipStream class.
		/// </summary>
		/// <param name="fileName">The path and name of the file.</param>
		/// <param name="mode">Operation mode: compress or decompress</param>
		/// <param name="level">Compression level or defalt</param>
		public GZipStream(String fileName, CompressionMode mode, CompressionLevel level = CompressionLevel.Default)
		{
			this.FileName = fileName;
			this.OperationMode = mode;
			// Decompression opens with plain "rb" because gzopen takes the level from the mode
			// string only when writing.
			this.OpenGzipFilePointer(fileName,
				mode == CompressionMode.Compress ? // when compression is set
					GetOpenFileModeString("wb", level) : // write in binary mode
					"rb"); // read in binary mode
		}

		/// <summary>
		/// Gets a value that determines if there is more data availible to be decompressed.
		/// </summary>
		public Boolean Available
		{
			get
			{
				// gzeof returns nonzero once the end of the input has been reached, so this is
				// true while more data may still be read.
				return ZlibNativeInterop.gzeof(GzipFilePointer) == 0;
			}
		}

		/// <summary>
		/// Closeds the gzip file pointer and releases all resources.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			// The native handle is released before the base cleanup runs, and this happens whether
			// disposing is true or false.
			this.CloseGzipFilePointer();
			base.Dispose(disposing);
		}
		/// <summary>
		/// Gets a value indicating that the gzip file can be decompressed.
		/// </summary>
		public override Boolean CanRead
		{
			get
			{
				// Supports reading if it was opened for decompression
				return this.OperationMode == CompressionMode.Decompress;
			}
		}

		/// <summary>
		/// Gets a value indicating that the gzip file can be compressed.
		/// </summary>
		public override Boolean CanWrite
		{
			get
			{
				// Supports writting if it was opened for compression
				return this.OperationMode == CompressionMode.Compress;
			}
		}
		/// <summary>
		/// Indicates that the strean does NOT support seeking.
		/// </summary>
		/// <returns>FALSE</returns>
		public override Boolean CanSeek
		{
			get
			{
				// never support seeking
				return false;
			}
		}
		/// <summary>
		/// Reads sizeof(byte) * count bytes out of the compressed gzip file, decompresses the buffer and
		/// places it into the provided buffer at the provided offset.
		/// </summary>
		/// <param name="buffer">Target buffer to store compressed data.</param>
		/// <param name="offset">Zero-relative offset into the target buffer after which to store compressed data.</param>
		/// <param name="count">Number of bytes to be decompressed and stored in the target buffer, starting at offset.</param>
		/// <returns>
		/// The total number of uncompressed bytes realized in the target buffer.
		/// If the end of compressed file is reached, zero.
		/// If -1, an error occurred.
		/// </returns>
		public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
		{
			this.ValidateBufferArguments(buffer, offset, count);
			this.ThrowIfNotOpen();
			SafeHandleBuffer safeHandleBuffer = new SafeHandleBuffer(buffer);
			try
			{
				// The native call gets a pointer to buffer[offset], so ValidateArgs must have
				// confirmed offset + count fits in the array before this point.
				Int32 bytesRead = ZlibNativeInterop.gzread(this.GzipFilePointer, safeHandleBuffer[offset], count);
				// A negative count signals a native failure and becomes an exception, so callers
				// never see -1; zero means end of data.
				this.ThrowIfReadingNegative(bytesRead);
				return bytesRead;
			}
			finally
			{
				((IDisposable)safeHandleBuffer).Dispose();
			}
		}
		/// <summary>
		/// Takes the all data in the buffer at the specified offset, compress it for
		/// the given length. Writes these compressed bytes to the gzip file.
		/// </summary>
		/// <param name="buffer">Source buffer containing compressed data.</param>
		/// <param name="offset">Zero-relative offset within the buffer from which to begin compression.</param>
		/// <param name="count">Number of bytes to be taken from the source buffer and processed.</param>
		public override void Write(Byte[] buffer, Int32 offset, Int32 count)
		{
			this.ValidateWriteBufferArguments(buffer, offset, count);
			this.ThrowIfNotOpen();
			SafeHandleBuffer safeHandleBuffer = new SafeHandleBuffer(buffer);
			try
			{
				// gzwrite returns the number of uncompressed bytes accepted, and only a negative
				// result is treated as an error here.
				Int32 bytesWritten = ZlibNativeInterop.gzwrite(this.GzipFilePointer, safeHandleBuffer[offset], count);
				this.ThrowIfWritingNegative(bytesWritten);
			}
			finally
			{
				((IDisposable)safeHandleBuffer).Dispose();
			}
		}
		/// <summary>
		/// Not Implemented. 
		/// </summary>
		public override void Flush()
		{
		}
		/// <summary>
		/// Not Implemented. 
		/// </summary>
		public override Int64 Seek(Int64 offset, SeekOrigin origin)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Not Implemented. 
		/// </summary>
		public override void SetLength(Int64 value)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Unsupported
		/// </summary>
		public override Int64 Length
		{
			get { throw new NotImplementedException(); }
		}
		/// <summary>
		/// Unsupported
		/// </summary>
		public override Int64 Position
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Closes the gzip file pointer if it is open.
		/// </summary>
		private void CloseGzipFilePointer()
		{
			if (this.GzipFilePointer != IntPtr.Zero)
			{
				ZlibNativeInterop.gzclose(this.GzipFilePointer);
				// The pointer is reset to zero so a second Dispose skips gzclose, and later reads
				// or writes throw through ThrowIfNotOpen.
				this.GzipFilePointer = IntPtr.Zero;
			}
		}
		/// <summary>
		/// A flag determining if we are compressing or decompressing.
		/// </summary>
		private CompressionMode OperationMode { get; set; }

		/// <summary>
		/// The pointer to the gzip file.
		/// </summary>
		private IntPtr GzipFilePointer { get; set; }

		/// <summary>
		/// The path and name of the opened gzip file.
		/// </summary>
		private String FileName { get; set; }

		/// <summary>
		/// Appends the numeric value of the level to the mode, so "wb" with a level of 9 gives
		/// "wb9"; gzopen reads the trailing digit as the compression level. A negative (default)
		/// level appends nothing, so gzopen uses its default level.
		/// </summary>
		private static String GetOpenFileModeString(String fileMode, CompressionLevel level)
		{
			string format = "{0}{1}";
			string arg = fileMode;
			int arg2 = (int)level;
			return arg2 < 0 ? arg : String.Format(format, arg, arg2);
		}

		private void OpenGzipFilePointer(String fileName, String flags)
		{
			// A zero pointer means the native open failed, and the check that follows turns it
			// into an exception naming the file.
			this.GzipFilePointer = ZlibNativeInterop.gzopen_w_flagExt(fileName, flags);
			this.ThrowIfNotOpen();
		}

		private void ThrowIfNotOpen()
		{
			// throw if the file pointer wasn't open
			if (this.GzipFilePointer == IntPtr.Zero)
			{
				String message = CompressionResource.UnableToOpenFile;
				throw new GZlibException(String.Format(message, this.FileName));
			}
		}

		private void ValidateBufferArguments(Byte[] buffer, Int32 offset, Int32 count)
		{
			// Calling Read on a stream opened for compression, or Write on one opened for
			// decompression, throws before any native call.
			if (this.CanRead == false)
			{
				throw new NotSupportedException();
			}
			ValidateArgs(buffer, offset, count);
		}

		private void ValidateWriteBufferArguments(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (this.CanWrite == false)
			{
				throw new NotSupportedException();
			}
			ValidateArgs(buffer, offset, count);
		}

		private static void ValidateArgs(Byte[] buffer, Int32 offset, Int32 count)
		{
			// The check covers buffer == null first, so buffer.Length is never read on a null
			// array.
			if ((buffer == null)
			 || (offset < 0)
			 || (count < 0)
			 || ((offset + count) > buffer.Length))
			{
				throw new ArgumentException();
			}
		}

		private void ThrowIfReadingNegative(Int32 readBytes)
		{
			if (readBytes < 0)
			{
				String message = CompressionResource.UnableToReadFile;
				throw new GZlibException(String.Format(message, this.FileName));
			}
		}

		private void ThrowIfWritingNegative(Int32 writtenBytes)
		{
			if (writtenBytes < 0)
			{
				String message = CompressionResource.UnableToWriteFile;
				throw new GZlibException(String.Format(message, this.FileName));
			}
		}
	}
}
