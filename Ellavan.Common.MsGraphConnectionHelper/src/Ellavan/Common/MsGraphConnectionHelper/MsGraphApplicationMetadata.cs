/*
 * Holds the verifiers and the optional display name and redirect URI that describe an application
 * to be checked.
 */
using System.Collections.Generic;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class MsGraphApplicationMetadata
    {
        private string _displayName;
        private string _redirectUri;

        private readonly List<IApplicationAuthorizationVerifier> _authorizationVerifiers = new List<IApplicationAuthorizationVerifier>();
        private readonly List<IApplicationRequirementVerifier> _requirementVerifiers = new List<IApplicationRequirementVerifier>();

        /// <summary>
        /// Returns the live internal list, so callers can still add verifiers after construction.
        /// </summary>
        public List<IApplicationAuthorizationVerifier> AuthorizationVerifiers => _authorizationVerifiers;

        public List<IApplicationRequirementVerifier> RequirementVerifiers => _requirementVerifiers;

        /// <summary>
        /// Null lists leave the verifier lists empty. Non-null ones are copied into the class's own
        /// lists, so later changes to the caller's lists have no effect here.
        /// </summary>
        public MsGraphApplicationMetadata(
            List<IApplicationAuthorizationVerifier> authorizationVerifiers = null,
            List<IApplicationRequirementVerifier> requirementVerifiers = null,
            string displayName = null,
            string redirectUri = null)
        {
            if (authorizationVerifiers != null)
            {
                AuthorizationVerifiers.AddRange(authorizationVerifiers);
            }
            
            if(requirementVerifiers != null)
            { 
                RequirementVerifiers.AddRange(requirementVerifiers);
            }
            _displayName = displayName;
            _redirectUri = redirectUri;
        }

        public string GetDisplayName()
        {
            return _displayName;
        }

        public string GetRedirectUri()
        {
            return _redirectUri;
        }
    }
}
