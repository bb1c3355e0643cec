/*
 * Exposes license fields stored as string attributes on an IACNode, reading and writing each one
 * through the keys in LicenseKeys.LicenseAttributes.AttributeNames. Nothing is cached: every
 * getter reads the node afresh and every setter writes straight to it. Nullable values are stored
 * as text, with EmptyValue marking a missing value; dates go through DateFormats and counts use
 * invariant-culture integers. Disposing the wrapper disposes the node it was given.
 */
using System;
using System.Globalization;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

internal sealed class AttributeLicenseInfo : ILicenseInfo, IDisposable
{
    /// <summary>
    /// The only state; the wrapper's Dispose disposes this node, so the node should not be used
    /// after the wrapper is disposed.
    /// </summary>
    private readonly IACNode node;

    public AttributeLicenseInfo(IACNode value)
    {
        // A null node is rejected here, so the other members use node without checks.
        node = value ?? throw new ArgumentNullException(ResourceStrings.LookupString(1481535695));
    }

    public string CompanyName
    {
        get => node.GetAttributeString(LicenseKeys.LicenseAttributes.AttributeNames.CompanyNameKey);
    }
    public void SetCompanyName(string value) => node.SetAttribute(LicenseKeys.LicenseAttributes.AttributeNames.CompanyNameKey, value);
    public DateTime? ExpirationDate
    {
        get
        {
            var value = node.GetAttributeString(LicenseKeys.LicenseAttributes.AttributeNames.ExpirationDateKey);
            // The marker is compared ignoring case, so any casing of it reads as no date; any
            // other text is handed to DateFormats.ParseExactDate.
            if (string.Equals(value, LicenseKeys.LicenseAttributes.AttributeNames.EmptyValue, StringComparison.OrdinalIgnoreCase)) return null;
            return DateFormats.ParseExactDate(value);
        }
    }
    public void SetExpirationDate(DateTime? value)
    {
        // Null is written as EmptyValue rather than removing the attribute, and the getter turns
        // that back into null, so a null value survives a round trip.
        node.SetAttribute(LicenseKeys.LicenseAttributes.AttributeNames.ExpirationDateKey,
            value.HasValue ? DateFormats.FormatDate(value.Value) : LicenseKeys.LicenseAttributes.AttributeNames.EmptyValue);
    }
    public int? LicenseCount => ParseLicenseCount(node.GetAttributeString(LicenseKeys.LicenseAttributes.AttributeNames.LicenseCountKey));
    public void SetLicenseCount(int? value)
    {
        // Invariant culture keeps the text readable by ParseLicenseCount on any machine, e.g. 1500
        // is stored as "1500" with no group separator.
        node.SetAttribute(LicenseKeys.LicenseAttributes.AttributeNames.LicenseCountKey,
            value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : LicenseKeys.LicenseAttributes.AttributeNames.EmptyValue);
    }

    private static int? ParseLicenseCount(string value)
    {
        if (string.Equals(value, LicenseKeys.LicenseAttributes.AttributeNames.EmptyValue, StringComparison.OrdinalIgnoreCase)) return null;
        // int.Parse throws FormatException for non-numeric text, OverflowException past the int
        // range and ArgumentNullException for null, and these surface from the LicenseCount
        // getter.
        return int.Parse(value, CultureInfo.InvariantCulture);
    }

    public DateTime? MaintenanceExpirationDate
    {
        get
        {
            var value = node.GetAttributeString(LicenseKeys.LicenseAttributes.AttributeNames.MaintenanceExpirationDateKey);
            if (string.Equals(value, LicenseKeys.LicenseAttributes.AttributeNames.EmptyValue, StringComparison.OrdinalIgnoreCase)) return null;
            return DateFormats.ParseExactDate(value);
        }
    }
    public void SetMaintenanceExpirationDate(DateTime? value)
    {
        node.SetAttribute(LicenseKeys.LicenseAttributes.AttributeNames.MaintenanceExpirationDateKey,
            value.HasValue ? DateFormats.FormatDate(value.Value) : LicenseKeys.LicenseAttributes.AttributeNames.EmptyValue);
    }

    public string Type => node.GetAttributeString(LicenseKeys.LicenseAttributes.AttributeNames.TypeKey);
    public void SetType(string value) => node.SetAttribute(LicenseKeys.LicenseAttributes.AttributeNames.TypeKey, value);
    public string GetSubType() => node.GetAttributeString(LicenseKeys.LicenseAttributes.AttributeNames.SubTypeKey);
    public void SetSubType(string value) => node.SetAttribute(LicenseKeys.LicenseAttributes.AttributeNames.SubTypeKey, value);

    /// <summary>
    /// The explicit cast throws InvalidCastException if the node object does not implement
    /// IDisposable.
    /// </summary>
    public void Dispose() => ((IDisposable)node).Dispose();
}
