using System;
using System.IO;

using Ellavan.ADA.Common.Repository.DatabaseInfoComposer;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;


namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// <see cref="Repository"/> class object factory.
    /// </summary>
    public class RepositoryFactory
    {
        /// <summary>
        /// Creates an instance of a <see cref="Repository"/> class. The *Short-Term Storage* is 
        /// provided by the <paramref name="auditArchive"/>. Both domain name and domain identifier are used to distinguish 
        /// this instance from the one, which can be created for a different domain.
        /// </summary>
        public static Repository CreateStaRepository(AuditArchiveSettings auditArchive, string domainName, Guid domainId)
        {
            // Both overloads build the same short-term path from the archive settings and differ
            // only in where name and id come from.
            return CreateRepository(
                    RepositoryHelper.ConstructStaPath(auditArchive), 
                    domainName, 
                    domainId);
        }


        /// <summary>
        /// Creates an instance of a <see cref="Repository"/> class. The *Short-Term Storage* is 
        /// provided by the <paramref name="auditArchive"/>. Both scope name and scope identifier are used to distinguish 
        /// this instance from the one, which can be created for a different scope.
        /// </summary>
        public static Repository CreateStaRepository(AuditArchiveSettings auditArchive, ScopeCommonSettings scopeSettings)
        {
            return CreateRepository(
                    RepositoryHelper.ConstructStaPath(auditArchive),
                    scopeSettings.Name,
                    scopeSettings.Id);
        }


        /// <summary>
        /// Creates an instance of a <see cref="Repository"/> class. The <paramref name="path"/> must point to the 
        /// *Short-Term Archive* folder. Both domain name and domain identifier are used to distinguish 
        /// this instance from the one, which can be created for a different domain.
        /// The repository folder is created when it does not exist.
        /// </summary>
        public static Repository CreateRepository(string path, string domainName, Guid domainId)
        {
            // The per-domain folder is derived from the short-term path and domain name; the id is
            // not part of it, so two domains with the same name share a folder.
            var repositoryPath = RepositoryHelper.CreateRepositoryPath(path, domainName);

            // The folder is created up front so later accessors can rely on the base directory
            // existing; the settings-derived subfolders are not created here.
            if (!Directory.Exists(repositoryPath))
                Directory.CreateDirectory(repositoryPath);

            // The short-term path is passed as the common path too, so every domain built through
            // this factory shares one common repository.
            return new Repository(repositoryPath, path, domainName, domainId);
        }


        /// <summary>
        /// Creates an instance of a <see cref="CommonRepository"/> class. The *Short-Term Storage* is 
        /// provided by the <paramref name="auditArchive"/>. 
        /// </summary>
        public static CommonRepository CreateCommonRepository(AuditArchiveSettings auditArchive)
        {
            return CreateCommonRepository(RepositoryHelper.ConstructStaPath(auditArchive));
        }


        /// <summary>
        /// Creates an instance of a <see cref="CommonRepository"/> class. The <paramref name="commonRepositoryPath"/> must point to the 
        /// *Short-Term Archive* folder. This method is internally called from the *CreateCommonRepository(AuditArchiveSettings auditArchive)*.
        /// </summary>
        public static CommonRepository CreateCommonRepository(string commonRepositoryPath)
        {
            // No folder is created here, unlike CreateRepository.
            return new CommonRepository(commonRepositoryPath);
        }

    }
}
