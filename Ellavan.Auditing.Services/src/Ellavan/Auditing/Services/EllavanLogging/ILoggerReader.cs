using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its implementations (SilencedLogger) and callers.
    /// </summary>
    public interface ILoggerReader
    {
        IEnumerable<ServiceRecord> GetRecords();

        IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter);
    }
}
