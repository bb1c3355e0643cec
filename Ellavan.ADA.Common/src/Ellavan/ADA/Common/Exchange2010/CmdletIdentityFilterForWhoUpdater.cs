/*
 * Event filter that splits events by whether their cmdlet appears in
 * ADCmdletRegister.CmdletsForADWhoUpdate: with Identity.AD it passes only listed cmdlets, with any
 * other identity only unlisted ones.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletIdentityFilterForWhoUpdater : ICmdletFilter
    {
        protected List<string> cmdletNames = new List<string>(ADCmdletRegister.CmdletsForADWhoUpdate);
        Identity identity;

        public CmdletIdentityFilterForWhoUpdater(Identity identity)
        {
            this.identity = identity;
        }

        public Identity Identity
        {
            get { return identity; }
            set { identity = value; }
        }

        public bool Predicate(AALResult._Event aalEvent)
        {
            // The case-insensitive BinarySearch gives correct answers only if the register list is
            // already sorted in that order, because this class does not sort it.
            return (this.Identity == Identity.AD) == (cmdletNames.BinarySearch(aalEvent.Cmdlet, StringComparer.OrdinalIgnoreCase) >= 0);
        }
    }
}
