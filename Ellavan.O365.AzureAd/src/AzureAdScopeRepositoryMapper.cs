/*
 * Finds the repository map path for a scope item by building, on each call, a
 * ScopeRepositoryMapper from the Azure AD repository map config, a legacy repository validator and
 * the in-process naming handler, all rooted at the same short-term archive path.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;


namespace Ellavan.O365.AzureAd
{
    public class AzureAdScopeRepositoryMapper : IScopeRepositoryMapper
    {
        private readonly string _shortTermArchivePath;

        public AzureAdScopeRepositoryMapper(string shortTermArchivePath)
        {
            _shortTermArchivePath = shortTermArchivePath;
        }

        public string GetRepositoryMapPath(Guid scopeItemId)
        {
            // No id generator is supplied; the null is passed straight to DefaultRepositoryMapper.
            RepositoryIdGenerator repositoryIdGenerator = null;
            DefaultRepositoryMapper defaultRepositoryMapper =
                new DefaultRepositoryMapper(new RepositoryAzureAdPathManager(_shortTermArchivePath).GetRepositoryMapConfigPath(),
                    repositoryIdGenerator);

            AzureAdLegacyRepositoryValidator azureAdLegacyRepositoryValidator =
                new AzureAdLegacyRepositoryValidator(_shortTermArchivePath);

            IScopeRepositoryMapper azureAdTenantRepositoryMapper =
                new ScopeRepositoryMapper(defaultRepositoryMapper, azureAdLegacyRepositoryValidator,
                    new AzureAdScopeNamingHandler(_shortTermArchivePath));

            return azureAdTenantRepositoryMapper.GetRepositoryMapPath(scopeItemId);
        }
    }
}
