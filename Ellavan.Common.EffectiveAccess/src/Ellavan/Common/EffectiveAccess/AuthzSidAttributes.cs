using System.Security.Principal;

namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// <see cref="T:Ellavan.Common.EffectiveAccess.AuthzSidAttributes" /> stores SID and SID attributes for <see cref="T:Ellavan.Common.EffectiveAccess.AuthzSidClientContext" />.
    /// </summary>
    public class AuthzSidAttributes
    {
        /// <summary>
        /// The SID may be null; nothing here checks it before it is marshalled.
        /// </summary>
        private global::System.Security.Principal.SecurityIdentifier sid;

        private global::Ellavan.Common.EffectiveAccess.SidAttributes attr;

        /// <summary>
        /// Gets or sets Sid.
        /// </summary>
        public global::System.Security.Principal.SecurityIdentifier Sid
        {
            get
            {
                return this.sid;
            }
            set
            {
                this.sid = value;
            }
        }

        /// <summary>
        /// Gets or sets Attributes.
        /// </summary>
        public global::Ellavan.Common.EffectiveAccess.SidAttributes Attributes
        {
            get
            {
                return this.attr;
            }
            set
            {
                this.attr = value;
            }
        }
    }
}
