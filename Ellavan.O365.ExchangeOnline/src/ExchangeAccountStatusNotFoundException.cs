using System;

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>
    /// Lost from the tree; written from its callers: ExchangeAccountStatusValidator throws it when no
    /// validation status was recorded, and ExchangeValidatedProcessWorkflowComponent tells that case
    /// from a failed validation by it.
    /// </summary>
    public class ExchangeAccountStatusNotFoundException : Exception
    {
        public ExchangeAccountStatusNotFoundException(string message)
            : base(message)
        {
        }
    }
}
