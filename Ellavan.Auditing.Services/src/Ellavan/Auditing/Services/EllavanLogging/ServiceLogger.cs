using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its callers (074, 102, 107, 111, 113, 114). Appends
    /// service records to one file and reads them back, in the pocket file form that
    /// FilePocketReader reads. With deleteOnDispose the file is a temporary log (113 passes a
    /// random ".tmp" path that retention never removes) and is deleted on Dispose; readers of
    /// existing logs pass false.
    /// </summary>
    public class ServiceLogger : ILogger, ILoggerReader, IDisposable
    {
        private readonly string _filePath;
        private readonly bool _deleteOnDispose;
        private readonly object _sync = new object();
        private readonly BinarySerializer<ServiceRecord> _serializer = new BinarySerializer<ServiceRecord>();

        public ServiceLogger(string filePath, bool deleteOnDispose = false)
        {
            _filePath = filePath;
            _deleteOnDispose = deleteOnDispose;
        }

        public void LogRecord(ServiceRecord record)
        {
            lock (_sync)
            {
                FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(_filePath));
                using (var writer = new SerializablePositionalCollectionWriter<ServiceRecord>(_filePath, _serializer))
                {
                    writer.WriteItem(record);
                }
            }
        }

        /// <summary>
        /// Read at once, so the file is not held open; a missing file holds no records.
        /// </summary>
        public IEnumerable<ServiceRecord> GetRecords()
        {
            lock (_sync)
            {
                if (!File.Exists(_filePath))
                    return new List<ServiceRecord>();
                return new FilePocketReader<ServiceRecord>(_filePath, _serializer).Load().ToList();
            }
        }

        public IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter) => GetRecords().Where(filter).ToList();

        public void Dispose()
        {
            if (_deleteOnDispose)
                FileHelper.DeleteFileSafe(_filePath);
        }
    }
}
