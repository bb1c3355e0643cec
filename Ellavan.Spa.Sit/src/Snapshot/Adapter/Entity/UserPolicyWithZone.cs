/*
 * Immutable pair that carries a UserPolicy together with the UrlZone it belongs to; it does not
 * override equality, so two instances compare by reference.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    internal class UserPolicyWithZone
    {
        #region Constructors

        public UserPolicyWithZone(UrlZone zone, UserPolicy policy)
        {
            this.zone = zone;
            this.policy = policy;
        }

        #endregion

        #region Public properties

        public UrlZone Zone { get { return this.zone; } }
        public UserPolicy Policy { get { return this.policy; } }

        #endregion

        #region Private fields

        private readonly UrlZone zone;
        private readonly UserPolicy policy;

        #endregion
    }
}
