using System;
using System.DirectoryServices.Protocols;
using Ellavan.Common.ActiveDirectory;

/// <summary>
/// Builds a ControlAccessRight from a search entry. Each missing attribute leaves its default
/// value: Guid.Empty for the GUID and an empty string for the names.
/// </summary>
internal sealed class ControlAccessRightParser
{
    internal static ControlAccessRight ParseControlAccessRight(
        SearchResultEntry searchResultEntry)
    {
        ControlAccessRight controlAccessRight;
        Guid rightsGuid = Guid.Empty;
        string name = string.Empty;
        string displayName = string.Empty;
        if (searchResultEntry.Attributes.Contains("rightsGuid"))
        {
            // The rightsGuid attribute is read as a GUID string, and only the first value is used.
            rightsGuid = new Guid((string)searchResultEntry.Attributes["rightsGuid"].GetValues(typeof(string))[0]);
        }
        if (searchResultEntry.Attributes.Contains("cn"))
        {
            name = searchResultEntry.Attributes["cn"][0].ToString();
        }
        if (searchResultEntry.Attributes.Contains("displayName"))
        {
            displayName = searchResultEntry.Attributes["displayName"][0].ToString();
        }
        // DisplayName falls back to cn whenever displayName is missing or empty.
        controlAccessRight = new ControlAccessRight()
        {
            ObjectGuid = rightsGuid,
            Name = name,
            DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName,
            Type = GetRightType(searchResultEntry)
        };
        if (searchResultEntry.Attributes.Contains("rightsGuid"))
        {
            // The first rightsGuid value is read as a GUID string, as for ObjectGuid above.
            controlAccessRight.RightsGuid = new Guid((string)searchResultEntry.Attributes["rightsGuid"].GetValues(typeof(string))[0]);
        }
        if (searchResultEntry.Attributes.Contains("appliesTo"))
        {
            foreach (string o in searchResultEntry.Attributes["appliesTo"].GetValues(typeof(string)))
            {
                // Every appliesTo value must be parseable as a Guid, or parsing stops with an
                // exception.
                controlAccessRight.AppliesTo.Add(new Guid(o));
            }
        }
        return controlAccessRight;
    }

    /// <summary>
    /// Checks the validAccesses mask bits in order. Bit 256 yields ExtendedRight, otherwise bit 8
    /// yields ValidatedWrite, and everything else, including a missing validAccesses attribute,
    /// yields PropertySet.
    /// </summary>
    private static ControlAccessRightType GetRightType(SearchResultEntry searchResultEntry)
    {
        if (searchResultEntry.Attributes.Contains("validAccesses"))
        {
            int rights = Convert.ToInt32(searchResultEntry.Attributes["validAccesses"][0]);

            if ((rights & 256) > 0)
                return ControlAccessRightType.ExtendedRight;

            else if ((rights & 8) > 0)
                return ControlAccessRightType.ValidatedWrite;
        }

        return ControlAccessRightType.PropertySet;
    }
}
