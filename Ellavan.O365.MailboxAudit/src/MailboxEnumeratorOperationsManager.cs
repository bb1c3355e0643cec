/*
 * Drives one enumeration pass with a list of operations, calling each operation's hooks in a fixed
 * order around the enumerator's ProcessMailboxes call.
 */
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.Powershell;
using Ellavan.O365.MailboxAuditLog;

namespace Ellavan.O365.MailboxAudit
{
    internal class MailboxEnumeratorOperationsManager
    {
        internal static void PerformOperations(IMailboxEnumerator mailboxEnumerator,
            IPowershellConnection connection, IEnumerable<EnumeratorOperation<PSMailbox>> operations)
        {
            try
            {
                // Before each operation's EnumerationAction is registered, its
                // BeforeEnumerationAction is called, in list order.
                foreach (var operation in operations)
                {
                    operation.BeforeEnumerationAction();
                    mailboxEnumerator.AddAction(operation.EnumerationAction);
                }

                mailboxEnumerator.ProcessMailboxes(connection);

                foreach (var operation in operations)
                    operation.AfterEnumerationAction();
            }
            catch
            {
                // Every operation gets ErrorEnumerationAction on any failure, including ones whose
                // Before or After hook never ran, and the original exception is then rethrown
                // unchanged.
                foreach (var operation in operations)
                    operation.ErrorEnumerationAction();
                throw;
            }
        }
    }
}
