/*
 * Loads the alert template file of each policy in order and returns the resulting file objects. A
 * missing file or an InvalidOperationException skips that policy with a warning. Any other
 * exception is traced, but the file object is still added in whatever state ReadFile left it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Ellavan.ADA.Common;

internal static class PolicyTemplateLoader
{
    public static IList<PolicyDCTemplateFile> LoadPolicyTemplates(string serviceHome, string providerHome, IEnumerable<Policy> policies)
    {
		var list= new List<PolicyDCTemplateFile> ();
        foreach (var p in policies)
		{
			var file = new PolicyDCTemplateFile (serviceHome, providerHome, p.Policy_ID, p.Policy_Name);
			try { file.ReadFile (); }
            catch (FileNotFoundException)
            {
				Trace.TraceWarning ("Alert Template for Policy {0} wasn't found", p.Policy_Name);
				continue;
			}
			catch (InvalidOperationException)
			{
				Trace.TraceWarning ("Alert Template for Policy {0} wasn't found", p.Policy_Name);
				continue;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Unhandled exception when processing alert template " + ex.GetType().ToString());
				Trace.TraceError("Exception message: " + ex.Message);
				Trace.TraceError("Stack trace " + ex.StackTrace);
			}
			list.Add (file);
		}
		return list;
	}
}
