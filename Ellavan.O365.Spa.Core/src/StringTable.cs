/// <summary>
/// Exposes six strings read from resources once, when the class is first used; each field holds
/// whatever its resource id resolves to.
/// </summary>
internal static class StringTable
{
    public static readonly string FirstKey = ResourceStrings.GetString(977374456);
    public static readonly string SecondKey = ResourceStrings.GetString(977374482);
    public static readonly string ThirdKey = ResourceStrings.GetString(977374499);
    public static readonly string FourthKey = ResourceStrings.GetString(977374516);
    public static readonly string FifthKey = ResourceStrings.GetString(977374532);
    public static readonly string SixthKey = ResourceStrings.GetString(977374565);
}
