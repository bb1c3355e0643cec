/*
 * Holds the display names of the principal permission risks as static strings, plus predicates
 * that tell whether a drill-down set belongs to a given risk. Each predicate compares the set's
 * RiskName with one of these strings.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks
{
    public static class RiskCatalog
    {
        /// <summary>
        /// Each property returns the same literal on every call. The predicates match on these
        /// exact values with ordinal, case-sensitive string equality, so any change to the wording
        /// here changes which drill-down sets match.
        /// </summary>
        public static string FilesSharedWithExternalUsers => "Files shared with external users";
        public static string FilesSharedWithAnonymousUsers => "Files shared with anonymous users";
        public static string FoldersSharedWithExternalUsers => "Folders shared with external users";
        public static string FoldersSharedWithAnonymousUsers => "Folders shared with anonymous users";
        public static string FilesAndListItemsWithEveryoneAccess => "Files and list items with Everyone access";
        public static string EditPermissionsForExternalAndAnonymousUsers => "Edit permissions for external & anonymous users";
        public static string FilesSharedWithExternalAndAnonymousUsers => "Files shared with external & anonymous users";
        /// <summary>
        /// Names the category that all the risk names above belong to.
        /// </summary>
        public static string Type => "Principal Permission Risks";

        /// <summary>
        /// Matching is exact: "files shared with external users" in lower case would not match. A
        /// null drillDownSet throws NullReferenceException when its RiskName is read.
        /// </summary>
        public static bool IsFilesSharedWithExternalUsersSet(DrillDown.DrillDownSet drillDownSet) =>
            drillDownSet.RiskName == FilesSharedWithExternalUsers;

        public static bool IsFilesSharedWithAnonymousUsersSet(DrillDown.DrillDownSet drillDownSet) =>
            drillDownSet.RiskName == FilesSharedWithAnonymousUsers;

        public static bool IsFoldersSharedWithExternalUsersSet(DrillDown.DrillDownSet drillDownSet) =>
            drillDownSet.RiskName == FoldersSharedWithExternalUsers;

        public static bool IsFoldersSharedWithAnonymousUsersSet(DrillDown.DrillDownSet drillDownSet) =>
            drillDownSet.RiskName == FoldersSharedWithAnonymousUsers;

        public static bool IsFilesAndListItemsWithEveryoneAccessSet(DrillDown.DrillDownSet drillDownSet) =>
            drillDownSet.RiskName == FilesAndListItemsWithEveryoneAccess;

        public static bool IsEditPermissionsForExternalAndAnonymousUsersSet(DrillDown.DrillDownSet drillDownSet) =>
            drillDownSet.RiskName == EditPermissionsForExternalAndAnonymousUsers;
    }
}
