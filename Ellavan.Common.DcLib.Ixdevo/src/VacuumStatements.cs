/// <summary>
/// The store's VACUUM statements.
/// </summary>
internal static class SqlText
{
    public const string VacuumDatabase = "VACUUM";
}

internal static class VacuumCleaner
{
    /// <summary>
    /// VACUUM INTO a copy at the given path. The caller runs the text as is, without parameters,
    /// so the path is written as an SQL string literal with its quotes doubled.
    /// </summary>
    public static string VacuumInto(string path)
    {
        return "VACUUM INTO '" + path.Replace("'", "''") + "'";
    }
}
