/*
 * Holds configuration key strings that LogStrings.Get resolves once, during static initialization,
 * plus a two-entry read-only key list.
 */
using System;
using System.Collections.Generic;

internal static class ConfigKeys
{
    public static readonly string FirstConfigKey = LogStrings.Get(-1764784686);
    public static readonly string SecondConfigKey = LogStrings.Get(-1764784858);
    public static readonly string ThirdConfigKey = LogStrings.Get(-1764784905);
    public static readonly string FourthConfigKey = LogStrings.Get(-1764784222);
    /// <summary>
    /// This is a read-only view over the array, so Add or Remove through IList throws
    /// NotSupportedException.
    /// </summary>
    public static readonly IList<string> ConfigKeyList = Array.AsReadOnly(new[]
    {
        LogStrings.Get(-1764772174),
        LogStrings.Get(-1764771823)
    });
}
