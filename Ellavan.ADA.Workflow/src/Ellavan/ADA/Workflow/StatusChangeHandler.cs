using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The handler does nothing but save its status to a logger (log file and UI).
    /// It is to be used when there are no more data to collect.
    /// </summary>
    public class StatusChangeHandler : IChangeHandler
    {
        private readonly string _path;
        private readonly string _domain;
        private readonly ChangeProviderType _provider;
        private readonly ILogger _logger;
        public StatusChangeHandler(string path, string domain, ChangeProviderType provider, ILogger logger)
        {
            _path = path;
            _domain = domain;
            _provider = provider;
            _logger = logger;
        }

        /// <summary>
        /// The changes are ignored; each call reports the status from the logger's records.
        /// </summary>
        public void Process(IEnumerable<IChange> changes)
        {
            // Built with no status loader and the default treat-error-as-failed setting, so errors
            // in the log count as failures.
            ResultStatusLogger resultStatusLogger = new ResultStatusLogger(_path, _domain, _provider);
            resultStatusLogger.LogResultStatus((ILoggerReader)_logger);
        }
    }
}
