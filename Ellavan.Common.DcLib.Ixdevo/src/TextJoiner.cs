/// <summary>
/// Wraps text in fixed LogStrings fragments. ConcatPair ends with the closing fragment that most
/// MessageFormatter status lines use.
/// </summary>
internal static class TextJoiner
{
    public static string ConcatPair(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764782554),
            first,
            LogStrings.Get(-1764782584),
            second,
            LogStrings.Get(-1764782743));
    }

    public static string PrefixText(string text)
    {
        return LogStrings.Get(-1764782468) + text;
    }
}
