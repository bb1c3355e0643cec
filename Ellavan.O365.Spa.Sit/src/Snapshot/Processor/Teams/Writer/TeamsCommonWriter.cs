/*
 * Writes the tenant-wide Teams data files named by a TeamCommonPath. Tenant and snapshot info are
 * each written once as a single record: the call opens a consumer with a header, puts the record
 * and disposes the consumer. Owners, teams and principals are streamed instead through consumers
 * handed back to the caller, one new consumer per call, which the caller must dispose. Dispose
 * only blocks further calls.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    class TeamsCommonWriter : ICommonWriter
    {
        private readonly TeamCommonPath dataPath;
        private bool disposed;
        /// <summary>
        /// Each flag turns true on the first matching Set call and never resets, even when that
        /// write failed.
        /// </summary>
        private bool tenantWritten;
        private bool snapInfoWritten;

        public TeamsCommonWriter(TeamCommonPath dataPath)
        {
            this.dataPath = Throw.IfNullElseReturn(dataPath, nameof(dataPath));
        }

        public void SetTenant(Tenant tenant)
        {
            ThrowIfDisposed();
            ThrowIfTenantIsWritten();

            try
            {
                WriteTenant(tenant);
            }
            finally
            {
                // Set in finally, so a failed write still counts; a second SetTenant then throws
                // InvalidOperationException instead of retrying.
                tenantWritten = true;
            }
        }

        public void SetSnapshotInfo(SnapshotInfo snapInfo)
        {
            ThrowIfDisposed();
            ThrowIfSnapInfoIsWritten();

            try
            {
                WriteSnapInfo(snapInfo);
            }
            finally
            {
                // As with the tenant, a failed write still blocks any second SetSnapshotInfo call.
                snapInfoWritten = true;
            }
        }

        public IDisposableConsumer<TeamOwner> GetTeamOwnerConsumer()
        {
            ThrowIfDisposed();


            var consumer = Helper.GetDisposableConsumerWithHeader<TeamOwner>(dataPath.TeamOwner, TeamOwner.ConvertToCsv, TeamOwner.Header);
            return consumer;
        }

        public IDisposableConsumer<Team> GetTeamConsumer()
        {
            ThrowIfDisposed();


            var consumer = Helper.GetDisposableConsumerWithHeader<Team>(dataPath.Team, Team.ConvertToCsv, Team.Header);
            return consumer;
        }

        public IDisposableConsumer<TeamPrincipal> GetPrincipalConsumer()
        {
            ThrowIfDisposed();


            var consumer = Helper.GetDisposableConsumerWithHeader<TeamPrincipal>(dataPath.TeamPrincipal, TeamPrincipal.ConvertToCsv, TeamPrincipal.Header);
            return consumer;
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void WriteTenant(Tenant tenant)
        {
            // The using block disposes the consumer right after its one Put, so no consumer is
            // left open when SetTenant returns.
            using (var consumer = Helper.GetDisposableConsumerWithHeader<Tenant>(dataPath.Tenant, Tenant.ConvertToCsv, Tenant.Header))
            {
                consumer.Put(tenant);
            }
        }

        private void WriteSnapInfo(SnapshotInfo snapInfo)
        {
            using (var consumer = Helper.GetDisposableConsumerWithHeader<SnapshotInfo>(dataPath.SnapshotInfo, SnapshotInfo.ConvertToCsv, SnapshotInfo.Header))
            {
                consumer.Put(snapInfo);
            }
        }

        /// <summary>
        /// Runs before the written-flag checks, so after Dispose every Set or Get call throws
        /// ObjectDisposedException first.
        /// </summary>
        void ThrowIfDisposed()
        {
            if (disposed) throw new ObjectDisposedException(null);
        }

        void ThrowIfTenantIsWritten()
        {
            if (tenantWritten) throw new InvalidOperationException("Tenant has been written.");
        }

        void ThrowIfSnapInfoIsWritten()
        {
            if (snapInfoWritten) throw new InvalidOperationException("Snapshot info has been written.");
        }
    }
}
