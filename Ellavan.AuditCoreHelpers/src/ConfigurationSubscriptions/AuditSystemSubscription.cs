/*
 * Defines the event payload that pairs a managed-object Guid with an audit-system Guid, and an
 * abstract policy base that parses both Guids out of config-server paths. Subclasses supply the
 * subscriptions and the mask filter, then call TryParceAuditSystem. That method checks the path
 * shape, extracts both Guids, rejects other audit systems and passes the modified node to the
 * subclass hook TryCreateEventByAuditSystem.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    #region AuditSystemSubscriptionEventArgs

    public class AuditSystemSubscriptionEventArgs : EventArgs
    {
        private Guid _auditSystemGuid;
        private Guid _managedObjectGuid;
        public AuditSystemSubscriptionEventArgs(Guid managedObjectGuid, Guid auditSystemGuid)
        {
            ManagedObjectGuid = managedObjectGuid;
            AuditSystemGuid = auditSystemGuid;
        }

        public Guid ManagedObjectGuid { get { return _managedObjectGuid; } private set { _managedObjectGuid = value; } }
        public Guid AuditSystemGuid { get { return _auditSystemGuid; } private set { _auditSystemGuid = value; } }
    }

    #endregion

    #region BaseAuditSystemSubscriptionPolicy

    public abstract class BaseAuditSystemSubscriptionPolicy : ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>
    {
        public abstract IEnumerable<IConfigServerSubscription> CreateSubscriptions();
        public abstract bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out AuditSystemSubscriptionEventArgs eventArgs);

        protected abstract bool TryCreateEventByAuditSystem(Guid moGuid, Guid asGuid, IACNode asNode, out AuditSystemSubscriptionEventArgs eventArgs);

        protected BaseAuditSystemSubscriptionPolicy(Guid auditSystemGuid)
        {
            AuditSystemGuid = auditSystemGuid;
        }

        private Guid _auditSystemGuid; 
        public Guid AuditSystemGuid { get => _auditSystemGuid; protected set => _auditSystemGuid = value; }

        protected bool TryParceAuditSystem(ISubscribeModification subscriptionModification, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            // This prefix test is case-sensitive, unlike the case-insensitive comparison of the
            // root name below.
            if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath))
            {
                var separator = new char[] { ConfigServerNames.Splitter };
                string[] pathTokens = subscriptionModification.Path.Trim(separator).Split(separator);
                // After trimming splitters, exactly five segments are required. Index 2 must parse
                // as the managed-object Guid, index 3 must equal AuditedSystemsRootName and index
                // 4 must parse as the audit-system Guid. Anything shallower or deeper returns
                // false.
                if(pathTokens.Length != 5)
                    return false;

                if (pathTokens[3].Equals(ConfigServerNames.AuditedSystemsRootName, StringComparison.OrdinalIgnoreCase))
                {
                    if (!GuidServices.TryParse(pathTokens[2], out Guid managedObjectGuid))
                        return false;

                    Guid auditSystemGuid;
                    if (!GuidServices.TryParse(pathTokens[4], out auditSystemGuid))
                        return false;

                    // Only the audit system this policy was built for goes on to the subclass
                    // hook. eventArgs stays null on every false return here.
                    if (AuditSystemGuid != auditSystemGuid)
                        return false;

                    IACNode asNode = subscriptionModification.ModifiedData;
                    return TryCreateEventByAuditSystem(managedObjectGuid, auditSystemGuid, asNode, out eventArgs);
                }
            }

            return false;
        }
    }

    #endregion
}
