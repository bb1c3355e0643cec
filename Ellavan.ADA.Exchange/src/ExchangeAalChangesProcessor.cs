/*
 * Removes one looked-up property key from the read/write property table of every change flagged as
 * an Exchange AAL change. Changes without the flag, or without that key, are left unchanged.
 */
using System.Collections.Generic;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;

internal sealed class ExchangeAalChangesProcessor : IChangesProcessor
{
    public void ProcessChanges(IList<IChange> changes)
    {
        foreach (ADChangeElem change in changes)
        {
            if (!change.bIsExchangeAAL)
                continue;

            if (change.htRWObjProps.ContainsKey(ResourceDecoder.LookupString(1831901614)))
            {
                change.htRWObjProps.Remove(ResourceDecoder.LookupString(1831901614));
            }
        }
    }
}
