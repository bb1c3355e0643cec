/*
 * Collects mailboxes by running a cmdlet through the GUID paginator and passing each returned
 * object to registered callbacks. ProcessMailboxes builds the paginator with this instance as its
 * result holder, so results come back through PutObject and PutObjects. Those methods parse an
 * object to PSMailbox only when a mailbox callback exists, and they count every object. Callbacks
 * and the filter must be set before ProcessMailboxes runs.
 */
namespace Ellavan.O365.MailboxAuditLog
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Management.Automation;
    using PowerShellPaginator = Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.PowershellGuidPaginatorManager;

    using Ellavan.Common.Powershell;
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces;

    public class MailboxEnumerator : IPowershellPaginatorResultHolder, IMailboxEnumerator
    {
        private readonly string cmdletName;

        private readonly IPsMailboxParser mailboxParser;

        private string filterExpr = string.Empty;

        private readonly string paginatorPropName;

        private readonly IEnumerable<PowershellCommandParameter> parameters;
        
        private readonly uint resultSize;

        private System.Action<PSMailbox> mailboxAction;

        private System.Action<PSObject> actionOnSpecifiedProperties;

        private long objectsCollected = 0;

        public MailboxEnumerator(IPsMailboxParser mailboxParser, uint resultSize, string cmdletName, IEnumerable<PowershellCommandParameter> parameters, string paginatorPropName)
        {
            this.mailboxParser = mailboxParser;
            this.resultSize = resultSize;
            this.cmdletName = cmdletName;
            // Copied once into an array, so a lazy or later-changed source sequence cannot alter
            // the parameters between runs.
            this.parameters = parameters.ToArray();
            this.paginatorPropName = paginatorPropName;
        }

        public void PutObject(PSObject obj)
        {
            // Parsing is skipped when no mailbox callback is registered, so runs with only
            // PSObject callbacks avoid the parser cost.
            if (this.mailboxAction != null)
            {
                var mailbox = this.mailboxParser.Parse(obj);
                this.mailboxAction?.Invoke(mailbox);
            }

            // Counted whether or not any callback is registered.
            this.objectsCollected++;

            this.actionOnSpecifiedProperties?.Invoke(obj);
        }

        public void PutObjects(IEnumerable<PSObject> objs)
        {
            foreach (PSObject obj in objs)
            {
                this.PutObject(obj);
            }
        }

        public void AddAction(System.Action<Ellavan.ADA.ExchangeServer.PSMailbox> action)
        {
            // Delegates combine, so each added action runs in the order it was added; no action
            // can be removed.
            this.mailboxAction += action;
        }

        public void AddAction(System.Action<System.Management.Automation.PSObject> action)
        {
            this.actionOnSpecifiedProperties += action;
        }

        public void SetFilterExpr(string filterExpr)
        {
            this.filterExpr = filterExpr;
        }

        public void ProcessMailboxes(IPowershellConnection connection)
        {
            // Reset so the traced count covers only this run.
            this.objectsCollected = 0;

            // The policy factory receives the same cmdlet, property, filter, parameters and result
            // size that are used for collection.
            var manager = new PowerShellPaginator(
                connection,
                cmdletName,
                this.paginatorPropName,
                this,
                GuidPolicyFactory.FetchGuidPolicy(
                    connection,
                    this.cmdletName,
                    this.paginatorPropName,
                this.filterExpr,
                this.parameters.ToArray(),
                this.resultSize)
            );

            foreach (var param in this.parameters)
            {
                manager.AddCmdletParam(param);
            }

            manager.SetFilterExpression(this.filterExpr);
            // Runs the paged queries, which push their results back through PutObject and
            // PutObjects.
            manager.DoCollect();
            
            Trace.TraceInformation("Objects collected: " + objectsCollected);
        }
    }
}
