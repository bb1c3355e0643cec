/*
 * Wraps another common reader so that every single-value read runs while an impersonation context
 * from the Impersonable base is open. The context is disposed as soon as the inner call returns.
 * The private helper wraps a sequence through Helper.Decorate with the same token creation policy.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Version = System.Version;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators
{
    internal partial class CommonReaderImpersonationDecorator : Impersonable, ICommonReader
    {
        private readonly ICommonReader metricReader;

        public CommonReaderImpersonationDecorator(ICommonReader metricReader, ICreationPolicy<ImpersonationToken> policy)
            : base(policy)
        {
            this.metricReader = metricReader.IfNullElseReturn(nameof(metricReader));
        }

        /// <summary>
        /// The using block keeps the context open during the inner read and disposes it on return
        /// or exception.
        /// </summary>
        public Tenant GetTenant()
        {
            using (CreateImpersonationContext())
                return metricReader.GetTenant();
        }

        public Version GetVersion()
        {
            using (CreateImpersonationContext())
                return metricReader.GetVersion();
        }

        public CommonMetrics GetCommonMetrics()
        {
            using (CreateImpersonationContext())
                return metricReader.GetCommonMetrics();
        }

        public SnapshotInfo GetSnapshotInfo()
        {
            using (CreateImpersonationContext())
                return metricReader.GetSnapshotInfo();
        }

        /// <summary>
        /// A sequence returned from inside a using block would outlive the context before any
        /// deferred enumeration runs, so the sequence is handed to Helper.Decorate together with
        /// the token policy instead.
        /// </summary>
        private IEnumerable<T> DecorateWithImpersonation<T>(IEnumerable<T> collectionReader)
        {
            return Helper.Decorate(collectionReader, tokenCreationPolicy);
        }
    }
}
