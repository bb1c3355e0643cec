/*
 * Holds five label strings and a three-entry read-only list, all resolved through LogStrings.Get
 * at static initialization.
 */
using System;
using System.Collections.Generic;

internal static class LabelCatalog
{
    public static readonly string TitleLabel = LogStrings.Get(-1764775080);
    public static readonly string SubtitleLabel = LogStrings.Get(-1764775279);
    public static readonly string FooterLabel = LogStrings.Get(-1764775218);
    /// <summary>
    /// SummaryBuilder appends HeaderLabel and then NoteLabel.
    /// </summary>
    public static readonly string HeaderLabel = LogStrings.Get(-1764774735);
    public static readonly string NoteLabel = LogStrings.Get(-1764774821);
    /// <summary>
    /// The first two entries use the same keys as the first entries of ConfigKeys.ConfigKeyList and
    /// FieldLabels.LabelOptions.
    /// </summary>
    public static readonly IList<string> LabelList = Array.AsReadOnly(new[]
    {
        LogStrings.Get(-1764772174),
        LogStrings.Get(-1764772029),
        LogStrings.Get(-1764773906)
    });
}
