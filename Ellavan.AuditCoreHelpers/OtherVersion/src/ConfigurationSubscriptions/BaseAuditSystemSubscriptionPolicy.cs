/*
 * Shared base for policies that react to one audit system inside managed objects. Subclasses
 * create the subscriptions and filter modifications, then call TryParceAuditSystem. That method
 * checks the path shape, extracts both GUIDs, rejects other audit systems and passes the modified
 * node to the subclass's TryCreateEventByAuditSystem for the final decision.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// Обработчик подписок на включение/отключение подписки к аудит системе в аудируемых объектах.
    /// Путь при подписке включает ManagedObject и AuditSystem guid.
    /// /ManagedObjects/{managedObjectGuid}/AuditedSystems/{auditSystemGuid}
    /// </summary>
    public abstract class BaseAuditSystemSubscriptionPolicy : ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>
    {
        Guid _auditSystemGuid;
        public abstract IEnumerable<IConfigServerSubscription> CreateSubscriptions();
        public abstract bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, 
            ISubscribeModification subscriptionModification, out AuditSystemSubscriptionEventArgs eventArgs);

        protected BaseAuditSystemSubscriptionPolicy(Guid auditSystemGuid)
        {
            AuditSystemGuid = auditSystemGuid;
        }
        protected abstract bool TryCreateEventByAuditSystem(Guid moGuid, Guid asGuid,
                                                             IACNode asNode, out AuditSystemSubscriptionEventArgs eventArgs);
        public Guid AuditSystemGuid
        {
           get{return _auditSystemGuid;}
           protected set{_auditSystemGuid = value;}
        }
        /// <summary>
        /// Returns false with null event args in several cases: a path outside the managed objects
        /// path, a wrong segment count or root name, an unparsable GUID, or another audit system.
        /// </summary>
        protected bool TryParceAuditSystem(ISubscribeModification subscriptionModification, 
            out AuditSystemSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath))
            {
                // Trimming the splitter first keeps leading and trailing separators from producing
                // empty segments. A valid path yields five segments: two before the managed object
                // GUID at index 2, AuditedSystems at index 3 and the audit system GUID at index 4.
                // A path one level deeper yields six segments and is rejected.
                string[] path = subscriptionModification.Path.Trim(ConfigServerNames.Splitter).Split(ConfigServerNames.Splitter);
                //  /ManagedObjects/{managedObjectGuid}/AuditedSystems/{auditSystemGuid}
                if (path.Length != 5) 
                {
                    return false;
                }
                
                //Шаг 0: проверим, действительно ли нам пришла подписка на AuditedSystems
                if (path[3].Equals(ConfigServerNames.AuditedSystemsRootName, StringComparison.OrdinalIgnoreCase))
                {
                    //Шаг 1: получим ManagedObject id
                    Guid moGuid;
                    if (!GuidServices.TryParse(path[2], out moGuid))
                    {
                        //ошибка конвертации
                        return false;
                    }
                    //Шаг 2: получаем AuditSystem id
                    Guid asGuid;
                    if (!GuidServices.TryParse(path[4], out asGuid))
                    {
                        //ошибка конвертации
                        return false;
                    }
                    // Only the audit system given at construction is reported. Changes to any
                    // other audit system under the same managed object are dropped here.
                    if (AuditSystemGuid != asGuid)
                    {
                        return false;
                    }

                    //Шаг 3: Получаем, начилась подписка или закончилась
                    IACNode asNode = subscriptionModification.ModifiedData;
                    //Шаг 4: Проверяем дальше, включилась подписка или закончилась
                    return TryCreateEventByAuditSystem(moGuid, asGuid, asNode, out eventArgs);
                }
            }
            return false;
        }
    }
}
