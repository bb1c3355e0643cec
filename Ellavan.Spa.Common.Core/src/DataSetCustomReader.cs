/*
 * Reads records from a series of data set accessors and turns failures into log entries instead of
 * exceptions. GetRecordsCore walks each accessor, opens its reader through TryOpenReader and pulls
 * items through TryGetNextRecord, yielding only non-null items. When opening or reading throws a
 * SystemException, the error goes to the class logger, and an event built by the injected factory
 * goes to the caller's log writer. The failed reader or record is then skipped. Other exception
 * types are not caught and reach the enumerating caller.
 */
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Logging;
using System;
using Ellavan.Spa.Common.Core.Properties;
using System.Collections.Generic;
using Common.Logging;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Представляет алгоритм доступа к записям, обеспечивающий контроль возникающих исключений.    
    /// </summary>
    public class DataSetCustomReader : IDataSetAccessorReadStrategy
    {
        /// <summary>
        /// Builds the log events written to the caller's log writer for open and read failures; it
        /// is set once in the constructor and is never null.
        /// </summary>
        private readonly IDataSetReaderLogEventFactory m_log_event_factory;

        public DataSetCustomReader(IDataSetReaderLogEventFactory logEventFactory)
        {
            if (logEventFactory == null)
                throw new ArgumentNullException("logEventFactory");

            this.m_log_event_factory = logEventFactory;
        }

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns a lazy sequence: no reader is opened and no argument is checked until the caller
        /// starts enumerating.
        /// </summary>
        public IEnumerable<T> GetRecords<T>(IEnumerable<IDataSetAccessor<T>> accessors, IDataSetWriter<LogEventInfo> logWriter)
            where T : class
        {
            return GetRecordsCore(accessors, logWriter);
        }

        /// <summary>
        /// Представляет алгоритм доступа к записям, обеспечивающий контроль возникающих исключений.
        /// </summary>
        /// <param name="accessors">Коллекция акцессоров.</param>
        /// <param name="logWriter">Журнал, в который выполняется сообщение об ошибках при чтении записей.</param>
        protected virtual IEnumerable<T> GetRecordsCore<T>(IEnumerable<IDataSetAccessor<T>> accessors, IDataSetWriter<LogEventInfo> logWriter)
            where T : class
        {
            foreach (var accessor in accessors)
            {
                // A null reader from a failed open is allowed in using. The reader is disposed
                // when its records run out or when enumeration stops early.
                using (
                    IDataSetReader<T> reader = TryOpenReader<T>(accessor, logWriter))
                {
                    if (reader == null)
                        continue;

                    while (!reader.IsEof())
                    {
                        // A failed read or a null item drops only that record, and the loop keeps
                        // reading until IsEof reports the end.
                        T item = default(T);

                        // Если запись является пустой ссылкой, значит запись считается повреждённой.
                        if (!TryGetNextRecord<T>(reader, logWriter, ref item) || item == null)
                            continue;

                        yield return item;
                    }
                }
            }
        }

        public bool TryGetNextRecord<T>(IDataSetReader<T> reader, IDataSetWriter<LogEventInfo> logWriter, ref T item)
        {
            return GetTryGetNextRecordCore<T>(reader, logWriter, ref item);
        }

        /// <summary>
        /// Returns true with item set when the read succeeds. On a SystemException, item keeps its
        /// prior value, the error is logged to both sinks and false is returned.
        /// </summary>
        protected virtual bool GetTryGetNextRecordCore<T>(IDataSetReader<T> reader, IDataSetWriter<LogEventInfo> logWriter, ref T item)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (logWriter == null)
                throw new ArgumentNullException("logWriter");

            try
            {
                item = reader.GetNextRecord();
                return true;
            }
            catch (SystemException ex)
            {
                log.Error(Resources.SID_ERR_WHILE_READING_RECORD, ex);
                logWriter.LogEvent(this.m_log_event_factory.GetLoadRecordError(ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Wraps TryGetNextRecord in a delegate that captures logWriter, so callers can read
        /// records with only the reader and the ref item.
        /// </summary>
        public Delegates.TryGetNextRecordStrategy<T> TryGetNextRecordDelegate<T>(IDataSetWriter<LogEventInfo> logWriter)
        {
            return (IDataSetReader<T> reader, ref T item) =>
            {
                return TryGetNextRecord<T>(reader, logWriter, ref item);
            };
        }

        /// <summary>
        /// Returns the opened reader, or null when OpenReader throws a SystemException, after
        /// logging it to both sinks.
        /// </summary>
        public IDataSetReader<T> TryOpenReader<T>(IDataSetAccessor<T> accessor, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            try
            {
                return accessor.OpenReader();
            }
            catch (SystemException ex)
            {
                log.Error(Resources.SID_ERR_WHILE_OPENING_READER, ex);
                logWriter.LogEvent(this.m_log_event_factory.GetOpenReaderError(ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Navigable counterpart of TryOpenReader that also rejects a null logWriter up front and
        /// returns null after logging when opening fails.
        /// </summary>
        public INavigableDataSetReader<T, TPosition> TryOpenNavigableReader<T, TPosition>(
            INavigableDataSetAccessor<T, TPosition> accessor, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            if (logWriter == null)
                throw new ArgumentNullException("logWriter");

            try
            {
                return accessor.OpenNavigableReader();
            }
            catch (SystemException ex)
            {
                log.Error(Resources.SID_ERR_WHILE_OPENING_READER, ex);
                logWriter.LogEvent(this.m_log_event_factory.GetOpenReaderError(ex.Message));
                return null;
            }
        }
    }
}
