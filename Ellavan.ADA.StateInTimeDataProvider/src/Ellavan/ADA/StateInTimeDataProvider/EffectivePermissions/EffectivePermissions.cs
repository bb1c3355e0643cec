/*
 * Holds effective access responses keyed by security identifier, plus one separate default
 * response. The dictionary is created once and exposed for callers to fill directly, and the
 * default stays at its type's default until assigned.
 */
using Ellavan.Common.EffectiveAccess;
using System.Collections.Generic;
using System.Security.Principal;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class EffectivePermissions
    {
        private readonly IDictionary<SecurityIdentifier, EffectiveAccessResponse> permissions
            = new Dictionary<SecurityIdentifier, EffectiveAccessResponse>();

        private EffectiveAccessResponse defaultPermissions;

        public IDictionary<SecurityIdentifier, EffectiveAccessResponse> Permissions
        {
            get { return permissions; }
        }

        public EffectiveAccessResponse DefaultPermissions
        {
            get { return defaultPermissions; }
            set { defaultPermissions = value; }
        }
    }
}
