/// <summary>
/// Provides common constants.
/// </summary>
internal static class AdAttributeNames
{
    /// <summary>
    /// All four keys are read from ResourceStrings once, when the type is first initialised, and
    /// are then shared by every caller.
    /// </summary>
    internal static readonly string LookupKeyA = ResourceStrings.GetString(-1403095063);
    internal static readonly string LookupKeyB = ResourceStrings.GetString(-1403095162);
    internal static readonly string LookupKeyC = ResourceStrings.GetString(-1403095125);
    internal static readonly string LookupKeyD = ResourceStrings.GetString(-1403095119);
}
