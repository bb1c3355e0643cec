/*
 * Reads a site collection snapshot as typed records. Each Get...Provider method pairs one entry of
 * the SiteCollectionPath given at construction with the matching entity's ConvertFromCsv
 * converter, and hands both to Helper.GetEnumerable. The methods share only that path object, so
 * they can be called in any order.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
  internal class SiteCollectionSnapshotReader : ISiteCollectionSnapshotReader
  {
    private readonly SiteCollectionPath m_siteCollectionPath;

    /// <summary>
    /// A null path is rejected up front, so every provider method can dereference
    /// m_siteCollectionPath without a check of its own.
    /// </summary>
    public SiteCollectionSnapshotReader(SiteCollectionPath siteCollectionPath)
    {
      if (siteCollectionPath == null)
        throw new ArgumentNullException(nameof(siteCollectionPath));

      m_siteCollectionPath = siteCollectionPath;
    }

    /// <summary>
    /// Users come from the SPUser entry of the path; the other six methods follow the same pattern
    /// with their own entry and converter.
    /// </summary>
    public IEnumerable<SPUser> GetUserProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.SPUser, SPUser.ConvertFromCsv);
    }

    public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.SPGroupMembership, SPGroupMembership.ConvertFromCsv);
    }

    public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.SPGroupPermission, SPGroupPermission.ConvertFromCsv);
    }

    public IEnumerable<Administrator> GetAdministratorProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.Administrator, Administrator.ConvertFromCsv);
    }

    public IEnumerable<SPGroup> GetGroupProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.SPGroup, SPGroup.ConvertFromCsv);
    }

    public IEnumerable<SPObject> GetObjectProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.SPObject, SPObject.ConvertFromCsv);
    }

    public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
    {
      return Helper.GetEnumerable(m_siteCollectionPath.PrincipalPermissions, PrincipalPermissions.ConvertFromCsv);
    }
  }
}
