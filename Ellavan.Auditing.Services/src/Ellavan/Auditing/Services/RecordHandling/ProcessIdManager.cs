/*
 * Maps fixed service process names to fixed GUIDs in both directions through two static
 * dictionaries that are built once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Auditing.Services.RecordHandling
{
    public class ProcessIdManager
    {
        /// <summary>
        /// Thirteen name-to-id pairs. The keys use the default case-sensitive comparer, so a name
        /// must match exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, Guid> _processIds = new Dictionary<string, Guid>()
        {
            { "Ellavan.Auditing.Notifications.Handler", Guid.Parse("{7F9D52FB-5752-4952-9FF0-E7F84E31BE08}") },
            { "Ellavan.Auditing.Processing.Service", Guid.Parse("{416CEC0B-86CF-4F7E-973E-916EC9E3F8F6}") },
            { "Ellavan.Auditing.ActiveDirectoryProcessing.Service", Guid.Parse("{3F51AEF6-2385-487F-A33B-C027F04D9F6A}") },
            { "Ellavan.Auditing.ADFileProcessing.Service", Guid.Parse("{883B95F9-3457-4A7D-86A8-56E1716682FA}") },
            { "Ellavan.Auditing.ADFSProcessing.Service", Guid.Parse("{2C4A31FE-2791-4505-A224-FE45E7D2CC2C}") },
            { "Ellavan.Auditing.ADQueryProcessing.Service", Guid.Parse("{C38C729D-9CC2-4B94-94D2-3B4FC1002AE3}") },
            { "Ellavan.Auditing.ADSelectorProcessing.Service", Guid.Parse("{807CC874-9FAE-4F4F-96FE-E6E0F9786164}") },
            { "Ellavan.Auditing.Monitoring.Service", Guid.Parse("{D90FA071-2E4E-4E74-822A-CC371BD0ED8C}") },
            { "Ellavan.Auditing.ExchangeProcessing.Service", Guid.Parse("{7AA827F1-665A-4A7C-B069-1A1F6AB9C887}") },
            { "Ellavan.Auditing.FileSystemProcessing.Service", Guid.Parse("{749E530F-F16C-4A3E-8003-0B06965A1A86}") },
            { "Ellavan.Auditing.SQLProcessing.Service", Guid.Parse("{9B6E6805-2A5A-4C34-BFA8-E5E4D932F40E}") },
            { "Ellavan.Auditing.VNXProcessing.Service", Guid.Parse("{AFC5DF8C-0A02-4C53-B079-377DE80CEE39}") },
            { "Ellavan.Auditing.UnixFileProcessing.Service", Guid.Parse("{3E76F894-A983-4549-84D0-14FF1722E6F3}") }
        };
        /// <summary>
        /// Reverse table built from the first one. ToDictionary throws on a repeated GUID, which
        /// would fail the type initializer, so every id above must stay unique.
        /// </summary>
        private static readonly Dictionary<Guid, string> _processNames = _processIds.ToDictionary(kv => kv.Value, kv => kv.Key);

        /// <summary>
        /// Both lookups use the indexer: an unknown name or id throws KeyNotFoundException and a
        /// null name throws ArgumentNullException; neither returns a default.
        /// </summary>
        public static Guid GetId(string processName) => _processIds[processName];

        public static string GetProcessName(Guid id) => _processNames[id];
    }
}
