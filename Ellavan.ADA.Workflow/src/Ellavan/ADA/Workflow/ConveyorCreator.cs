/*
 * Abstract base for conveyor creators that holds the audit system settings, change provider type
 * and logger, each set once by the constructor through private setters, and builds two handlers
 * for derived creators. The logon handler depends on whether logon session storage is enabled; the
 * error reporting handler is created per item name.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    public abstract class ConveyorCreator
    {
        private AuditSystemCommonSettings auditSystemSettings;

        private ChangeProviderType providerType;

        private ILogger logger;

        protected ConveyorCreator(AuditSystemCommonSettings auditSystemSettings, ChangeProviderType providerType,
            ILogger logger)
        {
            AuditSystemSettings = auditSystemSettings;
            ProviderType = providerType;
            Logger = logger;
        }

        protected AuditSystemCommonSettings AuditSystemSettings
        {
            get
            {
                return auditSystemSettings;
            }
            private set
            {
                auditSystemSettings = value;
            }
        }

        protected ChangeProviderType ProviderType
        {
            get
            {
                return providerType;
            }
            private set
            {
                providerType = value;
            }
        }

        protected ILogger Logger
        {
            get
            {
                return logger;
            }
            private set
            {
                logger = value;
            }
        }

        public IChangeHandler CreateLogonHandler(IAuditSystemConfiguration auditSystemConfiguration)
        {
            IChangeHandler changeHandler = null;
            // When storage is disabled, an empty SafeCompositeChangeHandler is returned instead of
            // null, so callers always get a non-null handler. A null configuration throws
            // NullReferenceException here.
            if (auditSystemConfiguration.LogonSessionStorageEnabled)
            {
                changeHandler = new LogonValidationHandler(auditSystemConfiguration, ProviderType, Logger);
            }
            else
            {
                changeHandler = new SafeCompositeChangeHandler(new List<IChangeHandler>());
            }

            return changeHandler;
        }

        public IChangeHandler CreateErrorReportingHandler(string itemName)
        {
            // A new handler is built on every call, with the item name and the creator's provider
            // type and logger.
            IChangeHandler handler = new ErrorReportingHandler(itemName,
                ProviderType, Logger);
            return handler;
        }
    }
}
