/*
 * Builds the change handler that receives collected group policy changes. GetConveyor reads the
 * product's group policy conveyor settings on each call and picks a builder by license, the
 * freeware path or the common path. Both builders return the same chain: a
 * SafeCompositeChangeHandler holding one StatusChangeHandler for the status file path and scope
 * name. A handler added to only one list therefore changes just that license path.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.EllavanLogging.LoggerService.Client;
using Ellavan.AuditCoreHelpers.LicenseHelper;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    class InitialGroupPolicyConveyorFactory
    {
        private GroupPolicySettings _settings;
        private Ellavan.ADA.Workflow.Common.IConveyorSettingsCreator _creator;
        private ILogger _logger;
        private Ellavan.AuditCoreHelpers.LicenseHelper.LicenseManager _licenseManager;

        public InitialGroupPolicyConveyorFactory(
            GroupPolicySettings settings,
            IConveyorSettingsCreator creator,
            ILogger logger,
            LicenseManager licenseManager)
        {
            _settings = settings;
            _creator = creator;
            _logger = logger;
            _licenseManager = licenseManager;
        }

        public IChangeHandler GetConveyor()
        {
            // Settings are fetched each time a conveyor is requested, not cached in the factory.
            var gpConveyorSettings = _creator.GetProductConveyorSettings().GroupPolicySettings;
            if (_licenseManager.Freeware)
            {
                return CreateIndependentConveyor(gpConveyorSettings);
            }
            return CreateCommonConveyor(gpConveyorSettings);
        }

        private SafeCompositeChangeHandler CreateIndependentConveyor(GroupPolicyConveyorSettings settings)
        {
            var handlers = new List<IChangeHandler>();

            // The status handler is tied to this scope's name and the group policy provider type,
            // and it is given the status file path from the conveyor settings.
            handlers.Add(new StatusChangeHandler(settings.StatusFilePath, _settings.ScopeSettings.Name, ChangeProviderType.GroupPolicy, _logger));

            var handler = new SafeCompositeChangeHandler(handlers, ChangeProviderType.GroupPolicy, _logger);
            return handler;
        }

        private SafeCompositeChangeHandler CreateCommonConveyor(GroupPolicyConveyorSettings settings)
        {
            var handlers = new List<IChangeHandler>();

            handlers.Add(new StatusChangeHandler(settings.StatusFilePath,
                _settings.ScopeSettings.Name,
                ChangeProviderType.GroupPolicy, _logger));
            // The composite gets the same provider type and logger; other handlers join the chain
            // by being added to the list before this line.
            var handler = new SafeCompositeChangeHandler(handlers, ChangeProviderType.GroupPolicy, _logger);
            return handler;
        }
    }
}
