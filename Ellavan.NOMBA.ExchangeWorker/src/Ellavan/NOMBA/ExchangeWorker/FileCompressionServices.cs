/*
 * Gzip-compresses files and opens files for reading, decompressing them when they begin with the
 * two expected bytes. Main uses the two-path Compess to turn the writer's temp file into the
 * snapshot. The one-path methods compress in place through a sibling ".tmp" file.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Ellavan.NOMBA.ExchangeWorker
{
	public class FileCompressionServices
	{
		static readonly string indicator = @".tmp";
		/// <summary>
		/// For "a.dat": compresses into "a.dat.tmp", deletes "a.dat", then renames the compressed
		/// file back to "a.dat".
		/// </summary>
		public static void Compess(string path)
		{
			string targetPath = path + indicator;
			Compess(path, targetPath);
			File.Delete(path);
			File.Move(targetPath, path);
		}
		public static void Compess(string sourcePath, string targetPath)
		{
			// Any existing target is removed before it is created again.
			if (File.Exists(targetPath))
			{
				File.Delete(targetPath);
			}
			using (FileStream source = File.OpenRead(sourcePath))
			using (FileStream targetStream = File.Create(targetPath))
			using (GZipStream gzStream = new GZipStream(targetStream, CompressionMode.Compress))
			{
				// Copies in 4096-byte chunks; leaving the using block disposes the GZipStream
				// first, which finishes the compressed data before the file closes.
				byte[] buffer = new byte[4096];
				int readBytes;

				while ((readBytes = source.Read(buffer, 0, buffer.Length)) != 0)
				{
					gzStream.Write(buffer, 0, readBytes);
				}
			}
		}
		public static void Compress(string path)
		{
			Compess(path, path + indicator);
			// File.Replace moves the .tmp file over the original and removes the .tmp file.
			// The end result at path is the compressed data.
			File.Replace(path + indicator, path, null);
		}
		public static Stream InitializeStream(string path)
		{
			Stream fileStream = File.OpenRead(path);
			if (IsFileCompressed(path))
				return new GZipStream(fileStream, CompressionMode.Decompress);

			return fileStream;
		}
		/// <summary>
		/// Returns false at the first mismatch; a file shorter than two bytes also gives false,
		/// because ReadByte returns -1 at the end of the stream.
		/// </summary>
		public static bool IsFileCompressed(string path)
		{
			bool result = true;
			int[] verifyBytes = { 31, 139 };

			using (FileStream fileStream = File.OpenRead(path))
			{
				foreach (int verifyByte in verifyBytes)
				{
					if (verifyByte != fileStream.ReadByte())
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}
	}
}
