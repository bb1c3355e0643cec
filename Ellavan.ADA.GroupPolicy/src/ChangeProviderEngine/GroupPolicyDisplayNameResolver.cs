using Ellavan.ADA.Common;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// Implementation of IGroupPolicyDisplayNameResolver
    /// </summary>
    class GroupPolicyDisplayNameResolver : IGroupPolicyDisplayNameResolver
    {
        /// <summary>
        /// The dictionary has no locking, so one instance must not be shared between threads.
        /// </summary>
        private readonly Dictionary<System.Guid, string> _cache = new Dictionary<System.Guid, string>();

        #region Implementation of IGroupPolicyDisplayNameResolver
        /// <summary>
        /// Display name.
        /// </summary>
        /// <param name="dc">dc name</param>
        /// <param name="guid">policy guid</param>
        /// <returns>name.</returns>
        public string DisplayName(string dc, System.Guid guid)
        {
            // Whatever ResolveDisplayName returns is cached, including the braced-guid fallback,
            // until ResetCache is called for that guid.
            if (!_cache.ContainsKey(guid))
                _cache[guid] = ResolveDisplayName(dc, guid);

            return _cache[guid];

        }
        /// <summary>
        /// Resets the cache.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        public void ResetCache(System.Guid guid)
        {
            if (_cache.ContainsKey(guid))
                _cache.Remove(guid);
        }
        #endregion

        /// <summary>
        /// Display name.
        /// </summary>
        /// <param name="dc"> dc name</param>
        /// <param name="guid"> the guid.</param>
        /// <returns> string display name</returns>
        private static string ResolveDisplayName(string dc, System.Guid guid)
        {
            Policy policy = null;
            // The fallback is the guid in braces and upper case, for example {0A1B...}. It is
            // returned when the policy cannot be loaded.
            var name = guid.ToString("B").ToUpper();
            try
            {
                var message = $"Start resolve gpo {guid} display name";
                Trace.TraceInformation(message);
                var created = new Policy(dc, guid);
                policy = created;
                // A policy created with an error returns the fallback without reading Policy_Name.
                if (policy.CreatedWithError)
                    return name;
                name = policy.Policy_Name;
            }
            catch (System.Exception ex)
            {
                // Only the message is traced and the exception is swallowed, so callers always get
                // a non-null name.
                Trace.TraceError($"Error on resolving display name for policy {guid}: {ex.Message}");
            }

            return name;
        }
    }
    // ReSharper restore ArrangeThisQualifier
}
