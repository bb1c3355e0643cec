/*
 * Yields the same seven record types as SiteCollectionSnapshotReader, but routes each read through
 * Helper.GetZipArchiveEnumerable, which also receives a context creation policy over Stream and
 * string. Each provider method combines three things: one location from the SiteCollectionPath,
 * that shared policy and the entity's ConvertFromCsv converter. Both fields are set once in the
 * constructor and only read afterwards, so the methods can be called repeatedly and in any order.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
  internal  class SiteCollectionSnapshotReaderZipArchive : ISiteCollectionSnapshotReader
  {
    private readonly SiteCollectionPath m_siteCollectionPath;
    /// <summary>
    /// A single policy instance is shared by all provider methods; each call hands it to the helper
    /// rather than opening anything in this class.
    /// </summary>
    private readonly IContextCreationPolicy<Stream, string> m_zipReaderCreationPolicy;

    public SiteCollectionSnapshotReaderZipArchive(SiteCollectionPath siteCollectionPath, IContextCreationPolicy<Stream, string> zipReaderCreationPolicy)
    {
      // Both arguments pass through Throw.IfNullElseReturn before being stored, the path first and
      // then the policy.
      m_siteCollectionPath = Throw.IfNullElseReturn(siteCollectionPath, nameof(siteCollectionPath));
      m_zipReaderCreationPolicy = Throw.IfNullElseReturn(zipReaderCreationPolicy, nameof(zipReaderCreationPolicy));
    }

    public IEnumerable<SPUser> GetUserProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.SPUser, m_zipReaderCreationPolicy, SPUser.ConvertFromCsv);
    }

    public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.SPGroupMembership, m_zipReaderCreationPolicy, SPGroupMembership.ConvertFromCsv);
    }

    public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.SPGroupPermission, m_zipReaderCreationPolicy, SPGroupPermission.ConvertFromCsv);
    }

    public IEnumerable<Administrator> GetAdministratorProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.Administrator, m_zipReaderCreationPolicy, Administrator.ConvertFromCsv);
    }

    public IEnumerable<SPGroup> GetGroupProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.SPGroup, m_zipReaderCreationPolicy,
        SPGroup.ConvertFromCsv);
    }

    public IEnumerable<SPObject> GetObjectProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.SPObject, m_zipReaderCreationPolicy,
        SPObject.ConvertFromCsv);
    }

    public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
    {
      return Helper.GetZipArchiveEnumerable(m_siteCollectionPath.PrincipalPermissions, m_zipReaderCreationPolicy,
        PrincipalPermissions.ConvertFromCsv);
    }
  }
}
