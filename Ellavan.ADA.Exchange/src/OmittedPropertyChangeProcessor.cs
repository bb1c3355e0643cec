/*
 * Strips unwanted property details from native directory changes in place. A change is touched
 * only if one of its details has one of two trigger names. Its details are then walked backwards,
 * and any detail outside three kept names is removed if the domain's Exchange omit container lists
 * its type-and-property key, or if it is flagged AAL with a short name other than one allowed
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangesProcessors;
using Ellavan.ADA.Common.EllavanLists;

internal sealed class OmittedPropertyChangeProcessor : INativeChangeProcessor
{
    private readonly IOmitContainer _omitContainer;

    public OmittedPropertyChangeProcessor(string domainName)
    {
        // The omit container is loaded once per processor instance, for the given domain.
        _omitContainer = new ListContainersLoader(domainName, null).ExchangePropertyContainer();
    }

    public void ProcessChanges(IList<ADChangeElem> changes)
    {
        RemoveOmittedProperties(changes);
    }

    private void RemoveOmittedProperties(IList<ADChangeElem> changes)
    {
        Trace.TraceInformation(ResourceDecoder.LookupString(1831901655));

        foreach (ADChangeElem change in changes)
        {
            foreach (object item in change.arrDetails)
            {
                string propertyName = ((ADChangeDetails)item).strPropName_Full;

                if (propertyName != ResourceDecoder.LookupString(1831901640) && propertyName != ResourceDecoder.LookupString(1831901667))
                    continue;

                // Walking from the end lets RemoveAt run without shifting indices that have not
                // been visited yet.
                for (int index = change.arrDetails.Count - 1; index >= 0; index--)
                {
                    var details = (ADChangeDetails)change.arrDetails[index];

                    if (details.strPropName_Full == ResourceDecoder.LookupString(1831901590) ||
                        details.strPropName_Full == ResourceDecoder.LookupString(1831901640) ||
                        details.strPropName_Full == ResourceDecoder.LookupString(1831901667))
                        continue;

                    if (_omitContainer.Contains(string.Format(ResourceDecoder.LookupString(1831901577), change.strObjectType, details.strPropName_Full)) ||
                        details.bIsExchangeAAL && !details.strPropName.Trim().Equals(ResourceDecoder.LookupString(1831901627), StringComparison.OrdinalIgnoreCase))
                    {
                        change.arrDetails.RemoveAt(index);
                    }
                }

                // Leaving the foreach here is needed because the inner loop may have removed
                // details, and advancing the enumerator over the modified list would throw.
                break;
            }
        }
    }
}
