/*
 * Holds seven error label strings and a two-entry option list. Each is resolved through
 * LogStrings.Get during static initialization, and later reads return the stored values.
 */
using System;
using System.Collections.Generic;

internal static class ErrorLabels
{
    public static readonly string FirstErrorLabel = LogStrings.Get(-1764783727);
    public static readonly string SecondErrorLabel = LogStrings.Get(-1764783644);
    public static readonly string ThirdErrorLabel = LogStrings.Get(-1764783831);
    public static readonly string FourthErrorLabel = LogStrings.Get(-1764783865);
    public static readonly string FifthErrorLabel = LogStrings.Get(-1764783802);
    public static readonly string SixthErrorLabel = LogStrings.Get(-1764783880);
    /// <summary>
    /// SummaryBuilder's static constructor reads this value and appends it to its summary.
    /// </summary>
    public static readonly string SeventhErrorLabel = LogStrings.Get(-1764784121);
    /// <summary>
    /// The list is wrapped read-only, so callers cannot add or remove options.
    /// </summary>
    public static readonly IList<string> ErrorOptions = Array.AsReadOnly(new[]
    {
        LogStrings.Get(-1764772000),
        LogStrings.Get(-1764772018)
    });
}
