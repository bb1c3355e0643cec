/*
 * Checks whether text contains the lookup key, ignoring case under the current culture; IsMarked
 * only forwards to ContainsMarkerText. A null text throws from IndexOf.
 */
using System;

internal sealed class ReportMarkerChecker
{
    public static bool IsMarked(string text)
    {
        return ContainsMarkerText(text);
    }

    public static bool ContainsMarkerText(string text)
    {
        int index = text.IndexOf(StringConstants.LookupKey, StringComparison.CurrentCultureIgnoreCase);
        if (index == -1)
        {
            return false;
        }
        return true;
    }
}
