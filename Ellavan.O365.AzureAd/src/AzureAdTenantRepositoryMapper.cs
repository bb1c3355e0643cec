/*
 * Maps a tenant id to its repository map path through a ScopeRepositoryMapper built on each call
 * from a scope-name mapper over the Azure AD map config, a legacy repository validator and a
 * naming handler chosen by the caller.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;


namespace Ellavan.O365.AzureAd
{
    public class AzureAdTenantRepositoryMapper : IScopeRepositoryMapper
    {
        /// <summary>
        /// Lost from the tree (DiffQueryRepositoryPathManager and others pass the path alone): maps
        /// with the in-process naming handler, as AzureAdScopeRepositoryMapper does.
        /// </summary>
        public AzureAdTenantRepositoryMapper(string shortTermArchivePath)
            : this(shortTermArchivePath, new AzureAdScopeNamingHandler(shortTermArchivePath))
        {
        }

        private readonly string _shortTermArchivePath;
        private readonly ScopeNamingHandler _namingHandler;

        /// <summary>
        /// Taking the naming handler as an argument lets a caller plug in, for example,
        /// AzureAdScopeNamingHandlerExternal; the path-only constructor supplies the in-process
        /// handler.
        /// </summary>
        public AzureAdTenantRepositoryMapper(string repositoryPath, ScopeNamingHandler scopeNamingHandler)
        {
            _shortTermArchivePath = repositoryPath;
            this._namingHandler = scopeNamingHandler;
        }

        public string GetRepositoryMapPath(Guid tenantId)
        {
            // Unlike AzureAdScopeRepositoryMapper, this uses ScopeNameRepositoryMapper, again with
            // null as its second argument.
            ScopeNameRepositoryMapper scopeNameRepositoryMapper = new ScopeNameRepositoryMapper(new RepositoryAzureAdPathManager(_shortTermArchivePath).GetRepositoryMapConfigPath(), null);
            AzureAdLegacyRepositoryValidator azureAdLegacyRepositoryValidator = new AzureAdLegacyRepositoryValidator(_shortTermArchivePath);

            IScopeRepositoryMapper scopeRepositoryMapper = new ScopeRepositoryMapper(
                scopeNameRepositoryMapper,
                azureAdLegacyRepositoryValidator,
                _namingHandler);

            return scopeRepositoryMapper.GetRepositoryMapPath(tenantId);
        }
    }
}
