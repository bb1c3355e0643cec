using System;
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
	/// <summary>
	/// This class provides the information about audit system which has been added/deleted from a managed object.
	/// Пример подписки на аудит систему
	///    {ManagedObjectsPath}/<ManagedObject_Guid>/AuditedSystems/<AuditSystem_Guid>
	/// </summary>
	public class AuditSystemSubscriptionEventArgs:EventArgs
    {
        Guid  _managedObjectGuid;
        Guid _auditSystemGuid;
        
        /// <summary>
        /// Holds the managed object and audit system Guids taken from the modified node's path.
        /// </summary>
        public AuditSystemSubscriptionEventArgs(Guid managedObjectGuid, Guid auditSystemGuid)
        {
            SetManagedObjectGuid(managedObjectGuid);
            SetAuditSystemGuid(auditSystemGuid);
        }
        public Guid ManagedObjectGuid
        {
           get{return _managedObjectGuid;}
        }

        private void SetManagedObjectGuid(Guid guid)
        {
            _managedObjectGuid = guid;
        }
        public Guid AuditSystemGuid
        {
           get{return _auditSystemGuid;}
        }
        private void SetAuditSystemGuid(Guid guid)
        {
            _auditSystemGuid = guid;
        }
    }
}
