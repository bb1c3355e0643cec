/*
 * Path pieces and attribute names for status nodes in the config server tree, joined with a
 * backslash.
 */
namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    public class DataCollectionStatusNames
    {
        public static readonly char Splitter = '\\';
        /// <summary>
        /// Resolves to \System\Status.
        /// </summary>
        public static readonly string DataCollectionStatusRoot = Splitter + @"System" + Splitter + @"Status";

        /// <summary>
        /// The first placeholder follows Status with no separator, so its value must start with a
        /// backslash: "\A", "B", "C" give \System\Status\A\B\C.
        /// </summary>
        public static readonly string SubsystemNodeFormat = DataCollectionStatusRoot + @"{0}" + Splitter + @"{1}" + Splitter + @"{2}";

        //Subsystem
        public static readonly string SubsystemDescriptionAttribute = "_subsystem_description";
        public static readonly string SubsystemStateAttribute = "_subsystem_state";
        public static readonly string SubsystemStatusDateTimeAttribute = "_subsystem_status_datetime";

        public static readonly string ItemStatusesNode = "ItemStatuses";

        public static readonly string ServiceStatusRoot = Splitter + @"System";

        /// <summary>
        /// Example: {0} = Svc gives \System\Svc, a direct child of ServiceStatusRoot.
        /// </summary>
        public static readonly string ServiceStatusNodeFormat = ServiceStatusRoot + Splitter + @"{0}";
    }
}
