/*
 * Holds the objects a PowerShell run returned together with its warning messages; a null warnings
 * argument leaves Warnings empty, and Result is stored as given.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;

namespace Ellavan.Common.Powershell
{
public class PowershellResponse
{
 private Collection<PSObject> _result;

 private readonly List<string> _warnings = new List<string>();

 public PowershellResponse(Collection<PSObject> objects, IEnumerable<string> warnings = null)
 {
 SetResult(objects);
 if (warnings != null)
 {
 Warnings.AddRange(warnings);
 }
 }

 public Collection<PSObject> Result => _result;

 private void SetResult(Collection<PSObject> result)
 {
 _result = result;
 }

 public List<string> Warnings => _warnings;
}

}
