/*
 * Runs a PowerShell cmdlet and hands each object it returns to registered callbacks. Callers add
 * parameters, callbacks and a filter, then call ProcessObjects. ProcessObjects builds a GUID-based
 * paginator over the cmdlet and passes this instance as its result holder, so results come back
 * through PutObject or PutObjects.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator;
using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces;
using Ellavan.Common.Powershell;
using System.Management.Automation;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog.Powershell
{
    public class ExchangeObjEnumerator: IPowershellPaginatorResultHolder
    {
        public ExchangeObjEnumerator(string cmdlet, string guidProp, uint resultSize)
        {
            this.cmdlet = cmdlet;
            this.guidProp = guidProp;
            this.resultSize = resultSize;
        }

        public void AddParam(PowershellCommandParameter param)
        {
            this.param.Add(param);
        }

        /// <summary>
        /// Callbacks combine into one multicast delegate and run in the order they were added;
        /// adding the same callback twice runs it twice for each object.
        /// </summary>
        public void AddAction(Action<PSObject> action)
        {
            this.action += action;
        }

        public void PutObject(PSObject obj)
        {
            // With no callback registered, received objects are dropped.
            if (this.action != null)
            {
                this.action(obj);
            }
        }

        public void PutObjects(IEnumerable<PSObject> objs)
        {
            foreach (PSObject obj in objs)
            {
                this.PutObject(obj);
            }
        }

        public void SetFilterExpr(string filterExpr)
        {
            this.filterExpr = filterExpr;
        }

        /// <summary>
        /// The parameters and the filter are read only here, so AddParam and SetFilterExpr must be
        /// called before this. Both are handed to the GUID policy factory and to the paginator, so
        /// they shape both the policy and the cmdlet calls.
        /// </summary>
        public void ProcessObjects(IPowershellConnection connection)
        {

            PowershellGuidPaginatorManager paginator = new PowershellGuidPaginatorManager(connection, this.cmdlet, this.guidProp, this,
                GuidPolicyFactory.FetchGuidPolicy(
                    connection,
                    this.cmdlet,
                    this.guidProp,
                    this.filterExpr,
                    this.param.ToArray(),
                    this.resultSize));
            paginator.SetFilterExpression(this.filterExpr);
            paginator.AddCmdletParams(this.param.ToArray());
            paginator.DoCollect();
        }

        private uint resultSize = 200;
        private string cmdlet;
        private Action<PSObject> action;
        private string filterExpr = string.Empty;
        private string guidProp = string.Empty;
        private List<PowershellCommandParameter> param = new List<PowershellCommandParameter>();
    }
}
