/*
 * Event filter for the ECR report that rejects events whose cmdlet matches any wildcard pattern in
 * ADCmdletRegister.CmdletsForOmitInECR and passes all others. Each instance holds its own copy of
 * the pattern list.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletIdentityFilterForEcrReport : ICmdletFilter
    {
        protected List<string> cmdletNames = new List<string>(ADCmdletRegister.CmdletsForOmitInECR);

        public CmdletIdentityFilterForEcrReport()
        {
        }

        public bool Predicate(AALResult._Event aalEvent)
        {
            bool isInStrings = false;
            foreach (string str in cmdletNames)
            {
                if (AD_Utils.IsInWildcards(aalEvent.Cmdlet, str))
                {
                    isInStrings = true;
                    break;
                }
            }
            return !isInStrings;
        }
    }
}
