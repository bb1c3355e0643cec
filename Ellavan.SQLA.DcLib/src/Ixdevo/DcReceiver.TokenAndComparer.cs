// Written from its callers in DcReceiver.cs (the consume loop, the child page and statistics reads,
// the URL comparers), as in the SharePoint Online twin (124 DcReceiver.Policies.cs): the parts of the
// receiver lost from Ellavan.SQLA.DcLib.
using System;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
    public partial class DcReceiver
    {
        /// <summary>The receiver's cancellation token, cancelled when it stops.</summary>
        private ICancellationToken ict => cancelToken;
    }

    /// <summary>The string comparer that document URLs are matched with.</summary>
    internal static class StringComparers
    {
        public static readonly StringComparer OrdinalComparer = StringComparer.Ordinal;
    }
}
