/*
 * Assembles the Teams executors for one scope under the composite name "AzureAd_Teams".
 * CreateExecutors loads collector settings, turns Exchange auditing off in them and checks the
 * Teams endpoint configuration. It then returns the executors in order: validation when requested,
 * then Teams, then the Management API.
 */
using Ellavan.O365.AzureAd.Workflow.Managers;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.AzureAd;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using System.Collections.Generic;
using Ellavan.Common.NationalClouds;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class MicrosoftTeamsCompositeExecutor : CompositeWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly ILogger _logger;
        private readonly bool _validate;

        /// <summary>
        /// validate defaults to false, so the validation executor is included only when the caller
        /// asks for it.
        /// </summary>
        public MicrosoftTeamsCompositeExecutor(AzureAdSettings settings, ILogger logger, bool validate = false)
            : base(settings.ScopeSettings.Id, "AzureAd_Teams")
        {
            _settings = settings;
            _logger = logger;
            _validate = validate;
        }

        protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
        {
            var collectorSettings = AzureAdCollectorSettingsManager.GetSettings(this._settings.ScopeSettings.Id, this._settings.CommonSettings.AuditArchive.ShortTermArchivePath, new AzureAdTenantRepositoryMapper(this._settings.CommonSettings.AuditArchive.ShortTermArchivePath));
            // The same settings instance, with Exchange auditing disabled, is passed to every
            // executor created below.
            collectorSettings.ExchangeAuditEnabled = false;

            var executors = new List<SynchronizedExecutor>();

            // Called on every CreateExecutors call, before any executor is constructed.
            MsTeamsEndpointValidator.CheckEndpointConfig(_settings);

            if (_validate)
            {
                executors.Add(new TeamsValidationWorkflowExecutor(_settings, collectorSettings, _logger, null));
            }


            executors.Add(new MicrosoftTeamsWorkflowExecutor(this._settings, collectorSettings, this._logger));
            executors.Add(new ManagementApiWorkflowExecutor(this._settings, collectorSettings, this._logger));

            return executors;
        }

        protected override IWorkflow CreateWorkflow()
        {
            return new Auditing.Workflow.Workflow(true);
        }
    }
}
