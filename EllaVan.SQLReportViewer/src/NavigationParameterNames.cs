/// <summary>
/// Holds the fixed strings the navigation helpers match against: the marker that delimits the
/// settings section of a report path, three parameter type names and two parameter names. It also
/// holds an approval-state enum.
/// </summary>
internal static class NavigationParameterNames
{
    internal enum ApproveState { NotSet, Approved, Rejected };

    public static readonly string SectionMarker = StringDecoder.LookupString(-310050104);
    public static readonly string TextParameterType = StringDecoder.LookupString(-310050525);
    public static readonly string NumberParameterType = StringDecoder.LookupString(-310050544);
    public static readonly string DateParameterType = StringDecoder.LookupString(-310050546);
    public static readonly string FirstParameterName = StringDecoder.LookupString(-310050436);
    public static readonly string SecondParameterName = StringDecoder.LookupString(-310050454);
}
