// Added: lost from the tree; written from its caller (ChangeHandlerBuilder): 026's ConveyorCreator
// (error reporting and logon handlers) for the Exchange collector, whose records are tagged as
// Exchange ones.
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Exchange
{
    internal sealed class HandlerFactory : ConveyorCreator
    {
        public HandlerFactory(AuditSystemCommonSettings auditSystemSettings, ILogger logger)
            : base(auditSystemSettings, ChangeProviderType.ExchangeServers, logger)
        {
        }
    }
}
