/*
 * Stores AD change records in a file with BinaryFormatter, one serialized record after another,
 * and reads them back either record by record or, for older files, as a single ADChanges
 * container. Load picks the reader by first probing the file with IsLegacyDump. LoadAdChanges
 * tries the record-by-record reader and falls back to the container reader on any exception. Save
 * rewrites the file, while Append either appends raw records or reads the whole file and rewrites
 * it with the new records at the end.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization.Formatters.Binary;
	using Ellavan.ADA.Common.IO;
	using Ellavan.ADA.Common.IO.Serialization;
	using Ellavan.Common.Services.IO;

	public class ActiveDirectoryChangesStorage : IChangeStorage<ADChangeElem>, ICollectionStorage<ADChangeElem>
	{
		private readonly long legacyLoadFileSize = long.MaxValue;
		private string fileName = string.Empty;
		public ActiveDirectoryChangesStorage(string filePath, long legacyLoadFileSize = long.MaxValue)
		{
			this.fileName = filePath;
			this.legacyLoadFileSize = legacyLoadFileSize;
		}

		/// <summary>
		/// пытаемся прочитать по одной структуре, заполняем ADChanges
		/// если не выходит (большие файлы) - старым методом
		/// </summary>
		public ADChanges LoadAdChanges()
		{
			ADChanges result = null;
			try
			{
				result = new ADChanges();
				// ToList forces the lazy LoadOnebyOne iterator to run inside the try, so a
				// deserialization failure is caught here and the file is reread as a container.
				// Anything added before the failure is discarded along with the old result.
				result.changes.AddRange(this.LoadOnebyOne().ToList());
			}
			catch (Exception e)
			{
				Trace.TraceInformation("ActiveDirectoryChangesStorage .LoadAdChanges() failed: " + e.Message);
				result = ReadChangesFromStorage(this.fileName);
			}

			return result;
		}

		public IEnumerable<ADChangeElem> Load()
		{
			var result = new List<ADChangeElem>();
			var isLegacyDump = IsLegacyDump(this.fileName);
			Trace.TraceInformation("ActiveDirectoryChangesStorage::Load(Data Source: {0}, isLegaqcy: {1})", this.fileName, isLegacyDump);
			if (!isLegacyDump)
			{
				result.AddRange(this.LoadOnebyOne());
			}
			else
			{
				ADChanges result_old = ReadChangesFromStorage(this.fileName);
				result.AddRange(result_old);
			}
			return result;
		}

		/// <summary>
		/// пытаемся прочитать объекты по одному, т.к. вполне может оказаться что файл окажется слишком большим
		/// и получим исключение OutOfMemory
		/// </summary>
		public IEnumerable<ADChangeElem> LoadOnebyOne()
		{
			using (Stream stream = FileCompressionServices.InitializeStream(this.fileName))
			{
				var binaryFormatter = new BinaryFormatter
				{
					Binder = new ADCRDeserializationBinder()
				};
				// Records are read back to back until the position reaches the stream length, so
				// the file must hold nothing but whole serialized ADChangeElem records. The stream
				// is opened on the first MoveNext and disposed when enumeration ends.
				while (stream.Position < stream.Length)
				{
					yield return (ADChangeElem)binaryFormatter.Deserialize(stream);
				}
			}
		}

		/// <summary>
		/// Returns true only when deserializing the first object through DumpVersionBinder raises
		/// LegacyDumpException. An empty file, a successful read and DumpReadException all give
		/// false, and any other exception reaches the caller.
		/// </summary>
		public static bool IsLegacyDump(string filename)
		{
			using (Stream stream = FileCompressionServices.InitializeStream(filename))
			{
				if (stream.Length == 0) return false;
				var binaryFormatter = new BinaryFormatter
				{
					Binder = new DumpVersionBinder()
				};
				try
				{
					binaryFormatter.Deserialize(stream);
					return false;
				}
				catch (DumpReadException)
				{
					return false;
				}
#pragma warning disable 0168
				catch (LegacyDumpException exception)
#pragma warning restore 0168
				{
					return true;
				}
			}
		}
		private static ADChanges ReadChangesFromStorage(String fileName)
		{
			Trace.TraceInformation("ActiveDirectoryChangesStorage.ReadChangesFromStorage()");
			var storage = new global::Ellavan.ADA.Common.IO.Serialization.SerializableObjectStorage<ADChanges>(new ADCRDeserializationBinder(), fileName);
			ADChanges changesContrainer = storage.Load();
			return changesContrainer;
		}


		public void Save(ADChanges adChanges)
		{
			Save(adChanges, this.fileName, false, false);
		}

		private static void Save(ADChanges adChanges, string fileName, bool archive, bool doreset)
		{
			Save((IEnumerable<ADChangeElem>)adChanges, fileName, archive, doreset);
		}

		public void Save(IEnumerable<ADChangeElem> changes)
		{
			Save(changes, this.fileName, false, false);
		}

		private static void Save(IEnumerable<ADChangeElem> changes, string fileName, bool archive, bool doreset)
		{
			Trace.TraceInformation("ADC serialization BinaryFormatter is in use");
			// A doreset of true opens the file with FileMode.Append so records follow the existing
			// content; false uses FileMode.Create, which truncates the file first.
			var fileMode = (doreset ? FileMode.Append : FileMode.Create);
			Trace.TraceInformation("SaveBinaryFormatter FileMode = " + fileMode.ToString());

			using (var stream = new FileStream(fileName, fileMode, FileAccess.Write, FileShare.Write))
			{
				var formatter = new BinaryFormatter();
				foreach (var change in changes)
				{
					formatter.Serialize(stream, change);
				}
			}

			// Compression runs only after the using block has closed the stream.
			if (archive)
			{
				FileCompressionServices.Compess(fileName);
			}
		}

		public void Append(ADChanges adChanges)
		{
			this.Append(adChanges, false);
		}

		public void Append(ADChanges adChanges, bool arhive)
		{
			this.Append((IEnumerable<ADChangeElem>)adChanges, arhive);
		}

		public void Append(IEnumerable<ADChangeElem> changes)
		{
			this.Append(changes, false);
		}

		public void Append(IEnumerable<ADChangeElem> changes, bool arhive)
		{
			if (!File.Exists(this.fileName))
			{
				Save(changes, this.fileName, arhive, true);
				return;
			}

			// An existing file is read whole as a container, the new records are placed after the
			// old ones, and the file is rewritten. If that read throws, the new records are
			// appended to the end instead.
			try
			{
				var result = new List<ADChangeElem>();
				var adChanges = ReadChangesFromStorage(this.fileName);
				result.AddRange(adChanges);
				result.AddRange(changes);
				Trace.TraceInformation("ADC AssignSID :: File: " + this.fileName);
				Save(result, this.fileName, arhive, false);
			}
			catch (Exception)
			{
				// if we can't read file
				Save(changes, this.fileName, arhive, true);
			}
		}

		public void Clear()
		{
			// File.Create truncates the file to zero length and Close releases the handle; the
			// empty file then probes as non-legacy and yields no records.
			File.Create(this.fileName).Close();
		}
	}
}
