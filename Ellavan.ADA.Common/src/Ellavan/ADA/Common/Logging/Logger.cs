/*
 * Persists service records through an ICollectionStorage and locks on the storage object, so reads
 * and writes that share one storage instance do not overlap. A single record goes through the
 * batch path, and reads copy their results into a list before returning.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Logging
{
	/// <summary>
	/// Implementes service messages logging using provided storage.
	/// </summary>
	public class Logger : ILogger, ILoggerReader
	{
		private ICollectionStorage<ServiceRecord> storage;

		/// <summary>
		/// Initializes a new instance of the <see cref="Logger"/> class.
		/// </summary>
		/// <param name="storage">Underlying storage</param>
		public Logger(ICollectionStorage<ServiceRecord> storage)
		{
			this.storage = storage;
		}

		public void LogRecord(ServiceRecord record)
		{
			LogRecords(new ServiceRecord[] { record });
		}
		public void LogRecords(IEnumerable<ServiceRecord> records)
		{
			ThrowHelper.ThrowIfNull(storage, ResourceStrings.GetString(-1403124231));

			lock (storage)
			{
				storage.Save(records);
			}
		}

		public IEnumerable<ServiceRecord> GetRecords()
		{
			ThrowHelper.ThrowIfNull(storage, ResourceStrings.GetString(-1403124231));

			var results = new List<ServiceRecord>();
			lock (storage)
			{
				// The whole load is consumed under the lock, so callers iterate a private list
				// after the lock is released.
				foreach (var record in storage.Load())
				{
					results.Add(record);
				}
			}

			return results;
		}

		public IEnumerable<ServiceRecord> GetRecords(System.Func<ServiceRecord, bool> filter)
		{
			ThrowHelper.ThrowIfNull(storage, ResourceStrings.GetString(-1403124231));

			var results = new List<ServiceRecord>();
			lock (storage)
			{
				foreach (var record in storage.Load())
				{
					// The filter runs while the lock is held, so a slow filter delays other
					// loggers that use the same storage.
					if (filter(record))
					{
						results.Add(record);
					}
				}
			}
			return results;
		}
	}
}
