// Written from its callers (126's PrincipalIdGenerator, SharingLinkConsumerAdapter and
// SiteCollectionConsumerAdapter): an id generator whose keys count within one site collection, so
// the same key in two site collections gets two ids.
namespace Ellavan.Spa.Common.IdGenerator
{
    public interface IContextIdGeneratorPerSiteCollection<in TContext>
    {
        int GenerateId(int siteCollectionId, TContext context);
    }
}
