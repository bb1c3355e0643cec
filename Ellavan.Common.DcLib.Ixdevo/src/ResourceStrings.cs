/*
 * Holds five strings, each set once during type initialization from a LogStrings.ik call with a
 * fixed integer argument.
 */
using System;
using System.Collections.Generic;

internal static class ResourceStrings
{
    public static readonly string FirstMessage = LogStrings.ik(-1764785825);
    public static readonly string SecondMessage = LogStrings.ik(-1764786008);
    public static readonly string ThirdMessage = LogStrings.ik(-1764785942);
    public static readonly string FourthMessage = LogStrings.ik(-1764785973);
    /// <summary>
    /// Array.AsReadOnly wraps the two-element array, so callers can read by index, but any write
    /// through IList throws NotSupportedException.
    /// </summary>
    public static readonly IList<string> MessagePair = Array.AsReadOnly(new[]
    {
        LogStrings.ik(-1764772000),
        LogStrings.ik(-1764785227)
    });
}
