/*
 * Writes text records line by line as UTF-8 into a nested file beside the target path, then
 * compresses that file into a temporary file and moves the result onto the target path. The writer
 * is opened lazily by the first GetPosition or WriteRecord call, and that call also writes the
 * optional header once. CompressSnapshot belongs after the last write. Dispose closes the writer
 * and deletes both intermediate files, whether or not compression ran.
 */
using System;
using System.IO;
using System.Text;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class AzureAdSnapshotWriter : IDisposable
	{
		private readonly string _tempNestedSnapPath;
		private readonly string _compressedSnapPath;
		private readonly string _tempSnapFileForCompressPath;

		private readonly SnapshotHeader _snapshotHeader;
		private StreamWriter _writer;

		public AzureAdSnapshotWriter(string snapshotFileName, SnapshotHeader snapshotHeader = null)
		{
			_compressedSnapPath = snapshotFileName;
			_tempNestedSnapPath = Path.ChangeExtension(_compressedSnapPath, IOHelper.NestedSnapshotExtension);

			// Compression output goes to this temporary path first, so the target path only
			// appears once compression has finished.
			_tempSnapFileForCompressPath = FileHelper.GetTempFilePathByFile(_compressedSnapPath);
			_snapshotHeader = snapshotHeader;
		}

		private void CreateWriterAsNeeded()
		{
			if (_writer != null)
				return;
			// Append keeps any content already in the nested file; FileShare.Read lets other
			// readers open it while records are written.
			FileStream fsNested = File.Open(_tempNestedSnapPath, FileMode.Append, FileAccess.Write, FileShare.Read);
			_writer = new StreamWriter(fsNested, Encoding.UTF8);
			WriteSnapshotHeaderIfPossible();
		}

		private void WriteSnapshotHeaderIfPossible()
		{
			if (_snapshotHeader == null)
			{
				return;
			}

			string strHeader = SnapshotHeaderStringConverter.Convert(_snapshotHeader);

			_writer.WriteLine(strHeader);
			_writer.Flush();
		}

		public long GetPosition()
		{
			CreateWriterAsNeeded();

			// Every write is flushed, so this byte offset counts the header and every record
			// written so far.
			return _writer.BaseStream.Position;
		}

		public void WriteRecord(string record)
		{
			CreateWriterAsNeeded();

			_writer.WriteLine(record);
			_writer.Flush();
		}

		public void CompressSnapshot()
		{
			if (_writer != null)
				_writer.Close();

			CompressedFile.Compress(_tempNestedSnapPath, _tempSnapFileForCompressPath);

			// File.Move fails if a file already exists at the target path.
			File.Move(_tempSnapFileForCompressPath, _compressedSnapPath);
		}

		public void Dispose()
		{
			if (_writer != null)
				_writer.Close();

			FileHelper.DeleteFileSafe(_tempNestedSnapPath);
			FileHelper.DeleteFileSafe(_tempSnapFileForCompressPath);
		}
	}
}
