/// <summary>
/// Numbers sensitive-data report kinds; Undefined is the zero default, and each other kind has a
/// fixed explicit value.
/// </summary>
internal enum SensitiveDataReportType
{
    Undefined = 0,
    UsersWithPermissionsToSensitiveStaleFilesOrFolders = 1,
    SensitiveStaleFiles = 2,
    InactiveUsersWithPermissionsToSensitiveFiles = 3,
    SensitiveFilesAccessibleBy = 4,
    UsersWithPermissionsToSensitiveFiles = 5,
    OverallNumberOfSensitiveFiles = 6,
    OverallNumberOfUsers = 7
}
