/*
 * Reads stored admin audit log events one at a time across all chunk files of a repository.
 */
#region Usings

using System;
using Ellavan.Common.Services.IO;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class AdminAuditLogRepositoryReader: IObjectReader<AdminAuditLogEvent>, IDisposable
    {
        private readonly AdminAuditLogRepositoryManager m_manager;
        private AdminAuditLogEnumerator m_enumerator;

        public AdminAuditLogRepositoryReader(string repository)
        {
            m_manager = new AdminAuditLogRepositoryManager(repository);
        }

        public AdminAuditLogEvent Read()
        {
            // The file list is taken on the first Read, so files rolled in afterwards are not
            // seen.
            if (m_enumerator == null)
                m_enumerator = new AdminAuditLogEnumerator(m_manager.GetFiles());

            m_enumerator.MoveNext();
            return m_enumerator.Current;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // Disposing before the first Read does nothing; a Read after disposal starts over with
            // a fresh file list.
            if (disposing && m_enumerator != null)
            {
                m_enumerator.Dispose();
                m_enumerator = null;
            }
        }
    }
}
