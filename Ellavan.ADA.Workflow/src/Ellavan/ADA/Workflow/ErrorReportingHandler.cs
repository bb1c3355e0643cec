using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.ComponentStatus;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The handler is to be used when we don not collect any changes to handle.
    /// It uses information from logs of failed (not warned) scopes to report about execution results.
    /// </summary>
    public partial class ErrorReportingHandler : IChangeHandler
    {
        private readonly ILogger _logger;
        private readonly ChangeProviderType _providerType;
        private readonly string _itemName;
        private readonly ISubtasksStatusLoader _subtasksStatusLoader;

        public ErrorReportingHandler(
            string itemName, ChangeProviderType providerType, ILogger logger, ISubtasksStatusLoader subtasksStatusLoader = null)
        {
            _itemName = itemName;
            _providerType = providerType;
            _logger = logger;
            _subtasksStatusLoader = subtasksStatusLoader;
        }

        public void Process(IEnumerable<IChange> changes)
        {
            // The changes are ignored; only the scope's statuses and logged records decide what is
            // reported.
            CheckErrors();
        }

        // for now it's enough to filter logs only by moduleName to take into account only AD or EX logs
        private static bool IsTrackedModule(string str4Check)
        {
            // Names are compared case-insensitively; a null name would fail here if
            // EqualsCaseInsensitive is an extension that dereferences its target.
            if (str4Check.EqualsCaseInsensitive(ProductModule.LogonActivity.ToString()))
                return true;
            if (str4Check.EqualsCaseInsensitive(ProductModule.RealTimeLogonActivity.ToString()))
                return true;
            if (str4Check.EqualsCaseInsensitive(ProductModule.MailboxAccess.ToString()))
                return true;
            return str4Check.EqualsCaseInsensitive(ProductModule.PublicFolderAccess.ToString());
        }

        /// <summary>
        /// if at least one subtask of a scope is failed, scope is considered failed
        /// </summary>
        private void CheckErrors()
        {
            // Without a status loader the subtask check is skipped and only logger records are
            // examined.
            if (_subtasksStatusLoader != null)
            {
                // get statuses of current scope subtasks
                List<ItemStatus> statuses = _subtasksStatusLoader.LoadStatuses().Values.ToList();
                // if status of any subtask is failed, scope is considered failed
                if (statuses.Exists(f => f.State == ComponentExecutionState.Failed))
                {
                    Trace.TraceInformation("Scope is failed since it status of at least one subtask is failed");
                    CheckReasonOfFailing();
                    // Returns early so the failure reason is not checked a second time from logger
                    // records.
                    return;
                }
                else
                    Trace.TraceInformation("Scope is not failed since no one of subtasks has failed status");
            }

            // no need to invoke Clear because this logger instance will be disposed soon
            ILoggerReader logger = (ILoggerReader)_logger;
            // scope isn't failed but some errors can exist
            // at first check records of AD logger
            if (logger.GetRecords(f => IsTrackedModule(f.ProductModule)).Any()
                ||
                // then check records of Ex logger
                logger.GetRecords(f => IsTrackedModule(f.ProductModule)).Any())
            {
                Trace.TraceInformation("Some errors were found during subtask running");
                CheckReasonOfFailing();
            }
        }
    }
}
