// Part of Ellavan.UAVR.ServerLib, missing from the tree and written from its caller (175
// ManagedObjectCollection): the share that publishes the session storage (Win32_Share over WMI).
using System;
using System.Management;
using Ellavan.UAVR.Common.EventLog;
using UAVR.Common;

namespace Ellavan.UAVR.ServerLib.Share
{
    public class AuditArchiveShare
    {
        readonly ILogger logger;
        readonly ILogWriter logWriter;

        public AuditArchiveShare(ILogger logger, ILogWriter logWriter)
        {
            this.logger = logger;
            this.logWriter = logWriter;
        }

        /// <summary>Shares the folder under the name unless a share of that name stands already.</summary>
        public void CreateShareIfNeeded(string path, string shareName)
        {
            using (var shares = new ManagementClass("Win32_Share"))
            {
                foreach (ManagementObject share in shares.GetInstances())
                    using (share)
                        if (string.Equals((string)share["Name"], shareName, StringComparison.OrdinalIgnoreCase))
                            return;

                using (var inParams = shares.GetMethodParameters("Create"))
                {
                    inParams["Path"] = path;
                    inParams["Name"] = shareName;
                    inParams["Type"] = 0;
                    using (var outParams = shares.InvokeMethod("Create", inParams, null))
                    {
                        var result = (uint)outParams["ReturnValue"];
                        if (result != 0)
                            throw new InvalidOperationException($"Unable to share '{path}' as '{shareName}': Win32_Share.Create returned {result}");
                    }
                }
                logger.Info("'{0}' shared as '{1}'", path, shareName);
            }
        }
    }
}
