using System.Management.Automation.Host;

namespace Ellavan.Common.Powershell.Host
{
    /// <summary>
    /// The console of a non-interactive host: it has no window, and nothing reads or sets one.
    /// </summary>
    internal class DefaultRawUserInterface : PSHostRawUserInterface
    {
    }
}
