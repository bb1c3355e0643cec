using System;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier


    /// <summary>
    /// The policy version detail.
    /// </summary>
    class PolicyVersionDetail
    {
        /// <summary>
        /// This type holds a change together with the policy version read from it, for matching by
        /// policy and version.
        /// </summary>
        private Guid _policyId;
        private GPChangeElem _change;
        private GroupPolicyVersion _version;

        /// <summary>
        /// Gets or sets the policy id.
        /// </summary>
        /// <value>
        /// The policy id.
        /// </value>
        public Guid PolicyId
        {
            get
            {
                var instance = this;
                return instance._policyId;
            }
            set { _policyId = value; }
        }

        /// <summary>
        /// Gets or sets the change.
        /// </summary>
        /// <value>
        /// The change.
        /// </value>
        public GPChangeElem Change
        {
            get
            {
                var instance = this;
                return instance._change;
            }
            set { _change = value; }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public GroupPolicyVersion Version
        {
            get
            {
                var instance = this;
                return instance._version;
            }
            set { _version = value; }
        }
    }
    // ReSharper restore ArrangeThisQualifier
}
