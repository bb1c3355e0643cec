/*
 * Two int-backed enums numbered from 0: WMIAuditType names the area audited, such as registry,
 * services or file shares, while WMISCMValueType ranges from Default to share permissions and
 * flags.
 */
namespace SCMLib.DatabaseManagement
{
    public enum WMIAuditType : int
    {
        None,
        LUG,
        Registry,
        LinkRegistry,
        LinkRegistryByChangesType,
        MSIInstaller,
        PlugPlay,
        ScheduledTasks,
        ServiceCM,
        DNS,
        FileShare,
        RemovableStorage,
    }
    
    public enum WMISCMValueType
        :int
    {
        Default
        ,InnerMultuValue
        ,MultuValue
        ,PermissionMultuValue
        ,MultuValueComma
        ,SharePermissions
        ,ShareFlags
    }
}
