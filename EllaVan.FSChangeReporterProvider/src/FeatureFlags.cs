/// <summary>
/// Two process-wide static booleans: LegacyMode starts false, ModernMode starts true.
/// </summary>
internal struct FeatureFlags
{
    public static bool LegacyMode = false;
    public static bool ModernMode = true;
}
