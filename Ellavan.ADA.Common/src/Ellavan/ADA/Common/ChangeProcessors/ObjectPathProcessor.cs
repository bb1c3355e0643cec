/*
 * Sets flags on the details of each change whose bObjectPath is false. A distinguishedName detail
 * gets intObjectPath 0 when its parent containers are unchanged and 1 when they differ. A
 * DSADeleted detail gets bDeleted set when its old and new values match. Both values are unescaped
 * before either comparison, and both property-name checks ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ObjectPathProcessor : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            // Every list entry must be an ADChangeElem, or the foreach cast throws.
            foreach(ADChangeElem change in changes)
            {
                if(change.bObjectPath)
                {
                    continue;
                }
                foreach(ADChangeDetails details in change.arrDetails)
                {
                    SetFlags(details);
                }
            }
        }

        private static void SetFlags(ADChangeDetails details)
        {
            if(details.strPropName.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase))
            {
                string oldName = CharacterEscaper.UnescapeString(details.strOldVal);
                string newName = CharacterEscaper.UnescapeString(details.strNewVal);

                // Cutting at the first comma drops the object's own component, so only the parent
                // containers are compared, e.g. "CN=a,OU=x,DC=d" becomes "OU=x,DC=d".
                if(oldName.Contains(","))
                {
                    oldName = oldName.Substring(oldName.IndexOf(",") + 1);
                }
                if(newName.Contains(","))
                {
                    newName = newName.Substring(newName.IndexOf(",") + 1);
                }

                // For example, "CN=a,OU=x" renamed to "CN=b,OU=x" gives 0, while "CN=a,OU=x" moved
                // to "CN=a,OU=y" gives 1; a value without a comma is compared whole.
                details.intObjectPath = oldName.Equals(newName, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
            }
            if(details.strPropName.Equals(WellKnownStrings.DSADeleted, StringComparison.OrdinalIgnoreCase))
            {
                string oldName = CharacterEscaper.UnescapeString(details.strOldVal);
                string newName = CharacterEscaper.UnescapeString(details.strNewVal);
                
                details.bDeleted = string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
