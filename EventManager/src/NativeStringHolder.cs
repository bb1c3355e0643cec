// Part of EventManager, missing from the tree and written from its caller ProcessLauncher: the
// helper that turns a container's distinguished name into its legacy (canonical) form,
// "dns.domain/OU/Name", as DsCrackNames gives it.
using System;
using System.Linq;

internal sealed class NativeStringHolder : IDisposable
{
    public NativeStringHolder(IntPtr handle)
    {
    }

    /// <summary>"OU=Name,OU=OU,DC=dc,DC=com" as "dc.com/OU/Name".</summary>
    public string ToCanonicalName(string distinguishedName)
    {
        var rdns = (distinguishedName ?? string.Empty).Split(',').Select(r => r.Trim()).Where(r => r.Length > 0).ToList();
        var domain = string.Join(".", rdns.Where(r => r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(r => r.Substring(3)));
        var names = rdns.Where(r => !r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(r => r.Substring(r.IndexOf('=') + 1)).Reverse();
        return string.Join("/", new[] { domain }.Concat(names));
    }

    public void Dispose()
    {
    }
}
