/*
 * Wraps another ISiteCollectionSnapshotReader and passes each sequence it returns through
 * Decorate, together with the token creation policy handed to the Impersonable base. It reads
 * nothing itself: every provider method forwards to the inner reader, then decorates the result,
 * and callers enumerate the decorated sequence. Because it implements the same interface, it can
 * stand in wherever a plain or zip reader is expected.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
  internal class SiteCollectionSnapshotReaderImpersonationDecorator :
    Impersonable, ISiteCollectionSnapshotReader
  {
    private readonly ISiteCollectionSnapshotReader m_siteCollectionSnapshotReader;

    public SiteCollectionSnapshotReaderImpersonationDecorator(ISiteCollectionSnapshotReader siteCollectionSnapshotReader,
      ICreationPolicy<ImpersonationToken> tokenCreationPolicy) : base(tokenCreationPolicy)
    {
      // The inner reader goes through Throw.IfNullElseReturn with its parameter name before being
      // stored, and is the only target of every forwarding call.
      m_siteCollectionSnapshotReader =
        Throw.IfNullElseReturn(siteCollectionSnapshotReader, nameof(siteCollectionSnapshotReader));
    }

    /// <summary>
    /// The inner provider call runs first and only its returned sequence is decorated, so anything
    /// thrown by that call itself happens outside the decoration.
    /// </summary>
    public IEnumerable<SPUser> GetUserProvider()
    {
      return m_siteCollectionSnapshotReader.GetUserProvider().Decorate(tokenCreationPolicy);
    }

    public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
    {
      return m_siteCollectionSnapshotReader.GetGroupMembershipProvider().Decorate(tokenCreationPolicy);
    }

    public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
    {
      return m_siteCollectionSnapshotReader.GetGroupPermissionProvider().Decorate(tokenCreationPolicy);
    }

    public IEnumerable<Administrator> GetAdministratorProvider()
    {
      return m_siteCollectionSnapshotReader.GetAdministratorProvider().Decorate(tokenCreationPolicy);
    }

    public IEnumerable<SPGroup> GetGroupProvider()
    {
      return m_siteCollectionSnapshotReader.GetGroupProvider().Decorate(tokenCreationPolicy);
    }

    public IEnumerable<SPObject> GetObjectProvider()
    {
      return m_siteCollectionSnapshotReader.GetObjectProvider().Decorate(tokenCreationPolicy);
    }

    public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
    {
      return m_siteCollectionSnapshotReader.GetPrincipalPermissionsProvider().Decorate(tokenCreationPolicy);
    }
  }
}
