// Stand-in for the WiX DTF library (Microsoft.Deployment.WindowsInstaller.Session): only the
// members this product calls. The real Session writes to the Windows Installer log through
// msi.dll; this one writes each message to System.Diagnostics.Trace, under the category "MSI".
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.Deployment.WindowsInstaller
{
    public sealed class Session
    {
        public const string TraceCategory = "MSI";

        public void Log(string msg)
        {
            Trace.WriteLine(msg, TraceCategory);
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
