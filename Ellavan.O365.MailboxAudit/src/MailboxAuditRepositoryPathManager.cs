using System;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeOnline;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// A class that provides repository path.
    /// </summary>
    public class MailboxAuditRepositoryPathManager
    {
        /// <summary>
        /// BasePathMailboxAudit and BasePathMailboxAuditData are used as format strings in
        /// BuildMOpath, with a {0} placeholder for the mapped managed object folder.
        /// </summary>
        public static readonly string BasePathExchange = @"Exchange Online";
        private static readonly string BasePathMailboxAudit = BasePathExchange +@"\{0}\Auditing";
        private static readonly string BasePathMailboxAuditData = BasePathExchange +@"\{0}\Change Data";

        private readonly Guid _managedObjectId;
        private readonly string _shortTermArchivePath;
        private string _dataPath;
        private string _managedObjectPath;
        private readonly ScopeRepositoryMapper _repositoryMapper;


        public MailboxAuditRepositoryPathManager(Guid managedObjectId, string shortTermArchivePath)
        {
            _managedObjectId = managedObjectId;
            _shortTermArchivePath = shortTermArchivePath;

            // The repository mapper resolves the managed object's folder under the short term
            // archive, with a validator for the Exchange Online legacy layout and Office 365 scope
            // naming.
            _repositoryMapper =
                new ScopeRepositoryMapper(
                    new DefaultRepositoryMapper(
                        Path.Combine(new RepositoryPathManager(managedObjectId, shortTermArchivePath).GetCollectorPath(), @"Auditing"), null),
                    new ExchangeOnlineLegacyRepositoryValidator(shortTermArchivePath),
                    new Office365ScopeNamingHandler());
        }

        /// <summary>
        /// The method provides the full path to the managed object for the Mailbox Audit.
        /// </summary>
        /// <remarks>
        /// The directory path is a composition of the Managed Object directory path and the Exchange Auditing 
        /// directory.
        /// </remarks>
        public string GetBaseManagedObjectPath()
        {
            // Cached after the first call; the mapped path is assumed not to change for the life
            // of this instance.
            return _managedObjectPath ?? 
                (_managedObjectPath = this.BuildMOpath(BasePathMailboxAudit));
        }

        public string GetMailboxAuditPath()
        {
            return Path.Combine(_shortTermArchivePath, BasePathExchange);
        }

        /// <summary>
        /// The method provides the full path to the change data of the managed object for the Mailbox Audit.
        /// </summary>
        /// <remarks>
        /// The directory path is a composition of the Managed Object directory path and the Exchange Change Data 
        /// directory.
        /// </remarks>
        public string GetDataPath()
        {
            return _dataPath ?? (_dataPath = BuildMOpath(BasePathMailboxAuditData));
        }

        /// <summary>
        /// Places the mapped repository path into formatString and combines the result with the
        /// short term archive path. Without a {0} placeholder in formatString, the mapped path is
        /// dropped from the result.
        /// </summary>
        public string BuildMOpath(string formatString)
        {
            return Path.Combine(_shortTermArchivePath, string.Format(formatString, _repositoryMapper.GetRepositoryMapPath(_managedObjectId)));
        }
    }
}
