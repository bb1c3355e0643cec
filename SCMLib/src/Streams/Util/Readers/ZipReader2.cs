/*
 * Enumerates the items of type T stored in the entries of one or more zip files, file by file and
 * entry by entry in archive order. Each entry is read through its own ZipEntryReader2 conveyer,
 * and an entry is finished when its conveyer returns null. Each GetEnumerator call gives a
 * separate enumerator holding its own copy of the file list.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Readers
{
	public class ZipReader2<T> : IReader<T>, IEnumerable<T>
	{
		readonly List<string> fileName = new List<string>();
		IBinarySerializer2<T> serializer;

		public ZipReader2(string fileName, IBinarySerializer2<T> serializator)
		{
			this.fileName.Add(fileName);
			this.serializer = serializator;
		}

		public ZipReader2(ICollection<string> fileList, IBinarySerializer2<T> serializer)
		{
			this.fileName.AddRange(fileList);
			this.serializer = serializer;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new Enumerator(fileName, serializer);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		sealed class Enumerator : IEnumerator<T>
		{
			List<string> fileName = new List<string>();
			string fileNameCurrent = null;
			long entriesCount = 0;
			/// <summary>
			/// Both indexes start at -1, meaning no file or entry is open yet.
			/// </summary>
			int indexFileName = -1;
			int indexEntry = -1;
			T current = default(T);
			bool inited = false;
			IBinarySerializer2<T> serializer;
			IDisposableInputConveyer<T> inputConveyer;

			public Enumerator(ICollection<string> fileList, IBinarySerializer2<T> serializer)
			{
				this.serializer = serializer;
				this.fileName.AddRange(fileList);
			}

			public T Current
			{
				get { return current; }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return current; }
			}

			public void Init()
			{
				if (inited)
					return;

				if (MoveToNextFile())
					MoveToNextEntry();

				inited = true;
			}

			public void Finish()
			{
				ClearState();
				indexFileName = -1;
				inited = false;
			}

			/// <summary>
			/// Reads from the open entry first. When that entry yields nothing, it opens the next
			/// entry, or else the next file, and tries again. For files with 2 and 0 entries: after
			/// entry 1 of the first file is used up, MoveToNextEntry fails and the second file
			/// opens. That file has no entries, so the next round finds nothing to open and returns
			/// false.
			/// </summary>
			public bool MoveNext()
			{
				Init();

				while (true)
				{
					if (MoveNextEntry())
						return true;

					if (MoveToNextEntry() || MoveToNextFile())
						continue;

					return false;
				}
			}

			bool MoveToNextFile()
			{
				ClearState();
				if (indexFileName < fileName.Count - 1)
				{
					++indexFileName;
					fileNameCurrent = fileName[indexFileName];
				}
				else
					return false;

				// A null name in the list makes the current MoveNext return false.
				if (fileNameCurrent == null)
					return false;

				// The archive is opened here only to count its entries; each entry is opened again
				// later by its own reader.
				using (ZipArchiveFile zipArchive = new ZipArchiveFile(fileNameCurrent))
				{
					entriesCount = zipArchive.EntriesCount;
				}

				return true;
			}

			bool MoveToNextEntry()
			{
				if (indexEntry == entriesCount - 1)
				{
					ClearState();
					return false;
				}

				++indexEntry;

				ZipEntryReader2<T> zf = new ZipEntryReader2<T>(fileNameCurrent, indexEntry, serializer);
				inputConveyer = zf.CreateInput();
				return true;
			}

			bool MoveNextEntry()
			{
				if (inputConveyer == null)
					return false;

				current = inputConveyer.Read();
				if (current == null)
					return false;

				return true;
			}

			void ClearState()
			{
				fileNameCurrent = null;
				entriesCount = 0;
				indexEntry = -1;
				if (inputConveyer != null) {
					inputConveyer.Dispose();
					inputConveyer = null;
				}
			}

			public void Reset()
			{
			}

			public void Dispose()
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}
			/// <summary>
			/// Finish resets the indexes, so a MoveNext after Dispose starts again from the first
			/// file.
			/// </summary>
			protected void Dispose(bool disposing)
			{
				if(disposing)
					Finish();
			}
		}

	}
}
