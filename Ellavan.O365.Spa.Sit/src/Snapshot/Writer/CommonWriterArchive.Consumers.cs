// Written from its interface (ICommonWriter) and the other half of this partial class: the list
// consumers of the archive decorator, lost from the file. Each hands out the inner writer's consumer
// decorated so that its finished file is copied into the archive (DecorateArchive), at the file's
// path in CommonPath.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer;

internal partial class CommonWriterArchive
{
	public IDisposableConsumer<int> GetPrincipalsCanShareUsersConsumer() => DecorateArchive(writer.GetPrincipalsCanShareUsersConsumer(), path.PrincipalCanShareUsers);

	public IDisposableConsumer<int> GetPrincipalsCanShareUsersAndAnonymousConsumer() => DecorateArchive(writer.GetPrincipalsCanShareUsersAndAnonymousConsumer(), path.PrincipalCanShareUsersAndAnonymous);

	public IDisposableConsumer<string> GetSharingDomainAllowListConsumer() => DecorateArchive(writer.GetSharingDomainAllowListConsumer(), path.SharingDomainAllowList);

	public IDisposableConsumer<string> GetSharingDomainBlockListConsumer() => DecorateArchive(writer.GetSharingDomainBlockListConsumer(), path.SharingDomainBlockList);

	public IDisposableConsumer<Level> GetLevelsConsumer() => DecorateArchive(writer.GetLevelsConsumer(), path.Level);

	public IDisposableConsumer<Principal> GetPrincipalConsumer() => DecorateArchive(writer.GetPrincipalConsumer(), path.Principal);

	public IDisposableConsumer<SiteCollection> GetSiteCollecionConsumer() => DecorateArchive(writer.GetSiteCollecionConsumer(), path.SiteCollection);

	public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer() => DecorateArchive(writer.GetTransitPrincipalConsumer(), path.TransitPrincipal);

	public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer() => DecorateArchive(writer.GetPrincipalMembershipConsumer(), path.PrincipalMembership);

	public IDisposableConsumer<SnapshotProcessorInfo> GetUsedProcessorsConsumer() => DecorateArchive(writer.GetUsedProcessorsConsumer(), path.UsedProcessors);

	public IDisposableConsumer<PrincipalToSourceRelation> GetPrincipalToSourceRelationConsumer() => DecorateArchive(writer.GetPrincipalToSourceRelationConsumer(), path.PrincipalToSourceRelations);

	public IDisposableConsumer<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSourceConsumer() => DecorateArchive(writer.GetWindowsActiveDirectoryPrincipalSourceConsumer(), path.WindowsActiveDirectoryPrincipalSources);
}
