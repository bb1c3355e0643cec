/*
 * Base workflow for Active Directory, Exchange and Group Policy containers. It maps the audited
 * system id to a provider type and sends stop, error and warning logging to a per-container event
 * logger. The provider type is fixed in the constructor, and the event logger is built lazily from
 * the container name and that type.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventLogging;
using Ellavan.ADA.Common.Licensing;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services.EllaVanEventLog;
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Management;

namespace Ellavan.ADA.Workflow.Common
{
    public class AdContainerCommonWorkflow : StatusContainerWokflow
    {
        private ICollectorEventLogger eventLogger;
        /// <summary>
        /// Shared lookup from audited system id to provider type; its only keys are the three
        /// reporting subsystem GUIDs.
        /// </summary>
        private static readonly Dictionary<Guid, ChangeProviderType> providerTypesBySubsystemId = new Dictionary<Guid, ChangeProviderType>
        {
            {new  Guid(ManagementConstants.ActiveDirectoryReportingSubsystemGuid), ChangeProviderType.ActiveDirectory },
            {new  Guid(ManagementConstants.ExchangeReportingSubsystemGuid), ChangeProviderType.Exchange },
            {new  Guid(ManagementConstants.GroupPolicyReportingSubsystemGuid), ChangeProviderType.GroupPolicy },
        };

        private ChangeProviderType providerTypeField;
        protected ChangeProviderType ProviderType { get => this.providerTypeField; private set => this.providerTypeField = value; }

        public AdContainerCommonWorkflow( Guid containerId, Guid auditedSystemId, string subsystemName, string statusDirectory, TimeSpan timeout )
            : base( containerId, auditedSystemId, subsystemName, statusDirectory, timeout )
        {
            // An audited system id that is not in the map makes the indexer throw
            // KeyNotFoundException, so construction fails.
            this.ProviderType = providerTypesBySubsystemId[auditedSystemId];
        }

        /// <summary>
        /// Created on first use, so the base class's container configuration must be available by
        /// then. Later calls reuse the same logger.
        /// </summary>
        public ICollectorEventLogger EventLogger => this.eventLogger ?? ( this.eventLogger = EllavanEventLoggerFactory.GetEllavanEventLogger( this.CommonContainerConfiguration.AuditSystemSettings.ContainerName, this.ProviderType ) );

        public string GetLicenseExpiredMessage()
        {
            return LicenseUsageManager.GetLicenseExpiredMessage( this.CommonContainerConfiguration.AuditSystemSettings.Id, Constant.LicensingSubsystemProductArea );
        }

        protected override void LogStart()
        {
        }

        protected override void LogStop()
        {
            this.EventLogger.LogStop();
        }

        /// <summary>
        /// The event logger is cast to ILogger, which throws InvalidCastException if it does not
        /// implement that interface. The record carries the provider type name, such as "Exchange".
        /// </summary>
        protected override void LogError( Exception e, string scopeName )
        {
            ( (ILogger)this.EventLogger ).LogRecord( new ServiceRecord( e.Message, scopeName, Status.Error, this.ProviderType.ToString() ) );
        }

        protected override void LogWarning( string message, string scopeName )
        {
            ( (ILogger)this.EventLogger ).LogRecord( new ServiceRecord( message, scopeName, Status.Warning, this.ProviderType.ToString() ) );
        }
    }
}
