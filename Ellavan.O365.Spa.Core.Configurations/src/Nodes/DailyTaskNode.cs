/*
 * Holds the keys for a daily task node. Description, State and StatusDateTime reuse the common
 * audit-system status keys, so a task's status fields share names with that status node. The other
 * four keys are local: a stop event name and three flags.
 */
namespace Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes
{
    public static class DailyTaskNode
    {
        public static readonly string Name = "DailyTaskNode";


        public static readonly string Description = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.Description;


        public static readonly string State = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.State;


        public static readonly string StatusDateTime = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.StatusDateTime;


        public static readonly string StopEventName = "StopEventName";


        public static readonly string IsRemoteDailyTask = "IsRemoteDailyTask";


        public static readonly string IsCalculateStatusTask = "IsCalculateStatusTask";


        public static readonly string IsForced = "IsForced";
    }
}
