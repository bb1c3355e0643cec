/*
 * Declares a configuration subscription for audit-system events whose policy list watches one
 * audit system inside managed objects, through an add/remove policy and an enable/disable policy.
 */
using System;
using System.Collections.Generic;
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// Обеспечивает подписку на добавление/удаление и включение/отключение аудит системы в аудируемых объектах
    /// /ManagedObjects/{managedObjectGuid}/AuditedSystems/{auditSystemGuid}
    /// </summary>
    public class AddEnableAuditSystemSubscription : ConfigurationSubscription<AuditSystemSubscriptionEventArgs>
    {
        static List <ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>>  CreatePolicies(Guid auditSystemGuid)
        {
            List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>> result = new List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>>();
            // Both policies receive the same audit system GUID and the flag true. For the
            // add/remove policy, that flag selects the adding mode, which reports only systems
            // whose enabled attribute is true.
            result.Add(new AddRemoveAuditSystemSubscriptionPolicy(auditSystemGuid, true));
            result.Add(new EnableDisableAuditSystemSubscriptionPolicy(auditSystemGuid, true));
            return result;
        }
    }
}
