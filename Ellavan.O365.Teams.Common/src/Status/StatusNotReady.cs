// Thrown while a status has no final outcome yet; the status waiters retry on it and turn it into
// CompletionCode.None when the wait ends. Missing from the tree, written from its callers.
using System;

namespace Ellavan.O365.Teams.Common.Status
{
    [Serializable]
    public class StatusNotReady : Exception
    {
        public StatusNotReady() : base("The status has no final outcome yet.")
        {
        }
    }
}
