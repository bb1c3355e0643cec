/*
 * Builds MsGraphApplicationMetadata objects, one builder per application kind, each pairing
 * authorization verifiers and requirement verifiers with a display name and unique URI. Every
 * builder creates a creation source and uses its unique URI both for a BasicAuthPropertiesVerifier
 * and for the returned metadata. GetMetadata dispatches from AzureApplicationType to three
 * builders, while the Sit and Powershell builders are not part of that dispatch and must be called
 * directly. The builders share no state, so each call constructs fresh lists.
 */
using Ellavan.Common.AzureAPIHelper.AzureADConnectionFactory;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

using System;
using System.Collections.Generic;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public static class BasicAuthMetadataFactory
    {
        /// <summary>
        /// Maps Teams, AzureAd and ExchangeOnline to their builders; any other value, including an
        /// undefined number cast to the enum, falls to the default branch.
        /// </summary>
        public static MsGraphApplicationMetadata GetMetadata(AzureApplicationType applicationType)
        {

			switch(applicationType)
			{
				case AzureApplicationType.Teams:
					return GetTeamsMetadata();

				case AzureApplicationType.AzureAd:
					return GetAzureAdMetadata();

				case AzureApplicationType.ExchangeOnline:
					return GetExchangeOnlineMetadata();

				// nameof yields the text "applicationType", so the message names the parameter but
				// not the value that failed.
				default: 
				throw new Exception(nameof(applicationType));
			}

        }

        /// <summary>
        /// Checks Teams permissions against the default scopes and passes null for the
        /// application-permission list, unlike every other builder here, which supplies one.
        /// </summary>
        public static MsGraphApplicationMetadata GetTeamsMetadata()
        {
			var creationSource = new TeamsCollectorCreationSource();

            // The arguments 120 and 10 are repeated in the AzureAd, ExchangeOnline and Powershell
            // builders.
            List<IApplicationAuthorizationVerifier> authorizationVerifier = new List<IApplicationAuthorizationVerifier>()
             {
                    new BasicAuthConnectionVerifier(120, 10)
             };

            List<IApplicationRequirementVerifier> propertyVerifiers = new List<IApplicationRequirementVerifier>()
            {
                new BasicAuthPermissionsVerifier(PermissionCatalog.BasicAuthTeamsRequiredPermissions(), ScopeLists.GetDefaultScopes(), null),
				new BasicAuthPropertiesVerifier(creationSource.GetUniqueUri()),
            };

            return new MsGraphApplicationMetadata(authorizationVerifier, propertyVerifiers, creationSource.GetDisplayName(), creationSource.GetUniqueUri());
        }	

		 public static MsGraphApplicationMetadata GetAzureAdMetadata()
        {
			var creationSource = new ADCollectorCreationSource();

            List<IApplicationAuthorizationVerifier> authorizationVerifier = new List<IApplicationAuthorizationVerifier>()
             {
                    new BasicAuthConnectionVerifier(120, 10)
             };

            List<IApplicationRequirementVerifier> propertyVerifiers = new List<IApplicationRequirementVerifier>()
            {
                new BasicAuthPermissionsVerifier(PermissionCatalog.BasicAuthAzureAdRequiredPermissions(), ScopeLists.GetDefaultScopes(), PermissionCatalog.BasicAuthAzureAdRequiredApplicationPermissions()),
				new BasicAuthPropertiesVerifier(creationSource.GetUniqueUri()),
            };

            return new MsGraphApplicationMetadata(authorizationVerifier, propertyVerifiers, creationSource.GetDisplayName(), creationSource.GetUniqueUri());
        }

		 public static MsGraphApplicationMetadata GetExchangeOnlineMetadata()
        {
			// Takes its display name and unique URI from the same source type as
			// GetAzureAdMetadata, but uses Exchange Online permission lists and the required
			// scopes rather than the default ones.
			var creationSource = new ADCollectorCreationSource();

            List<IApplicationAuthorizationVerifier> authorizationVerifier = new List<IApplicationAuthorizationVerifier>()
             {
                    new BasicAuthConnectionVerifier(120, 10)
             };

            List<IApplicationRequirementVerifier> propertyVerifiers = new List<IApplicationRequirementVerifier>()
            {
                new BasicAuthPermissionsVerifier(PermissionCatalog.BasicAuthExchangeOnlineRequiredPermissions(), ScopeLists.GetRequiredScopes(), PermissionCatalog.BasicAuthExchangeOnlineRequiredApplicationPermissions()),
				new BasicAuthPropertiesVerifier(creationSource.GetUniqueUri()),
            };

            return new MsGraphApplicationMetadata(authorizationVerifier, propertyVerifiers, creationSource.GetDisplayName(), creationSource.GetUniqueUri());
        }

		 /// <summary>
		 /// The authorization list is left empty, so no connection verifier is attached; instead a
		 /// PasswordRotator is added as a third requirement verifier and given secretHandler, which
		 /// accepts an MsGraphPasswordCredential.
		 /// </summary>
		 public static MsGraphApplicationMetadata GetExchangeOnlineSitMetadata(Action<MsGraphPasswordCredential> secretHandler)
        {
			var creationSource = new AadPermissionApplicationSource();

            List<IApplicationAuthorizationVerifier> authorizationVerifier = new List<IApplicationAuthorizationVerifier>();

            List<IApplicationRequirementVerifier> propertyVerifiers = new List<IApplicationRequirementVerifier>()
            {
                new BasicAuthPermissionsVerifier(PermissionCatalog.BasicAuthSitRequiredPermissions("ExchangeOnlineSitPermissions"), ScopeLists.GetRequiredScopes(), PermissionCatalog.BasicAuthExchangeOnlineRequiredApplicationPermissions()),
				new BasicAuthPropertiesVerifier(creationSource.GetUniqueUri()),
				new PasswordRotator(secretHandler)
            };

            return new MsGraphApplicationMetadata(authorizationVerifier, propertyVerifiers, creationSource.GetDisplayName(), creationSource.GetUniqueUri());
        }


		    /// <summary>
		    /// Uses AadPermissionApplicationSource like the Sit builder but keeps the connection
		    /// verifier and adds no PasswordRotator.
		    /// </summary>
		    public static MsGraphApplicationMetadata GetExchangeOnlinePowershellMetadata()
        {
			var creationSource = new AadPermissionApplicationSource();

            List<IApplicationAuthorizationVerifier> authorizationVerifier = new List<IApplicationAuthorizationVerifier>()
             {
                    new BasicAuthConnectionVerifier(120, 10)
             };

            List<IApplicationRequirementVerifier> propertyVerifiers = new List<IApplicationRequirementVerifier>()
            {
                new BasicAuthPermissionsVerifier(PermissionCatalog.BasicAuthExchangePowershellRequiredPermissions(), ScopeLists.GetRequiredScopes(), PermissionCatalog.BasicAuthExchangeOnlineRequiredApplicationPermissions()),
				new BasicAuthPropertiesVerifier(creationSource.GetUniqueUri()),
            };

            return new MsGraphApplicationMetadata(authorizationVerifier, propertyVerifiers, creationSource.GetDisplayName(), creationSource.GetUniqueUri());
        }
    }
}
