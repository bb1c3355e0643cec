/*
 * Runs a PowerShell script built from a looked-up prefix plus a caller-supplied command, and turns
 * the returned objects into a string-to-string dictionary. Each result object gives one entry,
 * taken from two members whose names come from StringLookup. Objects lacking either member are
 * skipped. TryLoadDictionary wraps ExecuteDictionaryScript so that a failure in running the
 * command gives null after logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Ellavan.Common.Powershell;

internal sealed class PowershellDictionaryLoader
{
    internal static Dictionary<String, String> TryLoadDictionary(IPowershellConnection powerShell, String resourcesCommand)
    {
        Dictionary<String, String> retRes = null;
        try
        {
            retRes = ExecuteDictionaryScript(powerShell, resourcesCommand);
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.TraceError(StringLookup.GetString(-587400948),
                resourcesCommand,
                e.ToString());
            retRes = null;
        }

        return retRes;
    }

    internal static Dictionary<String, String> ExecuteDictionaryScript(IPowershellConnection powerShell, String resourcesCommand)
    {
        Dictionary<String, String> retRes = null;
        ICollection<PSObject> resCol = null;
        using (var cmd = powerShell.CreateCommand())
        {
            cmd.CommandText = StringLookup.GetString(-587401013) + resourcesCommand;
            cmd.IsScript = true;
            resCol = cmd.Execute();
        }
        foreach (var psObject in resCol)
        {
            try
            {
                var m1 = psObject.Members.FirstOrDefault(m =>  m.Name == StringLookup.GetString(-587400916)
                                                                );
                if (m1 == null)
                {
                    continue;
                }
                var m2 = psObject.Members.FirstOrDefault(m =>  m.Name == StringLookup.GetString(-587400899)
                                                                );
                if (m2 == null)
                {
                    continue;
                }
                // The dictionary is created only when needed, so the method returns null rather
                // than an empty dictionary when no object has both members.
                if (retRes == null)
                    retRes = new Dictionary<string, string>();

                // If a member value is not a string, or the key is null, the exception is caught
                // below and logged, and only that object is skipped.
                var value = (String)m2.Value;
                var key = (String)m1.Value;
                
                // On duplicate keys the first value wins; later ones are dropped without logging.
                if (!retRes.ContainsKey(key))
                    retRes.Add(key, value);                    
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.GetString(-587401048), resourcesCommand, e.ToString());
            }
        }
        return retRes;
    }
}
