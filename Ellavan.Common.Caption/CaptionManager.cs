// Part of Ellavan.Common.Caption, missing from the tree and written from its caller (152
// NtFailedLogonEventProcessor): captions by key. The only key asked for is the failed-logon trace's name,
// which must be the trace name SqlFailedLogonEventProcessor gives the same event (20), "Audit Login Failed".
// An unknown key comes back as itself.
using System.Collections.Generic;

namespace Ellavan.Common.Caption
{
    public static class CaptionManager
    {
        private static readonly Dictionary<string, string> Captions = new Dictionary<string, string>
        {
            { "NT_FAILED_LOGON", "Audit Login Failed" }
        };

        public static string GetString(string key)
        {
            return key != null && Captions.TryGetValue(key, out string caption) ? caption : key;
        }
    }
}
