/*
 * Immutable record of one snapshot: the scope id, the path of its file and its timestamp. The
 * timestamp is exposed as TimeOfSnapshot and the path as PathName.
 */
using System;

namespace Ellavan.Common.SitLib.Management.Snapshot
{
    public class SnapshotInformation
    {
        private readonly string scopeId;
        private readonly string pathname;
        private readonly DateTime timeStamp;

        public SnapshotInformation(string scopeId, string pathName, DateTime timeStamp)
        {
            this.scopeId = scopeId;
            this.pathname = pathName;
            this.timeStamp = timeStamp;
        }

        public string ScopeId => scopeId;

        public string PathName => pathname;

        public DateTime TimeOfSnapshot => timeStamp;
    }
}
