using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Named reader/writer locks of a domain's repository (AAL snapshot retention, AAL dumps), written from
    /// their callers: one name per domain, case-insensitive, so every process working on the domain shares it.
    /// </summary>
    public static class DomainLockProvider
    {
        /// <summary>How long retention waits for the domain's write lock, in milliseconds.</summary>
        public const int RETENTION_LOCK_TIMEOUT = 60000;

        public static ReaderWriterResourceLock GetLockForDomain(string domainName)
        {
            return new ReaderWriterResourceLock("DomainLock_" + domainName.ToLowerInvariant());
        }

        public static ReaderWriterResourceLock GetAalLockByDomain(string domainName)
        {
            return new ReaderWriterResourceLock("AalLock_" + domainName.ToLowerInvariant());
        }
    }
}
