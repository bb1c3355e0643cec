/// <summary>
/// Formats labels and status lines by wrapping text in fixed fragments from LogStrings.Get.
/// FormatWithIndex fills a template with a shared fragment, the text and an index. Every
/// FormatStatus method wraps that result in its own opening fragment and a closing fragment.
/// FormatStatusB and FormatStatusC use their own closing keys, and the other six share one.
/// </summary>
internal static class MessageFormatter
{
    public static string WrapLabelA(string text)
    {
        // The opening key is the same as in MessageComposer.ComposeA and TextWrapper.WrapPrefixed,
        // but the suffix differs.
        return LogStrings.Get(-1764773922) + text + LogStrings.Get(-1764783163);
    }

    public static string WrapLabelB(string text)
    {
        return LogStrings.Get(-1764783273) + text + LogStrings.Get(-1764783293);
    }

    public static string JoinTwoParts(string first, string second)
    {
        // Nothing follows second, unlike WrapLabelB, which starts with the same fragment.
        return LogStrings.Get(-1764783273) + first + LogStrings.Get(-1764783450) + second;
    }

    public static string FormatWithIndex(string text, int index)
    {
        // Template argument 0 is a fixed fragment, 1 is the text and 2 is the index. A placeholder
        // above {2} throws FormatException.
        return string.Format(LogStrings.Get(-1764783469), LogStrings.Get(-1764783377), text, index);
    }

    public static string WrapLabelC(string text)
    {
        return LogStrings.Get(-1764783393) + text + LogStrings.Get(-1764782671);
    }

    public static string FormatRecord(string text, int index)
    {
        // Text is passed at indexes 0 and 3, the shared fragment at 1 and 2, and the index at 4,
        // so the template can show the text twice.
        return string.Format(
            LogStrings.Get(-1764782614),
            text,
            LogStrings.Get(-1764783377),
            LogStrings.Get(-1764783377),
            text,
            index);
    }

    public static string FormatStatusX(string text, int index)
    {
        return LogStrings.Get(-1764782809) + FormatWithIndex(text, index) + LogStrings.Get(-1764782743);
    }

    public static string FormatStatusY(string text, int index)
    {
        return LogStrings.Get(-1764782751) + FormatWithIndex(text, index) + LogStrings.Get(-1764782743);
    }

    public static string FormatStatusZ(string text, int index)
    {
        return LogStrings.Get(-1764782938) + FormatWithIndex(text, index) + LogStrings.Get(-1764782743);
    }

    public static string FormatStatusA(string text, int index)
    {
        return LogStrings.Get(-1764782860) + FormatWithIndex(text, index) + LogStrings.Get(-1764782743);
    }

    public static string FormatStatusB(string text, int index)
    {
        // The closing fragment differs from the one most status methods share.
        return LogStrings.Get(-1764782910) + FormatWithIndex(text, index) + LogStrings.Get(-1764783069);
    }

    public static string FormatStatusC(string text, int index)
    {
        return LogStrings.Get(-1764782148) + FormatWithIndex(text, index) + LogStrings.Get(-1764782299);
    }

    public static string FormatStatusD(string text, int index)
    {
        return LogStrings.Get(-1764782447) + FormatWithIndex(text, index) + LogStrings.Get(-1764782743);
    }

    public static string FormatStatusE(string text, int index)
    {
        return LogStrings.Get(-1764782371) + FormatWithIndex(text, index) + LogStrings.Get(-1764782743);
    }
}
