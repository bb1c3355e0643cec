namespace Ellavan.ADA.ExchangeServer
{
    using System;
    using System.Management.Automation;
    using Ellavan.Common.Powershell;

    /// <summary>
    /// Provides methods
    /// to add custom actions to perform on every retrieved entry,
    /// to set filter to use for retrieving Exchange Mailboxes
    /// to process the found mailboxes with added custom actions.
    /// </summary>
    public interface IMailboxEnumerator
    {
        /// <summary>
        /// Called once per mailbox parsed from the command output.
        /// </summary>
        void AddAction(Action<PSMailbox> action);
        void AddAction(Action<PSObject> action);
        /// <summary>
        /// Runs the query with the filter currently set, so call SetFilterExpr first.
        /// </summary>
        void ProcessMailboxes(IPowershellConnection connection);
        void SetFilterExpr(string filterExpr);
    }
}
