/*
 * Creates the executor for one Teams data-collection scope item. It checks the Teams license and,
 * only when the license is active, returns a composite executor built from the scope's
 * configuration, its logger and the validation flag.
 */
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAdResources;
using System;


namespace Ellavan.O365.AzureAd.Workflow
{
    public class MsTeamsDataCollectionScopeItemWorkflow : MsTeamsScopeItemWorkflow
    {
        /// <summary>
        /// Passed unchanged to the executor; it is false unless the caller asks for validation.
        /// </summary>
        private readonly bool _validate;

        /// <summary>
        /// Initializes a new instance of the <see cref="MsTeamsDataCollectionScopeItemWorkflow"/> class.
        /// </summary>
        /// <param name="containerId">The container id.</param>
        /// <param name="scopeItemId">The scope item id.</param>
        public MsTeamsDataCollectionScopeItemWorkflow(Guid containerId, Guid scopeItemId, bool validate = false)
            : base(new Office365WorkflowConfiguration(containerId, scopeItemId))
        {
            this._validate = validate;
        }


        protected override SynchronizedExecutor CreateExecutor()
        {
            var verifier = new LicenseVerifier();
            // The Guid is parsed from the resource string on each call, so a malformed resource
            // value would throw here.
            var isActive = verifier.CheckLicense(new Guid(CollectorResources.MsTeamsAuditedSystemGuid));
            if (isActive)
            {
                Ellavan.Auditing.Services.EllavanLogging.ILogger logger = this.WorkflowConfiguration.Logger;
                return new MicrosoftTeamsCompositeExecutor(this.WorkflowConfiguration.Configuration, logger, this._validate);

            }

            // An inactive license means no executor is created, and callers receive null.
            return null;
        }
    }
}
