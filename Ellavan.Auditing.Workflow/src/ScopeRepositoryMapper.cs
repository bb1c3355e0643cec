/*
 * Resolves the repository path for a scope id. A static cache, shared by every instance and locked
 * on itself, maps each scope id to the container configuration that lists it. A miss reloads the
 * whole cache from the configured containers and retries once before throwing. With the scope's
 * settings found, a mapping the repository mapper already holds wins. Next comes the legacy rule
 * of using the container id as the path. Otherwise the mapper is asked to create one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;

namespace Ellavan.Auditing.Workflow
{
    public class ScopeRepositoryMapper : IScopeRepositoryMapper
    {
        /// <summary>
        /// Keyed by scope id, so a container appears once for each scope it holds; filled only by
        /// FillContainerLKP.
        /// </summary>
        private static readonly Dictionary<Guid, CommonContainerConfiguration> ContainersLKP = new Dictionary<Guid, CommonContainerConfiguration>();
        private readonly RepositoryMapper repositoryMapper;
        private readonly LegacyRepositoryValidator legacyRepositoryValidator;
        private readonly ScopeNamingHandler scopeNamingHandler;

        public ScopeRepositoryMapper(RepositoryMapper repositoryMapper, LegacyRepositoryValidator legacyRepositoryValidator = null, ScopeNamingHandler scopeNamingHandler = null)
        {
            this.repositoryMapper = repositoryMapper;
            // Missing collaborators default to new instances, so only the repository mapper has to
            // be supplied.
            this.legacyRepositoryValidator = legacyRepositoryValidator ?? new LegacyRepositoryValidator();
            this.scopeNamingHandler = scopeNamingHandler ?? new ScopeNamingHandler();
        }

        public string GetRepositoryMapPath(Guid scopeId)
        {
            string path;

            SearchScopeItemAttributes(scopeId, out var scopeSettings, out var containerConfiguration);

            var scopeMapInfo = new RepositoryScopeMapInfo { ScopeId = scopeId, ScopeName = scopeNamingHandler.GetValidScopeName(scopeSettings) };

            // An existing mapping takes precedence, so the legacy check runs only for scopes the
            // mapper has no identifier for yet.
            if (repositoryMapper.ContainsRepositoryIdentifier(scopeMapInfo))
            {
                path = repositoryMapper.GetOrCreateRepositoryIdentifier(scopeMapInfo);
            }
            else if (legacyRepositoryValidator.IsLegacyRepository(scopeSettings, containerConfiguration))
            {
                // Legacy scopes use their container id, in the Guid's default hyphenated string
                // form, as the path, and that path is written to the mapper for this scope.
                path = scopeSettings.ContainerId.ToString();
                repositoryMapper.CreateOrUpdateRepositoryIdentifier(scopeMapInfo, path);
            }
            else
            {
                path = repositoryMapper.GetOrCreateRepositoryIdentifier(scopeMapInfo);
            }

            return path;
        }

        public static void SearchScopeItemAttributes(Guid scopeId, out ScopeCommonSettings scopeSettings, out CommonContainerConfiguration containerConfiguration)
        {
            // The first lookup uses the cache as it stands; only a miss pays for reloading every
            // container, and a scope id still absent after that raises ArgumentException.
            if (!SearchScopeItemAttributeInternal(scopeId, out scopeSettings, out containerConfiguration))
            {
                FillContainerLKP();
                if (!SearchScopeItemAttributeInternal(scopeId, out scopeSettings, out containerConfiguration))
                {
                    throw new ArgumentException(string.Format(nameof(scopeId) + " is missing in containerLKP: {0}", scopeId));
                }
            }
        }

        private static void FillContainerLKP()
        {
            lock (ContainersLKP)
            {
                // Clearing first drops scopes whose containers are gone; Add throws if a scope id
                // is listed twice.
                ContainersLKP.Clear();
                foreach (var containerConfiguration in CommonContainerConfigurationHelper.LoadContainers())
                foreach (var scopeSettings in containerConfiguration.ScopeCommonSettings)
                    ContainersLKP.Add(scopeSettings.Id, containerConfiguration);
            }
        }

        private static bool SearchScopeItemAttributeInternal(Guid scopeId, out ScopeCommonSettings scopeSettings, out CommonContainerConfiguration containerConfiguration)
        {
            bool result = false;
            scopeSettings = null;
            containerConfiguration = null;
            lock (ContainersLKP)
            {
                if (ContainersLKP.TryGetValue(scopeId, out var containerConfiguration2))
                {
                    containerConfiguration = containerConfiguration2;
                    // The cache stores only the container, so the scope's own settings are picked
                    // out of its list by id.
                    scopeSettings = containerConfiguration2.ScopeCommonSettings.FirstOrDefault(x => x.Id == scopeId);
                    result = true;
                }
            }

            return result;
        }
    }
}
