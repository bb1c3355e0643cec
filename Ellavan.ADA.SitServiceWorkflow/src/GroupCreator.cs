/*
 * Builds a BasicGroup from an object's read context. It sets the GUID, the stored SID bytes and
 * the numeric group type, then copies each property named in the extended scheme map into the
 * group's property dictionary. A few property names get special handling.
 */
using System;
using System.Security.Principal;

using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.ActiveDirectory;

internal sealed class GroupCreator
  : IGroupCreator
{
  private readonly SchemeMappings m_DataProvider;

  public GroupCreator(SchemeMappings dataProvider)
  {
    m_DataProvider = dataProvider;
  }

  public BasicGroup Create(IObjectPropertiesReadContext readContext)
  {
    var group = new BasicGroup();
      var sidInversedBytes = readContext.GetPropertyValue(theObjectSchema.ObjectSid);
      var typeValue = readContext.GetPropertyValue(theObjectSchema.GroupType);

      group.ObjectGuid = readContext.ObjectId;
      group.SidInversedBytes = sidInversedBytes;
      // A missing or empty value gives 0, so "" becomes 0 and "8" becomes 8. Non-numeric text
      // makes Convert.ToInt32 throw a FormatException.
      group.GroupType = string.IsNullOrEmpty(typeValue) ? 0 : Convert.ToInt32(typeValue);

    var caseInsensitiveProps = m_DataProvider.GetExtendedMap();

    foreach (var property in caseInsensitiveProps.Keys)
    {
      if (string.Equals(property, theObjectSchema.ObjectSid, StringComparison.OrdinalIgnoreCase))
      {
        // The bytes returned by the helper are read as a binary SID starting at offset 0. Value
        // gives its string form, for example "S-1-5-21-...".
        var sidV = new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidInversedBytes), 0);
        group.Properties[theObjectSchema.ObjectSid] = sidV.Value;
        continue;
      }

      // This branch has no continue. After ParentDN is added (when absent), control falls through,
      // and the mapped property is also copied under its own name at the bottom of the loop.
      if (string.Equals(property, theObjectSchema.OmitParentDN, StringComparison.OrdinalIgnoreCase))
      {
        CopyProperty(group, theObjectSchema.ParentDN, readContext);
      }

      if (string.Equals(property, theObjectSchema.ObjectGuid, StringComparison.OrdinalIgnoreCase))
      {
        continue;
      }

      if (string.Equals(property, theObjectSchema.ParentDN, StringComparison.OrdinalIgnoreCase))
      {
        CopyProperty(group, property, readContext);
      }

      if (string.Equals(property, theObjectSchema.WhenChanged, StringComparison.OrdinalIgnoreCase))
      {
        // WhenChanged is filled from the ReadWhenChanged value, but only when the group has no
        // ReadWhenChanged entry.
        if (!group.Properties.ContainsKey(theObjectSchema.ReadWhenChanged))
        {
          group.Properties[theObjectSchema.WhenChanged] = readContext.GetPropertyValue(theObjectSchema.ReadWhenChanged);
        }

        continue;
      }

      CopyPropertyOnly(group, property, readContext);
    }

    return group;
  }

  private static void CopyProperty(BasicGroup group, string propName, IObjectPropertiesReadContext snapshotObject)
  {
    // Does not overwrite a value that is already present. CopyPropertyOnly, by contrast, always
    // overwrites.
    if (group.Properties.ContainsKey(propName))
      return;

    CopyPropertyOnly(group, propName, snapshotObject);
  }

  private static void CopyPropertyOnly(BasicGroup group, string propName, IObjectPropertiesReadContext snapshotObject)
  {
    string val;
    // Properties absent from the read context are skipped, so no key is added for them.
    if (snapshotObject.TryGetPropertyValue(propName, out val))
    {
      // Interning makes equal property names across many groups share one string instance as the
      // dictionary key.
      propName = string.Intern(propName);
      group.Properties[propName] = val;
    }
  }

}
