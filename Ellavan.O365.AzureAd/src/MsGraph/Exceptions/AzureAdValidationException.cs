// Lost from the tree; written from its caller (MsGraphAuditLogValidator, which throws it with the
// message telling which roles the account lacks).
using System;

namespace Ellavan.O365.AzureAd.MsGraph.Exceptions
{
    [Serializable]
    public class AzureAdValidationException : Exception
    {
        public AzureAdValidationException(string message) : base(message)
        {
        }
    }
}
