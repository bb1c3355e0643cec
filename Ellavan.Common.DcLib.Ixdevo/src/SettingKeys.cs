/*
 * Holds four setting key strings and a three-entry read-only list, all resolved through
 * LogStrings.Get at static initialization.
 */
using System;
using System.Collections.Generic;

internal static class SettingKeys
{
    public static readonly string FirstSettingKey = LogStrings.Get(-1764785246);
    public static readonly string SecondSettingKey = LogStrings.Get(-1764785172);
    /// <summary>
    /// SummaryBuilder appends ThirdSettingKey to its summary.
    /// </summary>
    public static readonly string ThirdSettingKey = LogStrings.Get(-1764785203);
    public static readonly string FourthSettingKey = LogStrings.Get(-1764785478);
    /// <summary>
    /// The first entry uses the same key as the second entry of ConfigKeys.ConfigKeyList.
    /// </summary>
    public static readonly IList<string> SettingKeyList = Array.AsReadOnly(new[]
    {
        LogStrings.Get(-1764771823),
        LogStrings.Get(-1764771643),
        LogStrings.Get(-1764771990)
    });
}
