// Written from its callers (141 e-mail reports; 120, 122, 147 audit events): the audit types of
// Ellavan.Spa.Common.Data.Audit and the e-mail send result, missing from the tree. The order of AuditChangeType is the
// callers' own; Unknown is 0, as a missing "changeType" attribute reads.
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Data.Audit
{
    public enum AuditChangeType
    {
        Unknown = 0,
        Added,
        Removed,
        Modified,
        Read,
        Moved,
        Copied,
        Renamed,
        CheckedIn,
        CheckedOut,
        Downloaded
    }
}

namespace Ellavan.Spa.Common
{
    /// <summary>The outcome of sending e-mails: the client's result node, or its error.</summary>
    public class SendResultEventArgs : EventArgs
    {
        public SendResultEventArgs(IACNode resultNode, IEnumerable<string> recipients)
        {
            ResultNode = resultNode;
            Recipients = recipients;
        }

        public SendResultEventArgs(Hrx error, IEnumerable<string> recipients)
        {
            Error = error;
            Recipients = recipients;
        }

        public bool HasResult => Error == null;

        public IACNode ResultNode { get; }

        public Hrx Error { get; }

        public IEnumerable<string> Recipients { get; }
    }
}
