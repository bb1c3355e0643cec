/*
 * Gathers all objects a cmdlet returns by querying it over GUID-derived ranges and narrowing any
 * range whose result fills the size cap. DoCollect first splits the policy's bounds into
 * InitialSplitCount parts and queries each part through the shared PowershellPageQuery. A result
 * below the cap goes to the result holder; a full result is discarded and its range is split into
 * SplitCount parts for the next pass. Parameters and the filter are forwarded to that query
 * object, so they apply to every query issued after they are set.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces;
using Ellavan.Common.Powershell;
using System.Linq;
using System.Diagnostics;

namespace Ellavan.ADA.ExchangeServer.PowershellGuidPaginator
{
    public class PowershellGuidPaginatorManager
    {
        private PowershellPageQuery m_Connsvc;
        private IPowershellPaginatorResultHolder m_ResultHolder;
        private IPowershellGuidPolicy m_Policy;

        public PowershellGuidPaginatorManager(IPowershellConnection conn,
                string cmdletName, string CmdletParam,
                IPowershellPaginatorResultHolder resultHolder,
                IPowershellGuidPolicy splitPolicy)
        {
            m_Connsvc = new PowershellPageQuery(conn, cmdletName, CmdletParam);
            m_ResultHolder = resultHolder;
            m_Policy = splitPolicy;
        }

        public void AddCmdletParam(PowershellCommandParameter param)
        {
            m_Connsvc.AddCmdletParam(param);
        }

        public void SetFilterExpression(string expr)
        {
            m_Connsvc.SetFilterExpression(expr);
        }

        public void AddCmdletParams(PowershellCommandParameter[] cmdletParams)
        {
            foreach (var param in cmdletParams)
            {
                AddCmdletParam(param);
            }
        }

        /// <summary>
        /// Example with MaxResultSize 1000 and SplitCount 4: a range that returns 1000 objects is
        /// dropped and becomes 4 subranges in the next pass, while a range that returns 999 is
        /// stored. The loop ends only when a whole pass contains no full range.
        /// </summary>
        public void DoCollect()
        {
            var Stack = m_Policy.Bounds.Split(m_Policy.InitialSplitCount);
            int IterationCount, RealIterationCount;
            var NewStack = new List<PowershellGuidBounds>();

            do
            {
                IterationCount = 0;
                RealIterationCount = 0;
                foreach (var Bounds in Stack)
                {
                    IterationCount++;
                    var result = m_Connsvc.GetObjects(Bounds, m_Policy.MaxResultSize);
                    Trace.TraceInformation("Obtained bounds [{0} {1}], objects count: {2}", Bounds.GetLeftBound(), Bounds.GetRightBound(), result.Count);
                    // The >= test treats a result exactly at the cap as possibly truncated, so
                    // that range is queried again in smaller pieces.
                    if (result.Count >= m_Policy.MaxResultSize)
                    {
                        NewStack.AddRange(Bounds.Split(m_Policy.SplitCount));
                    }
                    else
                    {
                        RealIterationCount++;
                        TraceHelper.TraceVerbose("Storing objects from last query");
                        m_ResultHolder.PutObjects(result);
                    }
                }
                // Stack gets a copy of NewStack before NewStack is cleared; assigning NewStack
                // itself would empty the next pass and end the loop early.
                Stack.Clear();
                Stack = NewStack.ToList();
                NewStack.Clear();
                // IterationCount counts every query in the pass, and RealIterationCount counts
                // those whose results were kept; the difference is the number of ranges re-split.
                TraceHelper.TraceVerbose("Iterations done: [{0}]; actual iterations: [{1}], saved iterations: [{2}] ", IterationCount, RealIterationCount, IterationCount - RealIterationCount);
            } while (Stack.Count > 0);
        }
    }
}
