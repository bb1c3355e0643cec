/*
 * Supplies fixed scope lists. Each call returns a new list, so a caller that changes one does not
 * affect later calls.
 */
using System.Collections.Generic;

internal static class ScopeLists
{
    public static List<string> GetDefaultScopes()
    {
        return new List<string>
        {
            "TEST_FEATURE"
        };
    }

    public static List<string> GetRequiredScopes()
    {
        return new List<string>
        {
            "TEST_FEATURE"
        };
    }
}
