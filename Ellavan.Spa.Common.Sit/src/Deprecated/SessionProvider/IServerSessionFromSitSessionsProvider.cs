/*
 * Adds an integer SitSessionIndex to a server session provider.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.SessionProvider
{
    internal interface IServerSessionFromSitSessionsProvider : IServerSessionProvider
    {
        int SitSessionIndex { get; }
    }
}
