/*
 * Lists the chunk files of one repository directory through AuditLogFileRepository, restricted to
 * the .aa extension the collector gives rolled files, in the order GetOrderedFiles returns.
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class AdminAuditLogRepositoryManager
    {
        public static readonly string Extension = ".aa";

        private AuditLogFileRepository m_files;

        public AdminAuditLogRepositoryManager(string repository)
        {
            m_files = new AuditLogFileRepository(repository, Extension);
        }

        public IList<AuditLogEventFile> GetFiles()
        {
            return m_files.GetOrderedFiles();
        }
    }
}
