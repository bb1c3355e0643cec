/*
 * Wraps a site collection reader so that reading its metrics happens while an impersonation token
 * is active. Sequences are wrapped through Helper.Decorate with the shared token creation policy.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators
{
    internal partial class SiteCollectionReaderImpersonationDecorator : Impersonable, ISiteCollectionReader
    {
        private readonly ISiteCollectionReader metricReader;

        public SiteCollectionReaderImpersonationDecorator(ISiteCollectionReader metricReader, ICreationPolicy<ImpersonationToken> policy)
            : base(policy)
        {
            this.metricReader = metricReader.IfNullElseReturn(nameof(metricReader));
        }

        public SiteCollectionMetrics GetMetrics()
        {
            // Creates a fresh token from the policy on every call and disposes the context once
            // GetMetrics returns.
            using (new ImpersonationTokenContext(tokenCreationPolicy.Create()))
                return metricReader.GetMetrics();
        }

        /// <summary>
        /// Returning a sequence from inside a using block would end the context before any deferred
        /// enumeration. This helper instead passes the sequence and the token policy to
        /// Helper.Decorate.
        /// </summary>
        private IEnumerable<T> DecorateWithImpersonation<T>(IEnumerable<T> collectionReader)
        {
            return Helper.Decorate(collectionReader, tokenCreationPolicy);
        }
    }
}
