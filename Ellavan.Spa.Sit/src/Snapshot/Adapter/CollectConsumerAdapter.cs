/*
 * Sends collected farm, principal and membership data into a snapshot writer. The farm is
 * converted and written once, and the snapshot farm is then handed to a FarmConsumerAdapter for
 * farm-scoped data. Principal and membership consumers are compositors over writer consumers that
 * are created on first request and cached in fields, so repeated requests share the same
 * underlying consumers. GetFarmConsumer succeeds at most once per instance. Dispose releases the
 * cached consumers and the writer, after which every public method throws ObjectDisposedException.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    using System;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Consumer;
    using Ellavan.Spa.Common.Converter;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;
    using Ellavan.Spa.Sit.Snapshot.Writer;
    using Ellavan.Spa.Sit.Collect.Consumer;
    using Ellavan.Spa.Sit.Collect.PrincipalProcessor;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Converter;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;

    internal partial class CollectConsumerAdapter : ICollectConsumer, IDisposable
    {
        /// <summary>
        /// Owned by this adapter: it is disposed in DisposeConsumers together with the consumers it
        /// produced.
        /// </summary>
        private readonly ISnapshotWriter writer;
        /// <summary>
        /// Null until the first principal consumer request; filled by InitializePrincipalConsumer
        /// and disposed in Dispose only if it was created.
        /// </summary>
        private IDisposableConsumer<Principal> principalConsumer;
        private IDisposableConsumer<TransitPrincipal> transitPrincipalConsumer;
        private IDisposableConsumer<PrincipalMembership> snapshotMembershipConsumer;

        private bool disposed;
        /// <summary>
        /// Becomes true only after the farm has been written, and blocks any further farm.
        /// </summary>
        private bool isFarmPut;

        public CollectConsumerAdapter(ISnapshotWriter writer)
        {
            this.writer = Throw.IfNullElseReturn(writer, nameof(writer));
        }


        public IFarmConsumer GetFarmConsumer(STFarm farm)
        {
            ThrowIfDisposed();
            // The farm is written before the adapter is built, so the adapter receives the
            // converted snapshot farm rather than the collected one.
            PutFarmToSnapshot(farm, out var snapshotFarm);

            return GetFarmConsumerAdapter(snapshotFarm);
        }

        public IPrincipalConsumer GetPrincipalConsumer()
        {
            ThrowIfDisposed();

            return GetPrincipalConsumerCompositor();
        }

        public IMembershipConsumer GetMembershipConsumer()
        {
            ThrowIfDisposed();

            return GetMembershipConsumerCompositor();
        }


        public void Dispose()
        {
            // Cached consumers are released before the writer that produced them.
            DisposeConsumers();
            this.disposed = true;
        }


        private void DisposeConsumers()
        {
            this.principalConsumer?.Dispose();
            this.transitPrincipalConsumer?.Dispose();
            this.snapshotMembershipConsumer?.Dispose();
            this.writer.Dispose();
        }

        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private IDisposableConsumer<Principal> InitializePrincipalConsumer()
        {
            // The first call asks the writer for a consumer and stores it; later calls return the
            // stored instance.
            return this.principalConsumer ??
                (this.principalConsumer = this.writer.GetCommonSnapshotWriter().GetPrincipalConsumer());
        }

        private IDisposableConsumer<TransitPrincipal> InitializeTransitPrincipalConsumer()
        {
            return this.transitPrincipalConsumer ??
                (this.transitPrincipalConsumer = this.writer.GetCommonSnapshotWriter().GetTransitPrincipalConsumer());
        }

        private IDisposableConsumer<PrincipalMembership> InitializeSnapshotMembershipConsumer()
        {
            return this.snapshotMembershipConsumer ??
                (this.snapshotMembershipConsumer = this.writer.GetCommonSnapshotWriter().GetPrincipalMembershipConsumer());
        }

        private void PutFarmToSnapshot(STFarm farm, out Farm snapshotFarm)
        {
            // Checked before conversion, so a second farm is rejected without anything being
            // written.
            if (this.isFarmPut)
            {
                throw new InvalidOperationException("Only one farm can be put into snapshot");
            }

            snapshotFarm = GetFarmConverter().Convert(farm);
            // The farm consumer is disposed right after its single Put, unlike the principal and
            // membership consumers, which stay open until Dispose.
            using (var farmConsumer = this.writer.GetCommonSnapshotWriter().GetFarmConsumer())
            {
                farmConsumer.Put(snapshotFarm);
            }

            // Set only after a successful Put; if conversion or Put throws, the flag stays false
            // and another attempt is allowed.
            this.isFarmPut = true;
        }

        private IFarmConsumer GetFarmConsumerAdapter(Farm snapshotFarm)
        {
            return new FarmConsumerAdapter(this.writer, snapshotFarm);
        }

        private IPrincipalConsumer GetPrincipalConsumerCompositor()
        {
            // Each call builds a new compositor, but every compositor wraps the same cached
            // principal and transit principal consumers.
            return new PrincipalConsumerCompositor(
                InitializePrincipalConsumer(),
                InitializeTransitPrincipalConsumer());
        }

        private IMembershipConsumer GetMembershipConsumerCompositor()
        {
            return new MembershipConsumerCompositor(
                    InitializeSnapshotMembershipConsumer(),
                    GetMRelationConverter());
        }

        private static IConverter<STFarm, Farm> GetFarmConverter()
        {
            return new FarmConverter();
        }

        private static IConverter<MPrincipal, Principal> GetPrincipalConverter()
        {
            return new PrincipalConverter();
        }

        private static IConverter<MRelation, PrincipalMembership> GetMRelationConverter()
        {
            return new MembershipConverter();
        }
    }
}
