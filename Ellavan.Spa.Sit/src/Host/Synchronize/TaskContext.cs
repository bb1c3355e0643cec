/*
 * Exposes a fixed set of status names as read-only static string properties, each backed by a
 * private static readonly field.
 */
namespace Ellavan.Spa.Sit.Host.Synchronize
{
    public static class TaskContext
    {
        static readonly string static_Add = "Add";
        static readonly string static_Remove = "Remove";
        static readonly string static_Validate = "Validation";
        static readonly string static_AddDatabaseFacade = "AddDatabaseFacade";
        static readonly string static_RemoveDatabaseFacade = "RemoveDatabaseFacade";
        static readonly string static_SetAllContainers = "SetAllContainers";
        static readonly string static_SetDbUploaderLockStatus = "SetDbUploaderLockStatus";

        public static string Add => static_Add;

        public static string Remove => static_Remove;

        /// <summary>
        /// The returned value is "Validation", not the property name "Validate", so code matching
        /// on the text must use "Validation".
        /// </summary>
        public static string Validate => static_Validate;

        public static string AddDatabaseFacade => static_AddDatabaseFacade;

        public static string RemoveDatabaseFacade => static_RemoveDatabaseFacade;

        public static string SetAllContainers => static_SetAllContainers;

        public static string SetDbUploaderLockStatus => static_SetDbUploaderLockStatus;
    }
}
