/*
 * Holds eight field label strings and a two-entry read-only option list, all resolved through
 * LogStrings.Get when the class is first initialized.
 */
using System;
using System.Collections.Generic;

internal static class FieldLabels
{
    public static readonly string FirstLabel = LogStrings.Get(-1764780725);
    public static readonly string SecondLabel = LogStrings.Get(-1764780928);
    public static readonly string ThirdLabel = LogStrings.Get(-1764780857);
    public static readonly string FourthLabel = LogStrings.Get(-1764781038);
    public static readonly string FifthLabel = LogStrings.Get(-1764780982);
    /// <summary>
    /// SummaryBuilder reads SixthLabel, SeventhLabel and EighthLabel in that order, so changing
    /// these values changes its summary.
    /// </summary>
    public static readonly string SixthLabel = LogStrings.Get(-1764780256);
    public static readonly string SeventhLabel = LogStrings.Get(-1764780345);
    public static readonly string EighthLabel = LogStrings.Get(-1764780438);
    /// <summary>
    /// The first entry uses the same key as the second entry of LabelCatalog.LabelList.
    /// </summary>
    public static readonly IList<string> LabelOptions = Array.AsReadOnly(new[]
    {
        LogStrings.Get(-1764772029),
        LogStrings.Get(-1764772210)
    });
}
