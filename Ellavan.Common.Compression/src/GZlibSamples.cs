using System;
using System.IO;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// Sample code to gzip compress or decompress.
	/// </summary>
	public class GZlibSamples
	{
		/// <summary>
		/// Compress a file to a zip gzipped file.
		/// </summary>
		/// <param name="file">Uncomppressed file to read from.</param>
		/// <param name="zipFile">Compressed file to output to.</param>
		public void ZipFile(String file, String zipFile)
		{
			// The stream is opened before the input file, so a missing input still leaves a
			// created output file, which the using block then closes.
			GZipStream gZipStream = new GZipStream(zipFile, CompressionMode.Compress);
			using (gZipStream)
			{
				using (FileStream inputStream = File.OpenRead(file))
				{
					Byte[] buffer = new Byte[4096];
					int read;
					// Only the bytes actually read are written, so a final partial chunk of the
					// 4096-byte buffer adds no stray data.
					while ((read = inputStream.Read(buffer, 0, buffer.Length)) != 0)
					{
						gZipStream.Write(buffer, 0, read);
					}
				}
			}
		}

		/// <summary>
		/// Decompress a gzip compress file.
		/// </summary>
		/// <param name="zipFile">Compressed file to read from.</param>
		/// <param name="outFile">Decompressed file to write to.</param>
		public void UnZipFile(String zipFile, String outFile)
		{
			GZipStream gZipStream = new GZipStream(zipFile, CompressionMode.Decompress);
			using (gZipStream)
			{
				using (BinaryReader reader = new BinaryReader(gZipStream))
				{
					using (FileStream outputFileStream = new FileStream(outFile, FileMode.Create))
					{
						byte[] buff = new byte[4096];
						Int32 bytesRead = 0;

						// BinaryReader.Read passes through to GZipStream.Read, and the loop stops
						// at the zero it returns at the end of the data.
						while ((bytesRead = reader.Read(buff, 0, buff.Length)) != 0)
						{
							outputFileStream.Write(buff, 0, bytesRead);
						}
					}

				}
			}
		}
	}
}
