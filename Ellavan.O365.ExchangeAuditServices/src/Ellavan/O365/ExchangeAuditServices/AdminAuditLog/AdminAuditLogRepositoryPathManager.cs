/*
 * Works out where admin audit log data for a managed object lives under a short-term archive root.
 * The constructor builds a scope repository mapper from three parts: a default mapper rooted at
 * the archive's AAL_Status folder, a legacy repository validator that calls back into this
 * instance, and the Office 365 scope naming handler. GetRepositoryPath asks the mapper for the map
 * path of the managed object id and joins the formatted folder name to the archive root. The
 * status file and module paths are both built from StatusFileName. Dispose releases nothing, so
 * the object can sit in a using block without effect.
 */
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using System;
using System.IO;

namespace Ellavan.O365.ExchangeAuditServices.AdminAuditLog
{
    public class AdminAuditLogRepositoryPathManager : IDisposable
    {
        /// <summary>
        /// 114 holds it in a using statement; it holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Used only by GetRepositoryPath; a manager created with Guid.Empty is still usable for
        /// GetModulePath, which ignores it.
        /// </summary>
        private readonly Guid managedObjectId;
        private readonly string shortTermArchivePath;

        private readonly ScopeRepositoryMapper repositoryMapper;

        public AdminAuditLogRepositoryPathManager(Guid managedObjectId, string shortTermArchivePath)
        {
            this.managedObjectId = managedObjectId;
            this.shortTermArchivePath = shortTermArchivePath;

            // The fields must be assigned first: GetShortTermArchivePath reads
            // shortTermArchivePath here, and the validator receives this same instance and later
            // calls its GetModulePath.
            repositoryMapper = new ScopeRepositoryMapper(new DefaultRepositoryMapper(Path.Combine(GetShortTermArchivePath(), StatusFolderName), null), new ExchangeOnlineLegacyRepositoryValidator(this), new Office365ScopeNamingHandler());
        }

        /// <summary>
        /// Serves both as the module-level settings file name in the archive root and as the status
        /// file name inside the repository folder.
        /// </summary>
        private static readonly string StatusFileName = "AAL_Status.xml";
        private static readonly string RepositoryFolderFormat = StatusFileName + ".CR6DAA118C6C5D4820910B37E9BE4DD1CC";
        private static readonly string StatusFolderName = "AAL_Status";

        private string GetShortTermArchivePath()
        {
            AdminAuditLogRepositoryPathManager exchangeOnlinePathManager = this;
            string managedObjectReferenceFolder = exchangeOnlinePathManager.shortTermArchivePath;
            return managedObjectReferenceFolder;
        }

        public string GetRepositoryPath()
        {
            AdminAuditLogRepositoryPathManager exchangeOnlinePathManager = this;
            ScopeRepositoryMapper mapper = exchangeOnlinePathManager.repositoryMapper;
            // The mapper is asked again on every call, and nothing is cached.
            string result = CombineRepositoryPath(mapper.GetRepositoryMapPath(managedObjectId));
            return result;
        }

        /// <summary>
        /// Joins the archive root with the folder name that string.Format produces from
        /// RepositoryFolderFormat and the mapped path.
        /// </summary>
        private string CombineRepositoryPath(string repositoryMapPath)
        {
            AdminAuditLogRepositoryPathManager managerInstance = this;
            string aclReference = managerInstance.shortTermArchivePath;
            string path = Path.Combine(aclReference, string.Format(RepositoryFolderFormat, repositoryMapPath));
            return path;
        }

        public string GetAALStatusFileName()
        {
            string fullPath = Path.Combine(GetRepositoryPath(), StatusFileName);
            return fullPath;
        }

        /// <summary>
        /// Depends only on the archive root and not on the managed object id, so every managed
        /// object under the same root gets the same path.
        /// </summary>
        public string GetModulePath()
        {
            AdminAuditLogRepositoryPathManager managerInstance = this;
            string path = Path.Combine(managerInstance.shortTermArchivePath, StatusFileName);
            return path;
        }
    }
}
