/// <summary>
/// Builds message strings by placing caller-supplied text between fixed fragments resolved through
/// LogStrings.Get. Most methods concatenate a prefix, the argument and a suffix. The two-argument
/// methods interleave both values, and several of them place second before first. ComposeJ and
/// ComposeL instead fill a format template with resolved fragments and a number. A null argument
/// contributes nothing to the concatenations and formats as empty.
/// </summary>
internal static class MessageComposer
{
    public static string ComposeA(string text)
    {
        return LogStrings.Get(-1764773922) + text + LogStrings.Get(-1764774089);
    }

    /// <summary>
    /// The same text goes in eight times, once after each of the first eight fragments, and a ninth
    /// fragment closes the message. A text of n characters therefore adds 8n characters to the
    /// output.
    /// </summary>
    public static string ComposeB(string text)
    {
        return string.Concat(new[]
        {
            LogStrings.Get(-1764774259), text,
            LogStrings.Get(-1764774153), text,
            LogStrings.Get(-1764774176), text,
            LogStrings.Get(-1764774361), text,
            LogStrings.Get(-1764774380), text,
            LogStrings.Get(-1764774305), text,
            LogStrings.Get(-1764774330), text,
            LogStrings.Get(-1764777589), text,
            LogStrings.Get(-1764777482)
        });
    }

    public static string ComposeC(string text)
    {
        return LogStrings.Get(-1764777498) + text + LogStrings.Get(-1764777517);
    }

    /// <summary>
    /// The output shows second before first, which is the reverse of the parameter order. ComposeE,
    /// ComposeG, ComposeK and ComposeM do the same.
    /// </summary>
    public static string ComposeD(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764777714), second,
            LogStrings.Get(-1764777647), first,
            LogStrings.Get(-1764777816));
    }

    public static string ComposeE(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764777981), second,
            LogStrings.Get(-1764777013), first,
            LogStrings.Get(-1764777183));
    }

    public static string ComposeF(string text)
    {
        return LogStrings.Get(-1764777238) + text + LogStrings.Get(-1764777457);
    }

    /// <summary>
    /// The middle fragment uses the same key as ComposeK, ComposeM and ComposeQ, so these messages
    /// share the separator between their two values.
    /// </summary>
    public static string ComposeG(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764776492), second,
            LogStrings.Get(-1764776776), first,
            LogStrings.Get(-1764776815));
    }

    public static string ComposeH(string text)
    {
        return LogStrings.Get(-1764776851) + text + LogStrings.Get(-1764776030);
    }

    public static string ComposeI(string text)
    {
        return LogStrings.Get(-1764776164) + text + LogStrings.Get(-1764776115);
    }

    /// <summary>
    /// The template gets nine arguments. Indexes 0 to 5 are fragments, 6 is value, 7 is text and 8
    /// is another fragment. Indexes 1 and 4 share a key, as do 2 and 5. A placeholder above {8} in
    /// the template throws FormatException.
    /// </summary>
    public static string ComposeJ(string text, long value)
    {
        return string.Format(
            LogStrings.Get(-1764776278),
            LogStrings.Get(-1764772824),
            LogStrings.Get(-1764772210),
            LogStrings.Get(-1764772197),
            LogStrings.Get(-1764772000),
            LogStrings.Get(-1764772210),
            LogStrings.Get(-1764772197),
            value,
            text,
            LogStrings.Get(-1764772029));
    }

    public static string ComposeK(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764776395), second,
            LogStrings.Get(-1764776776), first,
            LogStrings.Get(-1764779632));
    }

    /// <summary>
    /// The template gets eleven arguments: text at index 4, value at index 10, and resolved
    /// fragments everywhere else, several of them repeated keys. A placeholder above {10} throws
    /// FormatException.
    /// </summary>
    public static string ComposeL(string text, int value)
    {
        return string.Format(
            LogStrings.Get(-1764779688),
            LogStrings.Get(-1764772174),
            LogStrings.Get(-1764772174),
            LogStrings.Get(-1764772029),
            LogStrings.Get(-1764773906),
            text,
            LogStrings.Get(-1764772638),
            LogStrings.Get(-1764772029),
            LogStrings.Get(-1764772029),
            LogStrings.Get(-1764772029),
            LogStrings.Get(-1764773906),
            value);
    }

    public static string ComposeM(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764779905), second,
            LogStrings.Get(-1764776776), first,
            LogStrings.Get(-1764779044));
    }

    /// <summary>
    /// Unlike ComposeD and its siblings, this keeps first before second.
    /// </summary>
    public static string ComposeN(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764779182), first,
            LogStrings.Get(-1764779372), second,
            LogStrings.Get(-1764779290));
    }

    public static string ComposeO(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764778586), first,
            LogStrings.Get(-1764778742), second,
            LogStrings.Get(-1764778850));
    }

    /// <summary>
    /// The message ends with the same closing fragment as ComposeO.
    /// </summary>
    public static string ComposeP(string first, string second)
    {
        return LogStrings.Get(-1764778991) + second + LogStrings.Get(-1764778850);
    }

    /// <summary>
    /// First is written twice, before and after second, so the values appear as first, second,
    /// first.
    /// </summary>
    public static string ComposeQ(string first, string second)
    {
        return string.Concat(new[]
        {
            LogStrings.Get(-1764778073), first,
            LogStrings.Get(-1764778337), second,
            LogStrings.Get(-1764776776), first,
            LogStrings.Get(-1764778457)
        });
    }

    public static string ComposeR(string text)
    {
        return LogStrings.Get(-1764781683) + text + LogStrings.Get(-1764781574);
    }

    /// <summary>
    /// This only adds a prefix; nothing follows the text.
    /// </summary>
    public static string ComposeS(string text)
    {
        return LogStrings.Get(-1764781617) + text;
    }

    public static string ComposeT(string first, string second)
    {
        return string.Concat(
            LogStrings.Get(-1764781734), first,
            LogStrings.Get(-1764782020), second,
            LogStrings.Get(-1764781122));
    }
}
