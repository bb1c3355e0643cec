/*
 * Saves a batch of named data sets through a bulk copier and keeps a position log for each set, so
 * each set resumes from its last stored reader position. StartOperations and EndOperations bracket
 * the whole batch, and every reader is disposed after its turn even on failure. A set is reported
 * as stored only once its reader reaches EOF. If a set's position log cannot be opened, that set
 * is skipped; if its stored position cannot be read, the log is deleted and recreated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Common.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
	public sealed class WriterWrapper<T>
	{
		private readonly IAuditArchiveBulkDataCopier<T> auditArchiveCopier;

		private static readonly ILog Log;

		private readonly IDataSetWriter<LogEventInfo> logWriter;

		private readonly ILogEventFactory logEventFactory;

		private readonly CancellationToken cancellationToken;

		public WriterWrapper(IAuditArchiveBulkDataCopier<T> auditArchiveCopier, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, CancellationToken cancellationToken)
		{
			this.auditArchiveCopier = auditArchiveCopier;
			this.logWriter = logWriter;
			this.logEventFactory = logEventFactory;
			this.cancellationToken = cancellationToken;
		}

		public void Save(IEnumerable<KeyValuePair<string, INavigableDataSetReader<T, long>>> dataSets, ILogDataHolder<string, string> positionDataHolder, ICollection<string> storedDataSets)
		{
			if (dataSets == null)
			{
				throw new ArgumentNullException(global::e.ek(662712750));
			}
			SaveDataSets(dataSets, positionDataHolder, storedDataSets);
		}

		private void SaveDataSets(IEnumerable<KeyValuePair<string, INavigableDataSetReader<T, long>>> dataSets, ILogDataHolder<string, string> positionDataHolder, ICollection<string> storedDataSets)
		{
			Log.Info(global::e.ek(662712731));
			auditArchiveCopier.StartOperations();
			try
			{
				foreach (KeyValuePair<string, INavigableDataSetReader<T, long>> pair in dataSets)
				{
					try
					{
						// Cancellation is checked once per data set. A cancellation leaves the
						// loop, and the finally blocks still dispose this reader and end the
						// copier's operations.
						cancellationToken.ThrowIfCancellationRequested();
						DataStorageItem<string, long, long> positionLog = positionDataHolder.GetPositionLog(pair.Key);
						using (ResourceWrapper<INavigableDataSet<long, long>> resourceWrapper = WrappersHelper.CreateResourceWrapper<INavigableDataSet<long, long>>(OpenPositionDataSet(positionLog.DataSetAccessor), true))
						{
							// OpenPositionDataSet returns null on a SystemException, after logging
							// an event, so this set is skipped and not marked as stored.
							if (resourceWrapper.Get() == null)
							{
								continue;
							}
							// The position is captured before reading the stored record moves the
							// log, so appends return to that spot.
							long position = resourceWrapper.Get().GetPosition();
							if (!resourceWrapper.Get().IsEof())
							{
								if (TrySetReaderPosition(resourceWrapper.Get(), pair.Value, out long result))
								{
									Log.Trace(string.Format(CultureInfo.InvariantCulture, global::e.ek(662712630), result));
								}
								else
								{
									Log.Error(global::e.ek(662712956));
									// When the stored position is unreadable, the log is replaced
									// with a fresh one. The reader is not repositioned, so copying
									// continues from wherever it already is and appends at the new
									// log's position.
									resourceWrapper.Set(null);
									positionLog.DataSetAccessor.Delete();
									resourceWrapper.Set(positionLog.DataSetAccessor.OpenOrCreateNavigable());
									position = resourceWrapper.Get().GetPosition();
									Log.Warn(global::e.ek(662712867));
								}
							}
							else
							{
								Log.Trace(global::e.ek(662712576));
							}
							DataSetUtils.CopyData(pair.Value, resourceWrapper.Get(), CopyRecord, position, Log);
						}
						if (pair.Value.IsEof())
						{
							storedDataSets.Add(pair.Key);
						}
					}
					finally
					{
						((IDisposable)pair.Value).Dispose();
					}
				}
			}
			finally
			{
				auditArchiveCopier.EndOperations();
			}
		}

		private INavigableDataSet<long, long> OpenPositionDataSet(INavigableDataSetAccessor<long, long> accessor)
		{
			try
			{
				return accessor.OpenOrCreateNavigable();
			}
			catch (SystemException ex)
			{
				Log.Error(global::e.ek(662713025), ex);
				LogEventInfo eventInfo = logEventFactory.GetOpenPositionFileError(ex.Message);
				LogUtils.LogEvent(logWriter, eventInfo);
				return null;
			}
		}

		private bool TrySetReaderPosition(IDataSetReader<long> span, INavigable<long> reader, out long position)
		{
			DataSetCustomReader dataSetCustomReader = new DataSetCustomReader(logEventFactory);
			// position is 0 whenever false is returned, and the reader is moved only on success.
			position = 0L;
			if (dataSetCustomReader.TryGetNextRecord(span, logWriter, ref position))
			{
				reader.SetPosition(position);
				return true;
			}
			position = 0L;
			return false;
		}

		private void CopyRecord(IDataSetReader<T> reader)
		{
			auditArchiveCopier.Copy(reader, cancellationToken);
		}

		static WriterWrapper()
		{
			Log = LogManager.GetCurrentClassLogger();
		}
	}
}
