namespace Ellavan.Spa.Common.Sit.Deprecated.SessionProvider
{
    using System.Collections.Generic;

    /// <summary>
    /// Declares a container's Sit session provider, which looks sessions up by name, enumerates
    /// them, and has its own Delete method.
    /// </summary>
    public interface IContainerSitSessionsProvider
    {
        string ContainerId { get; }

        void Delete();

        ISitSessionProvider GetSitSessionProvider(string sessionName);

        IEnumerable<ISitSessionProvider> GetSitSessionProviders();
    }
}
