/*
 * Forwards every event-writer call to an ISitEventWriter produced by a creation policy. The writer
 * is created lazily on first use and replaced whenever Refresh is called. It lives in a volatile
 * field, so a replacement made on one thread is seen by later calls on other threads, while calls
 * already holding the old writer finish on it.
 */
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Common.Sit.Status.EventViewer.Proxy
{
    public class SitEventWriterRefreshableProxy : ISitEventWriter
    {
        private readonly ICreationPolicy<ISitEventWriter> _sitEventWriterCreationPolicy;
        /// <summary>
        /// Null until the first call or the first Refresh; after that it holds the most recently
        /// created writer.
        /// </summary>
        private volatile ISitEventWriter ewProxy;

        public SitEventWriterRefreshableProxy(ICreationPolicy<ISitEventWriter> sitEventWriterCreationPolicy)
        {
            Throw.IfNull(sitEventWriterCreationPolicy, nameof(sitEventWriterCreationPolicy));
            _sitEventWriterCreationPolicy = sitEventWriterCreationPolicy;
        }
        public bool AddCommonError(string message)
        {
            return GetProxy().AddCommonError(message);
        }
        public bool AddCommonWarning(string message)
        {
            return GetProxy().AddCommonWarning(message);
        }
        public bool AddContainerError(string cName, string message)
        {
            return GetProxy().AddContainerError(cName, message);
        }
        public bool AddContainerWarning(string cName, string message)
        {
            return GetProxy().AddContainerWarning(cName, message);
        }
        public bool AddItemError(string iName, string cName, string message)
        {
            return GetProxy().AddItemError(iName, cName, message);
        }
        public bool AddItemWarning(string iName, string cName, string message)
        {
            return GetProxy().AddItemWarning(iName, cName, message);
        }
        /// <summary>
        /// Always asks the policy for a new writer, even if one already exists.
        /// </summary>
        public void Refresh()
        {
            var proxy = RefreshProxy();
        }
        private ISitEventWriter GetProxy()
        {
            // Reading the field once into a local makes the null check and the returned writer the
            // same instance, even if Refresh swaps the field in between.
            var proxy = ewProxy;
            if (proxy != null)
                return proxy;
            return RefreshProxy();
        }
        private ISitEventWriter RefreshProxy()
        {
            ISitEventWriter proxy = null;
            var newProxy = _sitEventWriterCreationPolicy.Create();
            ewProxy = newProxy;
            proxy = newProxy;
            return proxy;
        }
    }
}
