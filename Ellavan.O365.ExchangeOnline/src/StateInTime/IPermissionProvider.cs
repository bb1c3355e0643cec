using System;
using System.Collections.ObjectModel;
using System.Security.AccessControl;
using Ellavan.Common.EffectiveAccess;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    /// <summary>
    /// Represents the provider permissions for an effective access request.
    /// </summary>
    public interface IPermissionProvider : IDisposable
    {
        /// <summary>
        /// Gets permissions that includes trustee account SIDs
        /// that is determined using the effective access request given
        /// the ACE within the specified ACL.
        /// </summary>
        /// <param name="descriptor">Security descriptor.</param>
        /// <param name="request">Effective access request that contains context.</param>
        /// <returns>Permissions that contains account SIDs.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="descriptor"/> or <paramref name="request"/> is null.</exception>
        Collection<Permission> GetPermissions(RawSecurityDescriptor descriptor, EffectiveAccessRequest request);
    }
}
