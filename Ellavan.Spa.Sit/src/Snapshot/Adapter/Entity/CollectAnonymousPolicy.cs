/*
 * Immutable holder that keeps an anonymous policy together with its anonymous-allowed state and
 * the URL zone it applies to, all fixed at construction.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    using SharePoint.Audit.Services.Interfaces;

    internal class CollectAnonymousPolicy
    {
        public CollectAnonymousPolicy(AnonymousPolicy policy, AnonymousAllowedState isAnonymousAllowed, UrlZone zone)
        {
            Policy = policy;
            IsAnonymousAllowed = isAnonymousAllowed;
            Zone = zone;
        }

        public AnonymousAllowedState IsAnonymousAllowed { get; }

        public AnonymousPolicy Policy { get; }

        public UrlZone Zone { get; }
    }
}
