/*
 * Builds a case-insensitive dictionary of name to value that contains only the required names,
 * each looked up among the given parameters. A required name that is missing or has a null value
 * is traced and raises ArgumentNullException naming it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal static class EntryDictionaryBuilder
{
    internal static Dictionary<string, object> BuildEntryDictionary(ICollection<NamedValue2> parameters, ICollection<string> requiredNames)
    {
        var toRet = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

        foreach (var requiredName in requiredNames)
        {
            // When several parameters share a name, only the first one is used.
            var foundParameter = parameters.FirstOrDefault(parameter => parameter.GetName().Equals(requiredName,
                StringComparison.OrdinalIgnoreCase));

            if (foundParameter == null || foundParameter.GetValue() == null)
            {
                Trace.TraceWarning("'{0}' parameter is not found within alert parameters list",
                    requiredName);
                throw new ArgumentNullException(requiredName);
            }

            // Keys keep the parameter's own spelling; a required name listed twice, even in a
            // different case, makes Add throw.
            toRet.Add(foundParameter.GetName(), foundParameter.GetValue());
        }

        return toRet;
    }
}
