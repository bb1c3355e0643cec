/*
 * Reports whether a change element holds a detail for a property, comparing full property names
 * ordinally and ignoring case; a change with no details yields false.
 */
using System;

using Ellavan.ADA.Common;

internal static class ChangeDetailExtensions
{
    internal static bool HasDetail(this ADChangeElem change, string propertyName)
    {
        foreach (ADChangeDetails details in change.arrDetails)
        {
            if (details.strPropName_Full.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
