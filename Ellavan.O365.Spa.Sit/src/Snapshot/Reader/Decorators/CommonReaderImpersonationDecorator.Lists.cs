// Written from its interface and the other half of this partial class: the list reads of the
// impersonation decorator, lost from the file. Each returns the inner reader's lazy sequence
// decorated so that it is enumerated under the impersonation token (DecorateWithImpersonation).
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators
{
    internal partial class CommonReaderImpersonationDecorator
    {
        public IEnumerable<int> GetPrincipalsCanShareUsers() => DecorateWithImpersonation(metricReader.GetPrincipalsCanShareUsers());

        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous() => DecorateWithImpersonation(metricReader.GetPrincipalsCanShareUsersAndAnonymous());

        public IEnumerable<string> GetSharingDomainAllowList() => DecorateWithImpersonation(metricReader.GetSharingDomainAllowList());

        public IEnumerable<string> GetSharingDomainBlockList() => DecorateWithImpersonation(metricReader.GetSharingDomainBlockList());

        public IEnumerable<Level> GetLevels() => DecorateWithImpersonation(metricReader.GetLevels());

        public IEnumerable<Principal> GetPrincipals() => DecorateWithImpersonation(metricReader.GetPrincipals());

        public IEnumerable<SiteCollection> GetSiteCollections() => DecorateWithImpersonation(metricReader.GetSiteCollections());

        public IEnumerable<TransitPrincipal> GetTransitPrincipals() => DecorateWithImpersonation(metricReader.GetTransitPrincipals());

        public IEnumerable<PrincipalMembership> GetPrincipalMemberships() => DecorateWithImpersonation(metricReader.GetPrincipalMemberships());

        public IEnumerable<SnapshotProcessorInfo> GetUsedProcessors() => DecorateWithImpersonation(metricReader.GetUsedProcessors());

        public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations() => DecorateWithImpersonation(metricReader.GetPrincipalToSourceRelations());

        public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources() => DecorateWithImpersonation(metricReader.GetWindowsActiveDirectoryPrincipalSources());
    }
}
