/*
 * Imports stored logon events for a domain, then for its forest root domain when that is a
 * different domain. Process first handles the domain from its snapshot data path, then reads the
 * root domain's distinguished name and converts it to a canonical name. If that names another
 * domain, it is processed from the root save path. ProcessDCLogonEvents builds a
 * LogonEventsProcessor using the thread count from registry settings, and errors inside each
 * import stage are logged and traced rather than rethrown.
 */
using System;
using System.Security.Principal;
using Ellavan.ADA.Common.Providers;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Properties;
using Ellavan.Common.Collections;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.LongTasks;
using Ellavan.Common.LongTasks.Impl;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.WeakReference;
using Ellavan.Service;
using Ellavan.ADA.Common.Registry;
using System.Diagnostics;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.LogonEventsStorage.Entity;

namespace Ellavan.ADA.Common.EventCollector
{
    public class EventLogLogonProcessor
    {
        private readonly ILogger _logger;
        private readonly string _savePath;
        private readonly string _domainName;
        
        public EventLogLogonProcessor(string savePath, string domainName, ILogger logger)
        {
            _savePath = savePath;
            _domainName = domainName;
            _logger = logger;
        }

        public void Process()
        {
            ProcessDCLogonEvents(_domainName, ADSnapshot.GetDataPath(_savePath, _domainName), _logger);

            // Declared outside the try so the catch can report the root domain name, which is
            // still empty if the lookup failed before assignment.
            string rootDomainName = string.Empty;
            try
            {
                rootDomainName = ADChangeSecure.GetRootDomainDNameFromProperty(_domainName);
                if (!string.IsNullOrEmpty(rootDomainName))
                {
                    Trace.TraceInformation(Properties.Resources.STR_MESSAGE_COLLECT_DC_LOGS_ROOT_DOMAIN, rootDomainName);

                    // The distinguished name is translated to a canonical form, and
                    // IsCanonicalName replaces rootDomainName through its out parameter. The
                    // case-insensitive comparison with _domainName means the root is processed
                    // only when it is a different domain.
                    rootDomainName = new DnToCnNameTranslator().ConvertName(rootDomainName);
                    if (ADsPathDetector.IsCanonicalName(rootDomainName, out rootDomainName)
                        && !_domainName.Equals(rootDomainName, StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        ProcessDCLogonEvents(rootDomainName, ADSnapshot.GetRootDNSavePath(_savePath, _domainName), _logger);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in root lookup or translation is logged as an error service record and
                // traced, but the domain's own events have already been processed by then.
                _logger.LogRecord(new ServiceRecord(Properties.Resources.STR_IMPORT_LOGON_WARNING,
                    rootDomainName,
                    Status.Error,
                    ChangeProviderType.Common.ToString()));
                Trace.TraceError(Properties.Resources.STR_IMPORT_LOGON_DETAIL_WARNING, rootDomainName, e);
            }
        }

        /// <summary>
        /// Processes one domain's stored logon events; any exception, including a failure to read
        /// the thread-count setting, is logged as an error record and traced instead of propagated.
        /// </summary>
        static private void ProcessDCLogonEvents(string domainName, string storageFolder, ILogger logger)
        {
            try
            {
                Trace.TraceInformation(Properties.Resources.STR_MESSAGE_IMPORT_LOGONS, domainName);
                LogonEventsProcessor logonProcerr = new LogonEventsProcessor(storageFolder, domainName, Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonOperationsThreadsCount, logger);
                logonProcerr.ProcessLogonEvents();
            }
            catch(Exception e)
            {
                logger.LogRecord(new ServiceRecord(Properties.Resources.STR_IMPORT_LOGON_WARNING,
                    domainName,
                    Status.Error,
                    ChangeProviderType.Common.ToString()));
                Trace.TraceError(Properties.Resources.STR_IMPORT_LOGON_DETAIL_WARNING, domainName, e);
            } 
        }
    }
}
