/// <summary>
/// Wraps text between fixed fragments from LogStrings.Get. BuildMessage inserts the same text twice
/// among three fragments.
/// </summary>
internal static class TextWrapper
{
    public static string WrapPrefixed(string text)
    {
        return LogStrings.Get(-1764773922) + text + LogStrings.Get(-1764785463);
    }

    public static string WrapQuoted(string text)
    {
        // It starts with the same fragment as MessageFormatter.WrapLabelB but ends differently.
        return LogStrings.Get(-1764783273) + text + LogStrings.Get(-1764785584);
    }

    public static string BuildMessage(string text)
    {
        return string.Concat(
            LogStrings.Get(-1764784738),
            text,
            LogStrings.Get(-1764784758),
            text,
            LogStrings.Get(-1764784661));
    }
}
